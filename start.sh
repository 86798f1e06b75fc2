#!/usr/bin/env bash
# Builds the web application and serves it on 127.0.0.1:$PORT (8080 unless set) through
# fastcgi-mono-server4 behind nginx; PostgreSQL must be running (setup.sh). Ctrl-C stops both.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
web=$PWD/Pelnevik.Web
run=$(mktemp -d)
dotnet build "$web" -nologo -v q
sed -e "s|@PORT@|$PORT|; s|@ROOT@|$web|; s|@RUN@|$run|" nginx.conf > "$run/nginx.conf"
fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:9000 &
trap "kill $!" EXIT
nginx -c "$run/nginx.conf" -p "$run"
