#!/usr/bin/env bash
# Builds DBUtility, its example and its tests, then runs the tests under Mono and Xvfb against
# the SQL Server stand-in. Installs mono-complete and xvfb with apt-get where missing.
set -eu
cd "$(dirname "$0")/.."
need=""
command -v mono > /dev/null || need="$need mono-complete"
command -v xvfb-run > /dev/null || need="$need xvfb"
if [ -n "$need" ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need > /dev/null
fi
dotnet build examples/BillExample -nologo -v q
dotnet build tests/DBUtility.Tests -nologo -v q
bin=tests/DBUtility.Tests/bin/Debug/net48
MONO_IOMAP=all stubs/sqlserver/run-with.sh xvfb-run -a mono $bin/xunit.console.exe $bin/DBUtility.Tests.dll
