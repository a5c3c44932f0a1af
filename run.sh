#!/usr/bin/env bash
# Serves the site on http://localhost:8080/ with the SMTP stand-in (mail in mail/new).
# ./run.sh serves until stopped; ./run.sh CMD ... serves while CMD runs, then exits with its status.
set -e
cd "$(dirname "$0")"
dotnet build src
[ -f stubs/cert.pem ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost/OU=$RANDOM$RANDOM" \
    -addext subjectAltName=DNS:localhost -keyout stubs/key.pem -out stubs/cert.pem
cert-sync --quiet --user stubs/cert.pem
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
/usr/bin/python3 stubs/smtp.py mail &
SMTP_HOST=localhost fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD" -c nginx.conf &
for i in $(seq 120); do curl -sf -o /dev/null http://localhost:8080/ && break; sleep 1; done
if [ $# -gt 0 ]; then "$@"; else wait; fi
