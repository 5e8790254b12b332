#!/usr/bin/env bash
# Starts the site on http://127.0.0.1:5080 (PostgreSQL, the database from db/ when missing, the
# build, fastcgi-mono-server4 behind nginx), in the background. "./start.sh stop" stops it.
# With RESET_DB=1 the database is dropped first and loaded anew from db/.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$(pwd)
RUN=$ROOT/.run
PORT=5080
FASTCGI_PORT=5081

stop() {
    for name in nginx fastcgi; do
        if [ -f "$RUN/$name.pid" ]; then
            kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
            rm -f "$RUN/$name.pid"
        fi
    done
}

if [ "${1:-}" = "stop" ]; then
    stop
    exit 0
fi
stop
mkdir -p "$RUN"

# PostgreSQL, and the database with its schema and seed when it is missing.
PG_VERSION=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_ctlcluster "$PG_VERSION" main start 2>/dev/null || true
for i in $(seq 30); do su postgres -c "psql -qAt -c 'SELECT 1'" >/dev/null 2>&1 && break; sleep 1; done
if [ "${RESET_DB:-}" = "1" ]; then
    su postgres -c "dropdb --if-exists mirolix_core"
fi
if [ "$(su postgres -c "psql -qAt -c \"SELECT 1 FROM pg_database WHERE datname = 'mirolix_core'\"")" != "1" ]; then
    su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
DO $$ BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'mirolix') THEN
        CREATE ROLE mirolix LOGIN PASSWORD 'mirolix';
    END IF;
END $$;
CREATE DATABASE mirolix_core OWNER mirolix;
SQL
    PGPASSWORD=mirolix psql -q -h 127.0.0.1 -U mirolix -d mirolix_core -v ON_ERROR_STOP=1 -f db/schema.sql -f db/seed.sql
fi

dotnet build src -nologo -v q

cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/client_body;
    fastcgi_temp_path $RUN/fastcgi_temp;
    proxy_temp_path $RUN/proxy_temp;
    uwsgi_temp_path $RUN/uwsgi_temp;
    scgi_temp_path $RUN/scgi_temp;
    client_max_body_size 10m;
    server {
        listen 127.0.0.1:$PORT;
        location / {
            root $ROOT/web;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
CONF

nohup fastcgi-mono-server4 --applications=/:"$ROOT/web" --socket=tcp:127.0.0.1:$FASTCGI_PORT \
    > "$RUN/fastcgi.log" 2>&1 < /dev/null &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx.conf"

# The first request starts the application and compiles the sign-in view.
for i in $(seq 120); do
    if curl -sf -o /dev/null "http://127.0.0.1:$PORT/Account/Login"; then
        echo "Site started: http://127.0.0.1:$PORT/"
        exit 0
    fi
    sleep 1
done
echo "The site did not answer; see $RUN/fastcgi.log" >&2
exit 1
