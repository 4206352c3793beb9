#!/usr/bin/env bash
# bash run.sh: installs what is missing, builds, starts PostgreSQL (schema loaded) and the site, prints its address.
# bash run.sh test: the same, then loads tests/data.sql and runs the tests.
set -e
cd "$(dirname "$0")"
dpkg -s mono-devel mono-fastcgi-server4 nginx-light postgresql >/dev/null 2>&1 || {
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -yq mono-devel mono-fastcgi-server4 nginx-light postgresql
}
dotnet build -c Release HQ_LineNotify1.csproj
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
runuser -u postgres -- psql -qc "CREATE ROLE newpms LOGIN PASSWORD 'newpms'" 2>/dev/null || true
runuser -u postgres -- createdb -O newpms newpms 2>/dev/null || true
export PGHOST=127.0.0.1 PGUSER=newpms PGPASSWORD=newpms PGOPTIONS='-c client_min_messages=warning'
psql -q -v ON_ERROR_STOP=1 -f src/schema.sql
pkill -f fastcgi-mono-server4 || true
nginx -p "$PWD/" -c nginx.conf -s stop 2>/dev/null || true
sleep 1
nohup fastcgi-mono-server4 /applications=/:"$PWD"/ /socket=tcp:127.0.0.1:9085 >/tmp/hq_linenotify_fastcgi.log 2>&1 &
nginx -p "$PWD/" -c nginx.conf
curl -sfo /dev/null --retry 60 --retry-all-errors --retry-delay 1 http://127.0.0.1:8085/stubs/SignIn.aspx
echo "Site: http://127.0.0.1:8085/stubs/SignIn.aspx?id=<USER_ID>"
if [ "$1" = test ]; then
    psql -q -v ON_ERROR_STOP=1 -f tests/data.sql
    dotnet test -c Release tests
fi
