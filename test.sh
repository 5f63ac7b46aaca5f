#!/usr/bin/env bash
# Builds everything and runs every test under Mono and Xvfb, starting the SQL Server stand-in first
# (it does nothing when it already answers on 127.0.0.1:1433). The test projects share one database,
# so they run one after another (-m:1).
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/SqlServer/start.sh
dotnet build Relate.slnx "$@"
timeout 3600 xvfb-run -a dotnet test Relate.slnx --no-build -m:1 "$@"
