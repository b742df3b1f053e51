#!/bin/bash
# Drives each job through the running site, served by start.sh from a scratch copy of src/
# with its own App_Data and test data; ends with "N passed, N failed".
cd "$(dirname "$0")/.."
site=$(mktemp -d)
mkdir "$site/App_Data"
cp src/Web.config "$site"
ln -s "$PWD/src/bin" "$site/bin"
db="$site/App_Data/LorriNix.sqlite"
sqlite3 "$db" < src/App_Data/LorriNix.sql
sqlite3 "$db" "INSERT INTO Proyecto VALUES (1, 10, 'Huerto escolar'), (2, 20, 'Biblioteca'), (3, 30, 'Pista');
	INSERT INTO Config VALUES (1, 1), (2, 2), (3, NULL); INSERT INTO Votacion VALUES (1, 3, 'nadie');"
pins() { printf 'ana;1111\nana;9999\nbeto;2222\neva\nfede;1;2\ncarla;%s\ndani;%s\n' "$1" "$2" > "$site/App_Data/LorriNix.txt"; }
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
url=http://127.0.0.1:$port
SITE=$site PORT=$port ./start.sh > "$site/start.log" 2>&1 &
trap 'kill $!; rm -rf "$site"' EXIT
for i in $(seq 120); do curl -sf -o /dev/null "$url/votos" && break; sleep 1; done

passed=0 failed=0
check() {
	if [ "$2" = "$3" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL $1: wanted '$2', got '$3'"; fi
}
status() { curl -s -o /dev/null -w '%{http_code}' "$@"; }
error="Ha habido un error en el proceso. Por favor, intente votar más tarde."

# sync: listed members with their PIN; bad lines make no member; the first PIN of a name wins
pins 1234 9999
curl -s "$url/sync" > /dev/null
check "sync makes the listed members" "ana beto carla dani" "$(sqlite3 "$db" "SELECT group_concat(UserName, ' ') FROM (SELECT UserName FROM AspNetUsers ORDER BY UserName)")"
check "member signs in with PIN" 200 "$(status -u beto:2222 "$url/votar")"
check "repeated name keeps its first PIN" 401 "$(status -u ana:9999 "$url/votar")"
# a member on the default PIN 1234 gets the listed one; one on another password keeps it
pins 3333 4444
curl -s "$url/sync" > /dev/null
check "default PIN is changed" 200 "$(status -u carla:3333 "$url/votar")"
check "other password is kept on sync" 200 "$(status -u dani:9999 "$url/votar")"

# reset: the member signs in with the listed PIN
curl -s "$url/sync?usuario=dani" > /dev/null
check "reset to the listed PIN" 200 "$(status -u dani:4444 "$url/votar")"

# vote: one across all active calls, kept over a reset; inactive and empty numbers fail; no sign-in is refused
check "vote" "Su voto ha sido registrado para Huerto escolar, gracias." "$(curl -s -u ana:1111 "$url/votar?proyecto=10")"
check "second vote in another active call" "Ud. ya ha votado al proyecto Huerto escolar en ésta convocatoria." "$(curl -s -u ana:1111 "$url/votar?proyecto=20")"
curl -s "$url/sync?usuario=ana" > /dev/null
check "reset keeps the member's vote" "Ud. ya ha votado al proyecto Huerto escolar en ésta convocatoria." "$(curl -s -u ana:1111 "$url/votar?proyecto=10")"
check "vote for an inactive project" "$error" "$(curl -s -u beto:2222 "$url/votar?proyecto=30")"
check "vote with an empty number" "$error" "$(curl -s -u beto:2222 "$url/votar?proyecto=")"
check "vote without sign-in" 401 "$(status "$url/votar?proyecto=10")"

# count: active projects count their votes; inactive ones report 0; unknown ones have no name
check "count" "Huerto escolar: 1" "$(curl -s "$url/votos?proyecto=10")"
check "count of an inactive project" "Pista: 0" "$(curl -s "$url/votos?proyecto=30")"
check "count of an unknown project" "Proyecto desconocido: 0" "$(curl -s "$url/votos?proyecto=99")"

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
