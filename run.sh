#!/bin/bash
# ./run.sh test     installs what is missing, builds, and runs all tests
set -e
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel xvfb xauth
fi

dotnet build -v q -nologo tests/Tests.csproj

RUN="mono"
[ -n "$DISPLAY" ] || RUN="xvfb-run -a $RUN"
case "$1" in
    test) $RUN ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe tests/bin/Debug/net48/Tests.dll ;;
    *) echo "usage: $0 test"; exit 2 ;;
esac
