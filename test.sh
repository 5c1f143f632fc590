#!/usr/bin/env bash
# Builds the plug-in, the host stand-ins and the tests, then runs the tests under Mono (in a
# virtual display, which Windows Forms needs).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build SpacePlanner.slnx -nologo -v quiet
packages="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')"
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/SpacePlanner.Tests/bin/Debug/net48/SpacePlanner.Tests.dll "$@"
