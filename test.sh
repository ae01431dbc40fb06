#!/usr/bin/env bash
# Builds everything, the stand-ins in stubs/ included, and runs all tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/build.sh
export MONO_IOMAP=all
export LD_PRELOAD="$PWD/stubs/serial/libptyshim.so"
export LD_LIBRARY_PATH="$PWD/stubs/windows${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export PATH="$PWD/stubs/windows:$PATH"
xvfb-run -a dotnet test "$@"
