#!/bin/bash
# Stands in for the Windows domain accounts: for each user of users.ldif, creates (as root) the
# POSIX account "DOMAIN\login" and after it, with the same UID, the account named by the UPN
# "login@domain" (domain in lower case). Mono's WindowsIdentity is the POSIX account of that name
# and its Name is the first account with that UID, so new WindowsIdentity(upn).Name reads
# "DOMAIN\login" as on Windows. Usage: make-accounts.sh [DOMAIN]  (or env DOMAIN_NAME; default
# EXAMPLE, the DomainName appSetting). Idempotent: existing accounts are kept.
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd)
DOMAIN=${1:-${DOMAIN_NAME:-EXAMPLE}}

uid_of() { getent passwd "$1" | cut -d: -f3; }
for login in $(awk '/^uid: /{print $2}' "$HERE/users.ldif"); do
  name="$DOMAIN\\$login"; upn="$login@${DOMAIN,,}"
  getent passwd "$name" >/dev/null || useradd --badname -M -N -s /usr/sbin/nologin "$name"
  uid=$(uid_of "$name")
  getent passwd "$upn" >/dev/null || useradd --badname -M -N -s /usr/sbin/nologin -o -u "$uid" "$upn"
  if [ "$(uid_of "$upn")" != "$uid" ] || [ "$(getent passwd "$uid" | cut -d: -f1)" != "$name" ]; then
    echo "account $upn must follow $name with UID $uid; remove it (userdel) and run again" >&2; exit 1
  fi
  echo "$name = $upn (uid $uid)"
done
