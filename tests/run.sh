#!/usr/bin/env bash
# Builds both programs and their tests, then runs every test under Mono, in a network namespace of their own
# (only loopback: Mono gives the window's discovery listener the host's own addresses, here just 127.0.0.1,
# and nothing can leave the machine), on an Xvfb display with a window manager (minimizing needs one) and a system
# tray that the tray icon docks in.
set -euo pipefail
cd "$(dirname "$0")/.."
for project in tests/Window.Tests tests/Console.Tests; do
    dotnet build "$project" -nologo -v quiet
done
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
exec unshare --net sh -c "ip link set lo up && xvfb-run -a sh -c 'openbox >/dev/null 2>&1 & trayer >/dev/null 2>&1 & mono $runner tests/Window.Tests/bin/Debug/net48/Window.Tests.exe tests/Console.Tests/bin/Debug/net48/Console.Tests.dll -parallel none'"
