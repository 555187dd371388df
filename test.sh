#!/bin/sh
# Builds the program and its tests, then runs every test under Mono on a virtual display.
set -e
cd "$(dirname "$0")"
dotnet build tests/Nooj.Tests -c Release -nologo -v q
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/Nooj.Tests/bin/Release/net48/Nooj.Tests.dll -noshadow -parallel none
