#!/usr/bin/env bash
# Builds, starts the stand-in server (stubs/server.py), lays out a game folder in ./game (with the
# stand-in game client and its game.cfg) and starts the launcher there under Mono as the updater
# does; the server stops when the launcher ends.
set -eu
cd "$(dirname "$0")"
root=$PWD
dotnet build PwLauncher.slnx -nologo -v q
game=$root/game
mkdir -p "$game/PvP/Bin" "$game/PvP/Profiles"
cp -r 002_PwLauncher/src/bin/Debug/net48/. "$game"
cp stubs/PW_Game/bin/Debug/net48/PW_Game.exe "$game/PvP/Bin"
cp stubs/game.cfg "$game/PvP/Profiles"
# Mono looks for the client's relative file name (.\PW_Game.exe) in the launcher's working
# directory before it runs it in PvP/Bin, so a link stands there too.
ln -sf PvP/Bin/PW_Game.exe "$game/PW_Game.exe"
cp "$game/DraviZaLauncher.exe" stubs/www/launcher/PwLegendsLauncher.exe
gcc -shared -fPIC -o "$game/libuser32.so" stubs/user32.c
echo http://127.0.0.1:8931 > "$game/update_servers.conf"
python3 stubs/server.py 8931 &
trap 'kill $!' EXIT
cd "$game"
run=(); [ -n "${DISPLAY:-}" ] || run=(xvfb-run -a)
PATH=$root/stubs:$PATH LD_LIBRARY_PATH=$game MONO_IOMAP=all "${run[@]}" mono DraviZaLauncher.exe -byUpdater
