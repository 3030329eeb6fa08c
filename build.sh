#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests into build/.
set -euo pipefail
cd "$(dirname "$0")"
OUT=$PWD/build
mkdir -p "$OUT/IQmanager"
dotnet build src/IQmanager.csproj -c Release -o "$OUT/IQmanager" -nologo -v q
dotnet build stubs/CameraSimulator/CameraSimulator.csproj -c Release -o "$OUT/CameraSimulator" -nologo -v q
gcc -shared -fPIC -O2 -Wall -o "$OUT/IQmanager/libIQDevice.so" stubs/IQDevice/IQDevice.c
if [ -d tests ]; then
    dotnet build tests/IQmanager.Tests/IQmanager.Tests.csproj -c Release -o "$OUT/tests" -nologo -v q
    cp "$OUT/IQmanager/libIQDevice.so" "$OUT/tests/"
fi
