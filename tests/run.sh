#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono (xunit.runner.console, under Xvfb for the
# forms); the last line it prints is "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
# The users' culture: dd.MM.yyyy dates, Russian number format, Cyrillic keyboard input.
export LANG=ru_RU.UTF-8 LC_ALL=ru_RU.UTF-8
dotnet build Velsabex.sln -nologo -v q -clp:ErrorsOnly
# The tests run the program's start on a fresh database of their own, named in a settings file of
# their own (LocalSettings reads it from the user's data folder).
export VELSABEX_DB=${VELSABEX_TEST_DB:-velsabex_test} VELSABEX_FRESH=1
bash stubs/SqlServer/start.sh
export XDG_CONFIG_HOME=$(mktemp -d)
mkdir -p "$XDG_CONFIG_HOME/Velsabex"
cat > "$XDG_CONFIG_HOME/Velsabex/settings.json" <<JSON
{ "ConnectionString": "Data Source=127.0.0.1,${SQLSERVER_PORT:-1433};Initial Catalog=$VELSABEX_DB;User ID=admin;Password=admin;", "PathToFiles": "$XDG_CONFIG_HOME/files" }
JSON
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
results=$(mktemp -d)/results.xml
status=0
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.Velsabex.dll -noappdomain -parallel none -xml "$results" || status=$?
[ -f "$results" ] || { echo "0 passed, 1 failed"; exit 1; }
python3 - "$results" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().findall('assembly')
passed = sum(int(x.get('passed', 0)) for x in a)
failed = sum(int(x.get('failed', 0)) + int(x.get('errors', 0)) for x in a)
print(f"{passed} passed, {failed} failed")
PY
exit $status
