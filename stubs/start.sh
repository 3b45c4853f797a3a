#!/usr/bin/env bash
# Starts the stand-ins this machine lacks (see README): PostgreSQL with a fresh store database
# (src/DAL/Schema.sql + stubs/store.sql) behind the T-SQL proxy (stubs/tsql_proxy.py, port 15433),
# the head-office stand-in (stubs/HeadOffice, port 18080) and the POS program stand-in (stubs/Vellera,
# built as run/pos/vellera). Safe to run again: each run reloads
# the store database and the head office's data.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
pgbin=$(ls -d /usr/lib/postgresql/*/bin | tail -n 1)
pgdata=/tmp/edi-pg
mkdir -p "$root/run"

up() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_up() { for _ in $(seq 1 100); do up "$1" && return 0; sleep 0.2; done; echo "port $1 did not open" >&2; return 1; }

if ! up 15432; then
    rm -rf "$pgdata" && mkdir -p "$pgdata" && chown postgres "$pgdata"
    runuser -u postgres -- "$pgbin/initdb" -D "$pgdata" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >/dev/null
    runuser -u postgres -- "$pgbin/pg_ctl" -D "$pgdata" -l "$pgdata/server.log" -w \
        -o "-p 15432 -k /tmp -c listen_addresses=127.0.0.1 -c fsync=off" start >/dev/null
fi
psql -q -h 127.0.0.1 -p 15432 -U postgres -d postgres -c "drop database if exists pos with (force)" -c "create database pos"
psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p 15432 -U postgres -d pos -f "$root/src/DAL/Schema.sql" -f "$root/stubs/store.sql"

if ! up 15433; then
    nohup python3 "$root/stubs/tsql_proxy.py" 15433 15432 >"$root/run/tsql_proxy.log" 2>&1 &
    wait_up 15433
fi

if [ -f "$root/run/headoffice.pid" ]; then kill "$(cat "$root/run/headoffice.pid")" 2>/dev/null || true; sleep 0.5; fi
for stub in HeadOffice Vellera; do
    dotnet build -v q -nologo "$root/stubs/$stub" >"$root/run/stubs-build.log" 2>&1 || { cat "$root/run/stubs-build.log"; exit 1; }
done
nohup dotnet "$root/stubs/HeadOffice/bin/Debug/net10.0/HeadOffice.dll" --urls http://127.0.0.1:18080 --data "$root/run" --Logging:LogLevel:Default=Warning \
    >"$root/run/headoffice.log" 2>&1 &
echo $! >"$root/run/headoffice.pid"
wait_up 18080
