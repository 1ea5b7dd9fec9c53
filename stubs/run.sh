#!/usr/bin/env bash
# Runs a command with the portal's fixed hosts pointed at this machine: makes the certificates
# (setup.sh), then runs the command with stubs/hosts bind-mounted over /etc/hosts in a private mount
# namespace, so the machine's own /etc/hosts is never changed. Needs root (unshare, mount).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
bash "$here/setup.sh"
exec unshare -m sh -c 'mount --bind "$0" /etc/hosts && exec "$@"' "$here/hosts" "$@"
