#!/usr/bin/env bash
# Builds the driver, the stand-ins, the host example and the tests, then runs all tests under mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/DriverTests.csproj -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
cd tests/bin/Debug/net48
rm -f TestResults.xml
MONO_IOMAP=all xvfb-run -a env LD_PRELOAD="$PWD/libptymodem.so" mono "$runner" DriverTests.dll -noshadow -xml TestResults.xml "$@"
