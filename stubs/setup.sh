#!/usr/bin/env bash
# Makes the certificates the portal stand-in and ZALNOZA.SOLVEREL.Inventory need, once (files in stubs/certs/, ignored by git):
# - portal.pfx: the stand-in's TLS certificate, its SANs naming the four portal hosts, trusted for Mono;
# - branch.crt: a branch certificate ("=branch." in its subject) in CurrentUser\My, as CertManager expects.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)/certs"
mkdir -p "$dir"
cd "$dir"
command -v openssl >/dev/null || { export DEBIAN_FRONTEND=noninteractive; apt-get update -q; apt-get install -y -q openssl; }

if [ ! -f portal.pfx ]; then
  # Mono keeps trusted certificates by subject: a subject of its own keeps a new one from being shadowed by an old one.
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout portal.key -out portal.crt \
    -subj "/O=Portal stand-in $(date +%s%N)/CN=management.alreren123.biz" \
    -addext "subjectAltName=DNS:management.alreren123.biz,DNS:management.alreren123.com,DNS:sso.alreren123.biz,DNS:sso.alreren123.com" 2>/dev/null
  # Mono reads only the older PKCS#12 encryption.
  openssl pkcs12 -export -in portal.crt -inkey portal.key -out portal.pfx -passout pass: \
    -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
  rm -f branch.crt
fi
if [ ! -f branch.crt ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout branch.key -out branch.crt -subj "/O=Stand-in Stores/CN=branch.0042.standin" 2>/dev/null
fi

cert-sync --quiet --user portal.crt >/dev/null
if ! certmgr -list -c My 2>/dev/null | grep "branch.0042.standin" >/dev/null; then
  certmgr -add -c My branch.crt >/dev/null
fi
