#!/usr/bin/env bash
# Repair of Debian's xsp4 (mono-xsp4 4.2) under Mono 6.8, which dies at start because it names TLS types that
# Mono 6 removed from Mono.Security (mono/mono#18500). Builds, into OUTDIR, a shim assembly holding those types
# (XspTlsShim.cs) and a copy of /usr/lib/mono/4.5/xsp4.exe retargeted to it with Mono.Cecil (PatchXsp.cs).
# No system file changes and no binary is committed. Plain HTTP only.
# Usage: make-xsp4-fixed.sh OUTDIR   then, from the site folder:
#        MONO_PATH=OUTDIR mono OUTDIR/xsp4.exe --port N --address 127.0.0.1 --root . --nonstop
# Skips the work when OUTDIR/xsp4.exe is already newer than this script, the two sources and the stock xsp4.exe.
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd)
OUT=$(mkdir -p "${1:-xsp4-fixed}" && cd "${1:-xsp4-fixed}" && pwd)
XSP=/usr/lib/mono/4.5/xsp4.exe
CECIL=/usr/lib/mono/gac/Mono.Cecil/0.11.0.0__0738eb9f132ed756/Mono.Cecil.dll

up_to_date=1
for f in "$HERE/make-xsp4-fixed.sh" "$HERE/XspTlsShim.cs" "$HERE/PatchXsp.cs" "$XSP"; do
  [ -f "$OUT/xsp4.exe" ] && [ -f "$OUT/XspTlsShim.dll" ] && [ "$OUT/xsp4.exe" -nt "$f" ] || up_to_date=0
done
if [ "$up_to_date" = 1 ]; then echo "xsp4 repair up to date in $OUT"; exit 0; fi

mcs -nologo -target:library -out:"$OUT/XspTlsShim.dll" "$HERE/XspTlsShim.cs"
mcs -nologo -r:"$CECIL" -out:"$OUT/PatchXsp.exe" "$HERE/PatchXsp.cs"
rm -f "$OUT/xsp4.exe"
mono "$OUT/PatchXsp.exe" "$XSP" "$OUT/xsp4.exe"
rm -f "$OUT/PatchXsp.exe"
