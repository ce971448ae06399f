#!/bin/bash
# Starts TRN2's backend: PostgreSQL on 127.0.0.1:5432 (data in $TRN2_PGDATA, default /tmp/trn2-pgdata) and parse-server on 127.0.0.1:1337/parse.
set -e
cd "$(dirname "$0")"
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
PGDATA=${TRN2_PGDATA:-/tmp/trn2-pgdata}
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

[ -d node_modules/parse-server ] || npm ci --no-audit --no-fund
if [ ! -f "$PGDATA/PG_VERSION" ]; then
	mkdir -p "$PGDATA"
	[ "$(id -u)" = 0 ] && chown postgres "$PGDATA"
	as_pg "$PGBIN/initdb" -D "$PGDATA" -U postgres -A trust >/dev/null
fi
if ! "$PGBIN/pg_isready" -q -h 127.0.0.1 -p 5432; then
	as_pg "$PGBIN/pg_ctl" -D "$PGDATA" -l "$PGDATA/postgres.log" -o "-c listen_addresses=127.0.0.1 -p 5432 -k /tmp" -w start
fi
psql -h 127.0.0.1 -U postgres -tAc "SELECT 1 FROM pg_roles WHERE rolname='trn2'" | grep -q 1 ||
	psql -h 127.0.0.1 -U postgres -qc "CREATE ROLE trn2 LOGIN PASSWORD 'trn2'"
psql -h 127.0.0.1 -U postgres -tAc "SELECT 1 FROM pg_database WHERE datname='trn2'" | grep -q 1 ||
	psql -h 127.0.0.1 -U postgres -qc "CREATE DATABASE trn2 OWNER trn2"
if ! curl -sf http://127.0.0.1:1337/parse/health >/dev/null; then
	nohup node index.js > server.log 2>&1 &
	for i in $(seq 60); do
		curl -sf http://127.0.0.1:1337/parse/health >/dev/null && break
		sleep 1
	done
fi
curl -sf http://127.0.0.1:1337/parse/health
echo
