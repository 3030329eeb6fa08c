#!/usr/bin/env bash
# Starts IQmanager against the stand-in cameras: builds everything, starts the lab network with
# the camera simulator, and runs the program inside it on the current X display. Needs root.
set -euo pipefail
cd "$(dirname "$0")"
./build.sh
stubs/lab.sh start
cd build/IQmanager
exec ../../stubs/lab.sh run env DISPLAY="${DISPLAY:?set DISPLAY to an X display}" MONO_IOMAP=all mono IQmanager.exe
