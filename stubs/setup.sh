#!/usr/bin/env bash
# Prepares the work folder (the current directory) for a start on this machine: makes the stand-in
# API server's certificate (api-cert.pem / api-key.pem; the program trusts it through
# SSL_CERT_FILE=api-cert.pem) and writes the settings that point the program at the stand-in servers
# (`Servers setup`, stubs/Servers/Setup.cs). Then start the stand-in servers and the program from here.
set -euo pipefail
stubs="$(cd "$(dirname "$0")" && pwd)"
host="${SNITCH_API_HOST:-127.0.0.1}"
if [ ! -f api-cert.pem ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=$host" \
    -addext "subjectAltName=IP:$host,DNS:localhost" -addext "basicConstraints=critical,CA:TRUE" \
    -addext "extendedKeyUsage=serverAuth" -keyout api-key.pem -out api-cert.pem 2>/dev/null
fi
dotnet build "$stubs/Servers" -v q -nologo >/dev/null
dotnet run --no-build --project "$stubs/Servers" -- setup
