#!/usr/bin/env bash
# Запускает заглушку SQL Server (новая база, если файла нет). Сначала: dotnet build Allabex.sln
set -euo pipefail
cd "$(dirname "$0")/.."
. scripts/settings.env
mkdir -p .run
nohup mono stubs/SqlServer/bin/Debug/net48/SqlServerStandIn.exe "$SQL_PORT" "$SQL_DB" "$SQL_LOGIN" "$SQL_PASSWORD" \
  002_AppLayer/src/Database/schema.sql > .run/sqlserver.out 2>&1 &
echo $! > .run/sqlserver.pid
for i in $(seq 1 50); do
  grep -q "слушает" .run/sqlserver.out 2>/dev/null && { echo "SQL Server stand-in: 127.0.0.1:$SQL_PORT"; exit 0; }
  sleep 0.2
done
cat .run/sqlserver.out; exit 1
