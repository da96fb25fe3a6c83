#!/usr/bin/env bash
# Starts the SQL Server stand-in for development and CI: Debian's PostgreSQL 15, the database
# (VELSABEX_DB, default velsabex) owned by the role admin/admin, then the stand-in on
# 127.0.0.1:${SQLSERVER_PORT:-1433} in the background. Installs nothing; safe to run twice.
# VELSABEX_FRESH=1 drops and recreates the database first. Log: /tmp/sqlserver-stub-<port>.log
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
db="${VELSABEX_DB:-velsabex}"
port="${SQLSERVER_PORT:-1433}"
log=/tmp/sqlserver-stub-$port.log
psql_pg() { runuser -u postgres -- psql -X -q -v ON_ERROR_STOP=1 "$@"; }

pg_ctlcluster 15 main start >/dev/null 2>&1 || pg_ctlcluster 15 main status >/dev/null
for _ in $(seq 30); do runuser -u postgres -- pg_isready -q && break; sleep 1; done

psql_pg -c "DO \$\$BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'admin') THEN CREATE ROLE admin LOGIN CREATEROLE CREATEDB PASSWORD 'admin'; END IF; END\$\$"
if [ "${VELSABEX_FRESH:-0}" = 1 ]; then
  psql_pg -c "DROP DATABASE IF EXISTS \"$db\" WITH (FORCE)"
fi
if [ -z "$(psql_pg -Atc "SELECT 1 FROM pg_database WHERE datname = '$db'")" ]; then
  psql_pg -c "CREATE DATABASE \"$db\" OWNER admin"
fi

if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
  echo "SQL Server stand-in already listening on 127.0.0.1,$port"
  exit 0
fi
: >"$log"
dll="$here/bin/Release/net8.0/SqlServer.dll"
if [ ! -f "$dll" ] || [ -n "$(find "$here" -maxdepth 1 \( -name '*.cs' -o -name '*.sql' -o -name '*.csproj' \) -newer "$dll")" ]; then
  dotnet build "$here/SqlServer.csproj" -c Release -v q -nologo >>"$log" 2>&1
fi
nohup dotnet "$dll" "$port" >>"$log" 2>&1 &
for _ in $(seq 60); do
  if grep -q "stand-in ready" "$log"; then grep "stand-in ready" "$log"; exit 0; fi
  sleep 0.5
done
cat "$log" >&2
echo "SQL Server stand-in did not start (see $log)" >&2
exit 1
