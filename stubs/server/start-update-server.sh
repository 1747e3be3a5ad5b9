#!/usr/bin/env bash
# Stand-in for the maker's update server: makes the served files (make-served-files.sh) and
# serves them on http://localhost:8090/ with Debian's python3 http.server, in the background.
# Usage: start-update-server.sh [stop]. Served folder: $DORLAVIO_WWW (default /tmp/dorlavio-www).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
www="${DORLAVIO_WWW:-/tmp/dorlavio-www}"
pidfile="$www.pid"
if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then
    kill "$(cat "$pidfile")"
    rm -f "$pidfile"
fi
[ "${1:-}" = stop ] && exit 0
"$here/make-served-files.sh" "$www"
nohup python3 -m http.server 8090 --bind 127.0.0.1 --directory "$www" >"$www.log" 2>&1 &
echo $! >"$pidfile"
for _ in $(seq 50); do
    python3 -c 'import urllib.request; urllib.request.urlopen("http://localhost:8090/imageVersion.xml")' 2>/dev/null && exit 0
    sleep 0.1
done
echo "update server did not start" >&2
exit 1
