#!/usr/bin/env bash
# Builds the example and runs it against the SQL Server stand-in (started and stopped around it).
set -eu
cd "$(dirname "$0")/../.."
dotnet build examples/BillExample -nologo -v q > /dev/null
MONO_IOMAP=all stubs/sqlserver/run-with.sh mono examples/BillExample/bin/Debug/net48/BillExample.exe
