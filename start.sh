#!/usr/bin/env bash
# Starts the API stand-in and the example host that opens the module; the stand-in is stopped when
# the host exits. Arguments go to the host (e.g. a form's class name).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BralaNex.slnx
dotnet stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll --urls http://127.0.0.1:5080 &
server=$!
trap 'kill $server' EXIT
for _ in $(seq 60); do
  (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null && break
  sleep 0.5
done
host="$PWD/stubs/Host/HostApp/bin/Debug/net48"
LD_LIBRARY_PATH="$host${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" mono "$host/Host.exe" --api http://127.0.0.1:5080 "$@"
