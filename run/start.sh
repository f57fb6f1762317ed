#!/usr/bin/env bash
# Starts the site: fastcgi-mono-server4 serving 004_RelatorioIntegracao behind nginx on 127.0.0.1:$PORT.
#   run/start.sh          start (PORT defaults to 8080; the FastCGI port is PORT+1000)
#   run/start.sh stop     stop what this script started
set -e
cd "$(dirname "$0")/.."
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-$((PORT + 1000))}
ROOT=$(pwd)/004_RelatorioIntegracao
RUN=${RUN_DIR:-/tmp/relatorio-$PORT}

stop() {
    [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
    [ -f "$RUN/mono.pid" ] && kill "$(cat "$RUN/mono.pid")" 2>/dev/null || true
    [ -f "$RUN/maplink.pid" ] && kill "$(cat "$RUN/maplink.pid")" 2>/dev/null || true; rm -f "$RUN/maplink.pid"
    rm -f "$RUN/nginx.pid" "$RUN/mono.pid"
}
if [ "$1" = "stop" ]; then stop; exit 0; fi
stop
mkdir -p "$RUN"
sed -e "s|@PORT@|$PORT|g" -e "s|@FCGI_PORT@|$FCGI_PORT|g" -e "s|@ROOT@|$ROOT|g" -e "s|@RUN@|$RUN|g" run/nginx.conf > "$RUN/nginx.conf"
MONO_IOMAP=all nohup fastcgi-mono-server4 --applications=/:"$ROOT" --socket=tcp:127.0.0.1:$FCGI_PORT \
    --printlog > "$RUN/mono.log" 2>&1 &
echo $! > "$RUN/mono.pid"
nohup mono stubs/MapLink/bin/MapLink.exe 9321 > "$RUN/maplink.log" 2>&1 & echo $! > "$RUN/maplink.pid"  # MapLink geocode stand-in (MAPLINK_SOCKET_PORT)
nginx -c "$RUN/nginx.conf"
for i in $(seq 1 60); do
    if [ "$(curl -s -o /dev/null -w "%{http_code}" "http://127.0.0.1:$PORT/Error")" = 200 ]; then echo "site on http://127.0.0.1:$PORT/ (logs in $RUN)"; exit 0; fi
    sleep 1
done
echo "the site did not answer on port $PORT; see $RUN/mono.log" >&2
exit 1
