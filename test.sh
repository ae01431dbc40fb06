#!/usr/bin/env bash
# Builds everything, the stand-ins in stubs/ included, and runs all tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/build.sh
export MONO_IOMAP=all
export LD_PRELOAD="$PWD/stubs/serial/libptyshim.so"
xvfb-run -a dotnet test "$@"
