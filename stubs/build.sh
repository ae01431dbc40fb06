#!/usr/bin/env bash
# Builds the native stand-ins with gcc.
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o serial/libptyshim.so serial/ptyshim.c -ldl
gcc -shared -fPIC -O2 -o windows/libwinapi.so windows/winapi.c
ln -sf libwinapi.so windows/libshell32.so
ln -sf libwinapi.so windows/libuser32.so
