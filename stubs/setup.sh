#!/usr/bin/env bash
# Prepares the work folder (the current directory) for a start on this machine: makes the stand-in
# API server's certificate (api-cert.pem / api-key.pem), which the program trusts through
# SSL_CERT_FILE=api-cert.pem. Then start the stand-in servers (they write the settings that point the
# program at them) and the program from here.
set -euo pipefail
host="${SNITCH_API_HOST:-127.0.0.1}"
if [ ! -f api-cert.pem ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=$host" \
    -addext "subjectAltName=IP:$host,DNS:localhost" -addext "basicConstraints=critical,CA:TRUE" \
    -addext "extendedKeyUsage=serverAuth" -keyout api-key.pem -out api-cert.pem 2>/dev/null
fi
