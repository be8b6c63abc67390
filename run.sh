#!/usr/bin/env bash
# ./run.sh start  installs what is missing, builds, starts PostgreSQL and the site on 127.0.0.1:8080 and prints the page's address.
# ./run.sh stop   stops the site.
# ./run.sh test   starts as above, runs the tests, then stops all that it started.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=/tmp/wa-site
PAGE=http://127.0.0.1:8080/Project/ProjectDetail.aspx

stop()
{
    nginx -c $RUN/nginx.conf -s stop 2>/dev/null || true
    kill "$(cat $RUN/mono.pid 2>/dev/null)" 2>/dev/null || true
}

start()
{
    command -v fastcgi-mono-server4 >/dev/null && command -v mcs >/dev/null && command -v nginx >/dev/null ||
        { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx; }
    dotnet build lib -nologo -v q

    if ! pg_lsclusters -h | grep -q online; then
        pg_ctlcluster 15 main start
        PG_STARTED=1
    fi
    su postgres -c "psql -tAc \"select 1 from pg_roles where rolname = 'wa'\"" | grep -q 1 ||
        su postgres -c "psql -q -c \"create role wa login password 'wa'\" -c 'create database wa owner wa'"
    PGPASSWORD=wa psql -q -h 127.0.0.1 -U wa -d wa -v ON_ERROR_STOP=1 -f db/schema.sql

    stop
    mkdir -p $RUN
    cat > $RUN/nginx.conf <<CONF
user root;
pid $RUN/nginx.pid;
error_log $RUN/nginx.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN/body;
    fastcgi_temp_path $RUN/fastcgi;
    proxy_temp_path $RUN/proxy;
    uwsgi_temp_path $RUN/uwsgi;
    scgi_temp_path $RUN/scgi;
    server {
        listen 127.0.0.1:8080;
        root $ROOT/site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
    fastcgi-mono-server4 /applications=/:$ROOT/site/ /socket=tcp:127.0.0.1:9000 > $RUN/mono.log 2>&1 &
    echo $! > $RUN/mono.pid
    nginx -c $RUN/nginx.conf
    # The first request compiles the page.
    for i in $(seq 60); do
        curl -sf -m 120 -o /dev/null "$PAGE?ProjectID=0" && break
        sleep 2
    done
}

case "${1:-}" in
    start)
        start
        echo "$PAGE?ProjectID=1"
        ;;
    stop)
        stop
        ;;
    test)
        PG_STARTED=0
        trap 'stop; [ $PG_STARTED = 1 ] && pg_ctlcluster 15 main stop' EXIT
        start
        dotnet test tests -nologo
        ;;
    *)
        echo "usage: $0 start|stop|test" >&2
        exit 2
        ;;
esac
