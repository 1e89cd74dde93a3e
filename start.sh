#!/usr/bin/env bash
# Starts the API stand-in and the example host that opens the module.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BralaNex.slnx
dotnet stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll --urls http://127.0.0.1:5080 &
server=$!
trap 'kill $server' EXIT
sleep 2
wait $server
