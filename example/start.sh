#!/usr/bin/env bash
# Starts Azurite and the replacement server on this machine, then the example that plays the phone (stdin/stdout).
# EVDEVIO_DATI=<file.json>: the server starts from that data file instead of stubs/Server/dati.json.
# EVDEVIO_DATA=<folder>: the phone (and Azurite) keep their data there, so that a second start is the same phone.
set -euo pipefail
cd "$(dirname "$0")/.."
[ -d stubs/node_modules ] || npm ci --prefix stubs --silent --no-audit --no-fund
dotnet build Evdevio.sln -nologo -v q >&2
data=${EVDEVIO_DATA:-$(mktemp -d)}
mkdir -p "$data"
stubs/node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --location "$data/azurite" \
    --skipApiVersionCheck --loose --disableTelemetry --silent &
azurite=$!
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls http://127.0.0.1:5271 ${EVDEVIO_DATI:+--dati "$EVDEVIO_DATI"} &
server=$!
trap 'kill $azurite $server 2>/dev/null' EXIT
sleep 3
dotnet example/bin/Debug/net10.0/Example.dll http://127.0.0.1:5271 http://127.0.0.1:10000/devstoreaccount1 "$data/phone"
