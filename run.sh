#!/bin/bash
# ./run.sh test     installs what is missing, builds, and runs all tests
# ./run.sh example  the same install and build, then runs the example against the board stand-in
# Both start socat and the board stand-in (stubs/) and end them when they are done.
set -e
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v socat >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel xvfb xauth socat gcc
fi

dotnet build -v q -nologo tests/Tests.csproj
dotnet build -v q -nologo example/Example.csproj
mkdir -p stubs/bin
gcc -shared -fPIC -o stubs/bin/ptyioctl.so stubs/ptyioctl.c -ldl
mcs -out:stubs/bin/Board.exe stubs/Board.cs

DIR=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$DIR"' EXIT
# COM1: the board stand-in with its starting state; COM2: the same board, silent; COM3: the same
# board with a stray byte before each reply.
socat pty,raw,echo=0,link="$DIR/COM1" pty,raw,echo=0,link="$DIR/board1" &
socat pty,raw,echo=0,link="$DIR/COM2" pty,raw,echo=0,link="$DIR/board2" &
socat pty,raw,echo=0,link="$DIR/COM3" pty,raw,echo=0,link="$DIR/board3" &
while [ ! -e "$DIR/board1" ] || [ ! -e "$DIR/board2" ] || [ ! -e "$DIR/board3" ]; do sleep 0.1; done
mono stubs/bin/Board.exe "$DIR/board1" stubs/board.txt &
mono stubs/bin/Board.exe "$DIR/board2" stubs/board.txt stumm=1 &
mono stubs/bin/Board.exe "$DIR/board3" stubs/board.txt stoerzeichen=x &

RUN="env LD_PRELOAD=$PWD/stubs/bin/ptyioctl.so mono"
[ -n "$DISPLAY" ] || RUN="xvfb-run -a $RUN"
case "$1" in
    test) USB_PORT="$DIR/COM1" USB_PORT_STUMM="$DIR/COM2" USB_PORT_STOER="$DIR/COM3" $RUN \
        ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe tests/bin/Debug/net48/Tests.dll ;;
    example) $RUN example/bin/Debug/net48/Example.exe "$DIR/COM1" ;;
    *) echo "usage: $0 test|example"; exit 2 ;;
esac
