#!/usr/bin/env bash
# Builds the library and runs its tests (bash run.sh test), or starts the example
# (bash run.sh example), against a private MariaDB on 127.0.0.1 that stands in for MySQL.
set -euo pipefail
cd "$(dirname "$0")"
mode=${1:-test}

need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v xvfb-run >/dev/null || need="$need xvfb"
command -v xauth >/dev/null || need="$need xauth"
command -v mariadbd >/dev/null || need="$need mariadb-server"
if [ -n "$need" ]; then
    sudo=""; [ "$(id -u)" = 0 ] || sudo=sudo
    $sudo apt-get update
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y $need
fi

# a private MariaDB, stopped by its pid when the run ends
D=$(mktemp -d)
mariadb-install-db --user=root --datadir="$D/data" --auth-root-authentication-method=normal >"$D/install.log" 2>&1
mariadbd --user=root --datadir="$D/data" --socket="$D/sock" --port=3307 --bind-address=127.0.0.1 >"$D/log" 2>&1 &
pid=$!
trap 'kill $pid; wait $pid || true; rm -rf "$D"' EXIT
for i in $(seq 60); do
    mariadb --socket="$D/sock" -uroot -e "select 1" >/dev/null 2>&1 && break
    sleep 1
done
mariadb --socket="$D/sock" -uroot -e "create database app; create user app@localhost identified by 'app'; grant all on app.* to app@localhost;"
mariadb --socket="$D/sock" -uroot app < db/schema.sql
export ENTERPRISE_DB="Server=127.0.0.1;Port=3307;Uid=app;Pwd=app;Database=app"
export MONO_IOMAP=all

if [ "$mode" = example ]; then
    dotnet build example -c Release
    start="mono example/bin/Release/net48/Example.exe"
    if [ -n "${DISPLAY:-}" ]; then $start; else xvfb-run -a $start; fi
else
    dotnet build tests -c Release
    xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Release/net48/Tests.dll
fi
