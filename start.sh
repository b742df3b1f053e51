#!/bin/bash
# Builds the site and serves it on 127.0.0.1:$PORT (8080 when unset) until stopped.
# SITE may name another copy of the site folder (the tests use one); src/ when unset.
set -e
cd "$(dirname "$0")"
dotnet build -nologo -v q src/LorriNix.csproj
site=$(cd "${SITE:-src}" && pwd)
port=${PORT:-8080}
run=$(mktemp -d)
[ -f "$site/App_Data/LorriNix.sqlite" ] || sqlite3 "$site/App_Data/LorriNix.sqlite" < src/App_Data/LorriNix.sql
sed "s|PORT|$port|; s|FASTCGI|$((port + 1))|; s|SITE|$site|; s|RUN|$run|" nginx.conf > "$run/nginx.conf"
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$((port + 1)) &
fastcgi=$!
nginx -c "$run/nginx.conf" &
nginx=$!
trap 'kill $fastcgi $nginx 2>/dev/null; rm -rf "$run"' EXIT INT TERM
wait
