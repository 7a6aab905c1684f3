#!/usr/bin/env bash
# Starts (or stops) the stand-ins for SMTP (port 2465) and Google Cloud Storage (port 4443), kept in .stubs/.
set -euo pipefail
cd "$(dirname "$0")/.."
if [ "${1:-start}" = stop ]; then
  for pid in .stubs/*.pid; do [ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null; rm -f "$pid"; done
  exit 0
fi
up() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
if ! up 2465; then
  /usr/bin/python3 stubs/smtp/server.py 2465 .stubs/smtp.crt .stubs/smtp.key .stubs/mail tallano tallano-smtp >.stubs/smtp.log 2>&1 &
  echo $! > .stubs/smtp.pid
fi
if ! up 4443; then
  /usr/bin/python3 stubs/gcs/server.py 4443 .stubs/gcs >.stubs/gcs.log 2>&1 &
  echo $! > .stubs/gcs.pid
fi
for _ in $(seq 50); do up 2465 && up 4443 && exit 0; sleep 0.2; done
echo "the stand-ins did not start; see .stubs/*.log" >&2; exit 1
