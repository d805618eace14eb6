#!/usr/bin/env bash
# Starts the server stand-in, runs the host against it (its arguments: the most frames to run), then stops the server.
set -euo pipefail
cd "$(dirname "$0")/.."
export ALDEDEX_SERVER="${ALDEDEX_SERVER:-http://127.0.0.1:8642}"
dotnet build stubs/Server/Server.csproj -nologo -v q >/dev/null
dotnet build host/Host.csproj -nologo -v q >/dev/null
log=$(mktemp)
dotnet stubs/Server/bin/Debug/net10.0/AldedexServer.dll >"$log" 2>&1 &
server=$!
trap 'kill $server; rm -f "$log"' EXIT
until grep -q "listening on" "$log"; do
	kill -0 $server || { cat "$log"; exit 1; }
	sleep 0.2
done
dotnet host/bin/Debug/net10.0/AldedexHost.dll "$@"
