#!/bin/sh
# Readies this machine for 028 NewClientTest, which is written for the hosted fax service, to run
# unchanged against the stand-in in stubs/FaxService:
#  - the host name 028 uses (connect.gartarix.net) resolves to 127.0.0.1 through /etc/hosts;
#  - the stand-in's self-signed certificate is trusted system-wide (Debian ca-certificates).
# Run as root once the stand-in has started (it writes its certificate on first start).
# Usage: sh stubs/ready-028.sh [certificate file]   (default: the stand-in's default work folder)
# Running it again changes nothing unless the certificate changed.
set -e

HOST=connect.gartarix.net
TMP=${TMPDIR:-/tmp}
CERT=${1:-${TMP%/}/gartarix-faxservice/faxservice.crt}
TRUSTED=/usr/local/share/ca-certificates/gartarix-faxservice.crt

if [ ! -f "$CERT" ]; then
    echo "certificate $CERT not found: start the stand-in first (dotnet run --project stubs/FaxService)" >&2
    exit 1
fi

# /etc/hosts: one line "127.0.0.1 HOST", replacing any other line that names the host.
if ! grep -qE "^127\.0\.0\.1[[:space:]]+$HOST[[:space:]]*$" /etc/hosts || \
   [ "$(grep -cE "^[^#]*[[:space:]]$HOST([[:space:]]|$)" /etc/hosts)" != 1 ]; then
    new=$(mktemp)
    grep -vE "^[^#]*[[:space:]]$HOST([[:space:]]|$)" /etc/hosts > "$new" || true
    echo "127.0.0.1 $HOST" >> "$new"
    # Written in place: /etc/hosts may be a mount point that cannot be replaced.
    cat "$new" > /etc/hosts
    rm -f "$new"
    echo "/etc/hosts: $HOST -> 127.0.0.1"
else
    echo "/etc/hosts: $HOST already -> 127.0.0.1"
fi

# System trust store.
if ! cmp -s "$CERT" "$TRUSTED"; then
    install -m 644 "$CERT" "$TRUSTED"
    update-ca-certificates
    echo "trusted: $CERT"
else
    echo "certificate already trusted"
fi
