#!/bin/bash
# Starts the SQL Server stand-in: PostgreSQL 15, a fresh RelateCRM database (PostgreSQL "relatecrm") and a
# master database (for logins that list databases), each with the T-SQL built-ins of setup.sql, the TDS
# endpoint on 127.0.0.1:1433, then the schema VelroZo/db/*.sql loaded through the endpoint. Does nothing
# when the endpoint already answers on port 1433; `start.sh restart` stops that endpoint first (fresh
# database, rebuilt endpoint).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
root="$(cd "$here/../.." && pwd)"
port_open() { (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; }
stop_endpoint() {
  pid=$(ss -ltnpH 'sport = :1433' | grep -o 'pid=[0-9]*' | head -1 | cut -d= -f2)
  if [ -n "$pid" ] && grep -q 'SqlServer.dll' "/proc/$pid/cmdline"; then kill "$pid"; while port_open; do sleep 0.1; done; fi
}
build() { dotnet build -c Release -v q -nologo "$here/SqlServer.csproj" > /tmp/sqlserver-standin-build.log 2>&1 || { cat /tmp/sqlserver-standin-build.log; exit 1; }; }
if [ "$1" = restart ]; then
  build
  stop_endpoint
fi
if port_open; then echo "SQL Server stand-in already running on 127.0.0.1:1433"; exit 0; fi

export PGOPTIONS="-c client_min_messages=warning"
pgsql() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- psql -X -q -v ON_ERROR_STOP=1 "$@"; else psql -X -q -v ON_ERROR_STOP=1 -U postgres "$@"; fi; }
pg_isready -q -h 127.0.0.1 -p 5432 || pg_ctlcluster 15 main start
for i in $(seq 50); do pg_isready -q -h 127.0.0.1 -p 5432 && break; sleep 0.2; done

pgsql -d postgres <<'SQL'
DO $$BEGIN IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'relate') THEN
  CREATE ROLE relate LOGIN SUPERUSER PASSWORD 'relate'; END IF; END$$;
DROP DATABASE IF EXISTS relatecrm WITH (FORCE);
CREATE DATABASE relatecrm OWNER relate TEMPLATE template0 ENCODING 'UTF8';
COMMENT ON DATABASE relatecrm IS 'RelateCRM';
DROP DATABASE IF EXISTS master WITH (FORCE);
CREATE DATABASE master OWNER relate TEMPLATE template0 ENCODING 'UTF8';
SQL
pgsql -d relatecrm < "$here/setup.sql"
pgsql -d master < "$here/setup.sql"
[ "$1" = restart ] || build

dll="$here/bin/Release/net10.0/SqlServer.dll"
setsid nohup dotnet "$dll" serve > /tmp/sqlserver-standin.log 2>&1 < /dev/null &
for i in $(seq 100); do port_open && break; sleep 0.2; done
port_open || { echo "endpoint did not start; see /tmp/sqlserver-standin.log"; exit 1; }

shopt -s nullglob
schema=("$root"/VelroZo/db/*.sql)
if [ ${#schema[@]} -gt 0 ] && ! dotnet "$dll" load RelateCRM "${schema[@]}"; then
  stop_endpoint; echo "schema did not load; endpoint stopped"; exit 1
fi
echo "SQL Server stand-in running on 127.0.0.1:1433 (database RelateCRM on PostgreSQL relatecrm)"
