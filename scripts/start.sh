#!/usr/bin/env bash
# Запускает заглушку SQL Server (новая база, если файла нет) и сайт cs: fastcgi-mono-server4 за nginx.
# Сначала: dotnet build Allabex.sln. Остановка: bash scripts/stop.sh
set -euo pipefail
cd "$(dirname "$0")/.."
. scripts/settings.env
top=$(pwd)
mkdir -p .run

wait_for() {
  for i in $(seq 1 100); do
    eval "$2" >/dev/null 2>&1 && { echo "$1"; return 0; }
    sleep 0.2
  done
  echo "не запустилось: $1"; cat .run/*.out; return 1
}

nohup mono stubs/SqlServer/bin/Debug/net48/SqlServerStandIn.exe "$SQL_PORT" "$SQL_DB" "$SQL_LOGIN" "$SQL_PASSWORD" \
  002_AppLayer/src/Database/schema.sql > .run/sqlserver.out 2>&1 &
echo $! > .run/sqlserver.pid
wait_for "SQL Server stand-in: 127.0.0.1:$SQL_PORT" "grep -q слушает .run/sqlserver.out"

nohup fastcgi-mono-server4 /applications=/:"$top/001_cs/src/cs" /socket=tcp:127.0.0.1:"$FCGI_PORT" > .run/fastcgi.out 2>&1 &
echo $! > .run/fastcgi.pid
sed -e "s|@ROOT@|$top/001_cs/src/cs|; s|@RUN@|$top/.run|g; s|@WEB_PORT@|$WEB_PORT|; s|@FCGI_PORT@|$FCGI_PORT|" scripts/nginx.conf > .run/nginx.conf
nginx -c "$top/.run/nginx.conf" -e "$top/.run/nginx-error.log"
wait_for "site cs: http://127.0.0.1:$WEB_PORT/Service.asmx" "curl -sf http://127.0.0.1:$WEB_PORT/Service.asmx?wsdl"
