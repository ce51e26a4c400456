#!/usr/bin/env bash
# Тесты одной командой: сборка, заглушка SQL Server на новой базе и сайт, тесты, остановка при любом исходе.
# Код выхода - код тестов.
set -uo pipefail
cd "$(dirname "$0")/.."
. scripts/settings.env

dotnet build Allabex.sln || exit 1
bash scripts/stop.sh
rm -f "$SQL_DB"
trap 'bash scripts/stop.sh' EXIT
bash scripts/start.sh || exit 1
xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe tests/Allabex.Tests/bin/Debug/net48/Allabex.Tests.dll
