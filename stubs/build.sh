#!/usr/bin/env bash
# Builds the native stand-ins with gcc.
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o serial/libptyshim.so serial/ptyshim.c -ldl
