#!/usr/bin/env bash
# Starts the SQL Server stand-in (stubs/SqlServer) with the db/ scripts and any insert scripts given, then the service.
# Usage: ./start.sh [rows.sql ...]
#   rows.sql run in master after the schema: name the databases with USE or three-part names (__sys__, PAYROLL).
#   SQL_PORT (default 14330), URLS (default http://127.0.0.1:5080),
#   WORKSPACES: the workspace databases made from db/workspace.sql (default PAYROLL, the name Payroll:Workspace gives).
set -euo pipefail
cd "$(dirname "$0")"
port=${SQL_PORT:-14330}
args=(--port "$port" --db __sys__=BaseServices/db/sys.sql)
for ws in ${WORKSPACES:-PAYROLL}; do args+=(--db "$ws=BaseServices/db/workspace.sql"); done
[ -f BaseServices/db/data.sql ] && args+=(--db __Data__=BaseServices/db/data.sql)
for script in "$@"; do args+=(--script "$script"); done

dotnet build stubs/SqlServer -v q -nologo >/dev/null
dotnet run --no-build --project stubs/SqlServer -- "${args[@]}" &
sql=$!
trap 'kill $sql 2>/dev/null' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do kill -0 $sql 2>/dev/null || exit 1; sleep 0.5; done
dotnet run --project BaseServices -- --urls "${URLS:-http://127.0.0.1:5080}" \
  --ConnectionStrings:SysConnection="Data Source=127.0.0.1,$port;Initial Catalog=__sys__;User ID=sa;Password=sa;Encrypt=False"
