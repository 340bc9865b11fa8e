#!/usr/bin/env bash
# Starts the stand-in server and the stand-in device with the app, both on 127.0.0.1; type commands, `quit` ends.
set -euo pipefail
cd "$(dirname "$0")/.."
PORT="${MELBETRA_SERVER_PORT:-5080}"
dotnet build -v q --nologo stubs/Server >/dev/null
dotnet build -v q --nologo stubs/Android/Device >/dev/null
MELBETRA_SERVER_PORT="$PORT" dotnet stubs/Server/bin/Debug/net10.0/MELBETRA.Server.dll >/dev/null 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
until curl -s -o /dev/null "http://127.0.0.1:$PORT/WebServices/eBusiness/eBusinessService.asmx/GetDealerGroupList"; do sleep 0.3; done
MELBETRA_ROOT_URL="http://127.0.0.1:$PORT" MELBETRA_MAPS_URL="http://127.0.0.1:$PORT/maps/api/" \
  dotnet stubs/Android/Device/bin/Debug/net10.0/Device.dll
