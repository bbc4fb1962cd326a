#!/usr/bin/env bash
# Builds, starts the stand-in server (stubs/server.py), lays out a game folder in ./game and starts
# the launcher there under Mono as the updater does; the server stops when the launcher ends.
set -eu
cd "$(dirname "$0")"
root=$PWD
dotnet build PwLauncher.slnx -nologo -v q
game=$root/game
mkdir -p "$game"
cp -r 002_PwLauncher/src/bin/Debug/net48/. "$game"
cp "$game/DraviZaLauncher.exe" stubs/www/launcher/PwLegendsLauncher.exe
gcc -shared -fPIC -o "$game/libuser32.so" stubs/user32.c
echo http://127.0.0.1:8931 > "$game/update_servers.conf"
python3 stubs/server.py 8931 &
trap 'kill $!' EXIT
cd "$game"
run=(); [ -n "${DISPLAY:-}" ] || run=(xvfb-run -a)
LD_LIBRARY_PATH=$game MONO_IOMAP=all "${run[@]}" mono DraviZaLauncher.exe -byUpdater
