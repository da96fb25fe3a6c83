#!/usr/bin/env bash
# Starts Velsabex: builds it if needed, starts PostgreSQL and the SQL Server stand-in, writes a
# settings file for the administrator login that the schema seeds (if there is none yet), and runs
# the program under Mono, under xvfb-run where there is no display.
set -euo pipefail
cd "$(dirname "$0")"
exe=003_Velsabex/bin/Debug/net48/Velsabex.exe
[ -f "$exe" ] || dotnet build 003_Velsabex/Velsabex.csproj -nologo -v q -clp:ErrorsOnly
bash stubs/SqlServer/start.sh
folder="${XDG_CONFIG_HOME:-$HOME/.config}/Velsabex"
mkdir -p "$folder/files"
[ -f "$folder/settings.json" ] || cat > "$folder/settings.json" <<JSON
{
  "ConnectionString": "Data Source=127.0.0.1,${SQLSERVER_PORT:-1433};Initial Catalog=${VELSABEX_DB:-velsabex};User ID=admin;Password=admin;",
  "PathToFiles": "$folder/files"
}
JSON
export MONO_IOMAP=all
# The users' culture: dd.MM.yyyy dates, Russian number format, Cyrillic keyboard input.
export LANG=ru_RU.UTF-8 LC_ALL=ru_RU.UTF-8
if [ -n "${DISPLAY:-}" ]; then
  exec mono "$exe"
else
  exec xvfb-run -a -s "-screen 0 1600x1000x24" mono "$exe"
fi
