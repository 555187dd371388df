#!/bin/sh
# Builds and starts the program; with no display it runs on a virtual one (xvfb-run).
set -e
cd "$(dirname "$0")"
dotnet build src -c Release -nologo -v q
if [ -n "$DISPLAY" ]; then exec mono src/bin/Release/net48/Nooj.exe; fi
exec xvfb-run -a mono src/bin/Release/net48/Nooj.exe
