#!/usr/bin/env bash
# Starts the service on 127.0.0.1: PostgreSQL (own data folder, schema loaded on first start),
# fastcgi-mono-server4 (ASP.NET under Mono) and nginx in front on PORT (8080 unless set).
# Runs until stopped (Ctrl-C or SIGTERM), then stops all three.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")" && pwd)
PORT=${PORT:-8080}
DATA=${DATA:-$ROOT/.data}
FCGI_PORT=${FCGI_PORT:-9000}
PGBIN=/usr/lib/postgresql/15/bin
# the database port and name are those of the connection string in web.config
PGPORT=$(sed -n 's/.*Port=\([0-9]*\).*/\1/p' "$ROOT/web.config")
PGDB=$(sed -n 's/.*Database=\([^;"]*\).*/\1/p' "$ROOT/web.config")
as_postgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

mkdir -p "$DATA/nginx"
if [ ! -e "$DATA/pg" ]; then
    pg=$DATA/pg
    if [ "$(id -u)" = 0 ] && ! runuser -u postgres -- test -x "$DATA"; then
        # postgres can't reach into this checkout: the cluster lives in postgres's home, linked from here
        pg=/var/lib/postgresql/testcentre-$(echo "$DATA" | md5sum | cut -c1-8)
        rm -rf "$pg" && ln -s "$pg" "$DATA/pg"
    fi
    mkdir -p "$pg"
    [ "$(id -u)" = 0 ] && chown postgres "$pg"
    as_postgres "$PGBIN/initdb" -D "$pg" -U postgres -A trust -E UTF8 >/dev/null
    fresh=1
fi
PGDATA=$(readlink -f "$DATA/pg")
as_postgres "$PGBIN/pg_ctl" -D "$PGDATA" -l "$PGDATA/server.log" -w \
    -o "-p $PGPORT -c listen_addresses=127.0.0.1 -k /tmp" start >/dev/null
if [ -n "${fresh:-}" ]; then
    psql -h 127.0.0.1 -p "$PGPORT" -U postgres -q -c "create database $PGDB"
    psql -h 127.0.0.1 -p "$PGPORT" -U postgres -d "$PGDB" -q -v ON_ERROR_STOP=1 -f "$ROOT/db/schema.sql"
fi

cat > "$DATA/nginx/nginx.conf" <<CONF
daemon off;
worker_processes 1;
pid $DATA/nginx/nginx.pid;
error_log $DATA/nginx/error.log;
events { worker_connections 256; }
http {
    access_log off;
    client_body_temp_path $DATA/nginx/body;
    fastcgi_temp_path $DATA/nginx/fastcgi;
    # bodies and replies stay in memory: the workers may not be able to write below this checkout
    client_body_buffer_size 1m;
    fastcgi_max_temp_file_size 0;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
        }
    }
}
CONF

pids=()
stop() {
    kill "${pids[@]}" 2>/dev/null || true
    wait "${pids[@]}" 2>/dev/null || true
    as_postgres "$PGBIN/pg_ctl" -D "$PGDATA" -m fast stop >/dev/null || true
}
trap stop EXIT
trap 'exit 0' INT TERM

fastcgi-mono-server4 /applications=/:"$ROOT" /socket=tcp:127.0.0.1:$FCGI_PORT /printlog=False &
pids+=($!)
nginx -c "$DATA/nginx/nginx.conf" &
pids+=($!)
echo "Serving on http://127.0.0.1:$PORT/src/<Name>.ashx"
wait -n "${pids[@]}"
