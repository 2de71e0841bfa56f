#!/bin/bash
# Builds the program with the unit stand-in and starts it with the unit file given (default
# stubs/1258.unit), under Xvfb when there is no display.
set -e
cd "$(dirname "$0")/.."
unit=$(realpath "${1:-stubs/1258.unit}")
dotnet build -nologo -v q src/1258_Manager.csproj
command=(mono src/bin/Debug/net48/1258_Manager.exe)
if [ -z "$DISPLAY" ]; then
    command=(xvfb-run -a "${command[@]}")
fi
HIDUNIT="$unit" MONO_IOMAP=all exec "${command[@]}"
