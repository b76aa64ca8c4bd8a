#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests, then runs the tests under Mono inside Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -nologo -v q -c Release tests/BluetoothManager.Tests.csproj
out=tests/bin/Release/net48
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe)
export MONO_IOMAP=all MONO_REGISTRY_PATH="$PWD/stubs/registry"
timeout 1200 xvfb-run -a env LD_PRELOAD="$PWD/$out/libwince.so" mono "$runner" "$out/BluetoothManager.Tests.dll" -noshadow -noappdomain "$@"
