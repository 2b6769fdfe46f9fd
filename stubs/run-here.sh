#!/usr/bin/env bash
# Starts MAXState here: builds it, starts the stand-in server (MaxServer) with its sample data on
# 127.0.0.1:${PORT:-8080}, points the built MAXState.exe.config's service addresses at it and runs
# the program under Xvfb (with trayer as the system tray), or on a display of your own with
# XRUN=env DISPLAY=:N. Stop it with Ctrl+C.
set -euo pipefail
cd "$(dirname "$0")/.."
PORT=${PORT:-8080}
dotnet build src/MAXState.csproj -v q
dotnet build stubs/MaxServer/MaxServer.csproj -v q
mono stubs/MaxServer/bin/Debug/net48/MaxServer.exe "$PORT" &
SERVER=$!
trap 'kill $SERVER' EXIT
CONFIG=src/bin/Debug/net48/MAXState.exe.config
sed -i -e "s#<value>[^<]*/cgi-bin/#<value>http://127.0.0.1:$PORT/cgi-bin/#" \
       -e "s#<value>[^<]*/MAXState/publish.xml<#<value>http://127.0.0.1:$PORT/MAXState/publish.xml<#" \
       -e "s#<value>\(http://www.melrilin.ru\|[^<]*/probe\)<#<value>http://127.0.0.1:$PORT/probe<#" "$CONFIG"
MONO_IOMAP=all ${XRUN:-xvfb-run -a -s "-screen 0 1024x768x24"} sh -c '(command -v trayer >/dev/null && trayer &) ; mono src/bin/Debug/net48/MAXState.exe'
