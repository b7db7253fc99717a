#!/usr/bin/env bash
# Starts WFT on this machine: the SQL Server stand-in loaded with db/schema.sql and the .sql files
# given as arguments, the page under fastcgi-mono-server4, and nginx in front on 127.0.0.1:8080.
set -e
cd "$(dirname "$0")"
dotnet build src -v q -nologo
dotnet build stubs/SqlServer -v q -nologo
dotnet stubs/SqlServer/bin/SqlServer.dll db/schema.sql "$@" &
pids=$!
trap 'kill $pids 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; do kill -0 $pids; sleep 0.2; done
fastcgi-mono-server4 /applications=/:"$PWD/src/" /socket=tcp:127.0.0.1:9000 &
pids="$pids $!"
nginx -p "$PWD/" -c nginx.conf &
pids="$pids $!"
echo "WFT: http://127.0.0.1:8080/Default.aspx"
wait
