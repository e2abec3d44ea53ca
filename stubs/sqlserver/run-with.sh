#!/usr/bin/env bash
# Runs a command against the SQL Server stand-in (stubs/sqlserver/sqlserver.py): starts it on a
# new data folder with db/schema.sql applied to database DBUtility (and an empty DBUtilityK3),
# runs the command, then stops it. Settings: SQLSTANDIN_PORT (1433), SQLSTANDIN_PASSWORD.
set -u
root=$(cd "$(dirname "$0")/../.." && pwd)
port=${SQLSTANDIN_PORT:-1433}
data=$(mktemp -d)
python3 "$root/stubs/sqlserver/sqlserver.py" --data "$data" --port "$port" --user sa \
    --password "${SQLSTANDIN_PASSWORD:-DBUtility#1}" \
    --database "DBUtility=$root/db/schema.sql" --database DBUtilityK3 &
server=$!
trap 'kill $server 2>/dev/null; rm -rf "$data"' EXIT
for _ in $(seq 100); do
    (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.1
done
"$@"
