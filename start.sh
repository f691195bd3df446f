#!/usr/bin/env bash
# Builds the solution and starts the site on 127.0.0.1 with what it needs around it: the directory
# (slapd), the POSIX accounts behind Windows identities (needs root), Python's SMTP debugging server
# and the repaired xsp4. Usage: ./start.sh [PORT] (default 9300) to start, ./start.sh stop to stop.
# The slapd and SMTP ports are those of Melrovio.DallaTra.Portal/Web.config (3899 and 2525).
set -euo pipefail
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN=$ROOT/.run
SITE=$ROOT/Melrovio.DallaTra.Portal

stop() {
  for pid in "$RUN/xsp.pid" "$RUN/smtp.pid" "$RUN/slapd/slapd.pid"; do
    if [ -f "$pid" ]; then kill "$(cat "$pid")" 2>/dev/null || true; rm -f "$pid"; fi
  done
}
if [ "${1:-}" = stop ]; then stop; echo "stopped"; exit 0; fi
PORT=${1:-9300}
stop
mkdir -p "$RUN/tmp"
dotnet build "$ROOT/MelrovioDallaTra.slnx" -nologo -v q
"$ROOT/stubs/xsp4/make-xsp4-fixed.sh" "$RUN/xsp4"
"$ROOT/stubs/directory/start-slapd.sh" 3899 "$RUN/slapd" > /dev/null
"$ROOT/stubs/directory/make-accounts.sh" EXAMPLE
nohup python3 -W ignore -m smtpd -n -c DebuggingServer 127.0.0.1:2525 > "$RUN/smtp.log" 2>&1 &
echo $! > "$RUN/smtp.pid"
cd "$SITE"
MONO_PATH="$RUN/xsp4" TMPDIR="$RUN/tmp" nohup mono "$RUN/xsp4/xsp4.exe" --port "$PORT" --address 127.0.0.1 \
  --root "$SITE" --nonstop > "$RUN/xsp.log" 2>&1 &
echo $! > "$RUN/xsp.pid"
for _ in $(seq 1 100); do curl -s -o /dev/null "http://127.0.0.1:$PORT/" && break; sleep 0.2; done
echo "site: http://127.0.0.1:$PORT/api/...   sign in with Basic credentials, e.g. curl -u 'EXAMPLE\\tester:tester123'"
echo "log: Melrovio.DallaTra.Portal/App_Data/portal.log, e-mails: .run/smtp.log; stop: ./start.sh stop"
