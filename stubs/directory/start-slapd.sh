#!/bin/bash
# Stands in for the Active Directory domain controller: starts OpenLDAP's slapd (Debian package
# slapd) from a standalone config, on 127.0.0.1 only, loaded fresh from users.ldif.
# Usage: start-slapd.sh [PORT] [STATE_DIR]   (or env LDAP_PORT, LDAP_STATE; defaults 3899 and
# <repo>/.run/slapd-PORT). Prints the slapd PID on stdout (also in STATE_DIR/slapd.pid);
# stop it with: kill "$(cat STATE_DIR/slapd.pid)".
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd)
PORT=${1:-${LDAP_PORT:-3899}}
STATE=${2:-${LDAP_STATE:-$HERE/../../.run/slapd-$PORT}}
LDIF=$HERE/users.ldif
URL=ldap://127.0.0.1:$PORT/
SUFFIX=$(awk '/^dn: /{print substr($0, 5); exit}' "$LDIF")

mkdir -p "$STATE"; STATE=$(cd "$STATE" && pwd)
if [ -f "$STATE/slapd.pid" ] && kill -0 "$(cat "$STATE/slapd.pid")" 2>/dev/null; then
  echo "slapd already running for $STATE on $URL (pid $(cat "$STATE/slapd.pid"))" >&2
  cat "$STATE/slapd.pid"; exit 0
fi
if ldapsearch -x -H "$URL" -s base -b "" -LLL dn >/dev/null 2>&1; then
  echo "an LDAP server already answers on $URL (not started from $STATE); stop it or pick another port" >&2
  exit 1
fi

rm -rf "$STATE/db" "$STATE/slapd.pid" "$STATE/slapd.args"; mkdir -p "$STATE/db"
cat > "$STATE/slapd.conf" <<CONF
include     /etc/ldap/schema/core.schema
include     /etc/ldap/schema/cosine.schema
include     /etc/ldap/schema/inetorgperson.schema
modulepath  /usr/lib/ldap
moduleload  back_mdb
pidfile     $STATE/slapd.pid
argsfile    $STATE/slapd.args
loglevel    none
# closes idle client connections, so that Mono's LDAP client never has to (see PrincipalContext.Keep)
idletimeout 1

database    mdb
suffix      "$SUFFIX"
directory   $STATE/db
access to attrs=userPassword by anonymous auth by self read by * none
access to * by * read
CONF

slapadd -q -f "$STATE/slapd.conf" -l "$LDIF"
slapd -h "$URL" -f "$STATE/slapd.conf"   # forks into the background and writes slapd.pid

for _ in $(seq 1 100); do
  if ldapsearch -x -H "$URL" -b "$SUFFIX" -s base -LLL dn >/dev/null 2>&1 && [ -s "$STATE/slapd.pid" ]; then
    echo "slapd listening on $URL, suffix $SUFFIX, state $STATE" >&2
    cat "$STATE/slapd.pid"; exit 0
  fi
  sleep 0.1
done
echo "slapd did not answer on $URL within 10 s" >&2; exit 1
