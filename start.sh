#!/usr/bin/env bash
# Builds the site and its stand-ins and starts them in the background: the SQL Server stand-in (loading the schema
# and any .sql files named on the command line), the SMS gateway and exam portal stand-ins, then the site,
# fastcgi-mono-server4 behind nginx, on http://127.0.0.1:18080/. "./start.sh stop" stops them.
set -e
cd "$(dirname "$0")"
mkdir -p run
[ -f run/nginx.pid ] && nginx -p "$PWD/" -c conf/nginx.conf -s stop 2>/dev/null || true
for f in run/*.pid; do [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null || true; rm -f "$f"; done
[ "$1" = stop ] && exit 0

dotnet build src -v q --nologo > run/build.log && dotnet build stubs -v q --nologo >> run/build.log || { cat run/build.log; exit 1; }

wait_port() {
  for _ in $(seq 300); do (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.2; done
  echo "nothing listens on port $1" >&2; exit 1
}
setsid dotnet stubs/bin/Stubs.dll sql 14330 src/App_Data/MELVALIN.sql "$@" > run/sqlserver.log 2>&1 &
echo $! > run/sqlserver.pid
wait_port 14330
setsid dotnet stubs/bin/Stubs.dll http 18091 stubs/accounts.txt run/sms.log > run/portal.log 2>&1 &
echo $! > run/portal.pid
wait_port 18091
setsid fastcgi-mono-server4 /applications=/:"$PWD/src/" /socket=tcp:127.0.0.1:19000 > run/fastcgi.log 2>&1 &
echo $! > run/fastcgi.pid
wait_port 19000
nginx -p "$PWD/" -c conf/nginx.conf
echo "http://127.0.0.1:18080/"
