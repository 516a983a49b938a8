#!/usr/bin/env bash
# Starts the stand-in servers (they write the address book and the API settings into the work folder
# run/), then the program, from run/. Ctrl+C stops the program; the servers stop with this script.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
mkdir -p "$root/run" && cd "$root/run"
[ -n "${SNITCH_HOST_DIR:-}" ] || { [ -d host ] || cp -r "$root/stubs/host" host; export SNITCH_HOST_DIR="$PWD/host"; }
export PATH="$root/stubs/bin:$PATH"
export SNITCH_HANDSHAKE_PORT="${SNITCH_HANDSHAKE_PORT:-17001}"
export SNITCH_LOCAL_SERVER_PORT="${SNITCH_LOCAL_SERVER_PORT:-17002}"
# The stand-in API server's certificate, made here and trusted through SSL_CERT_FILE.
export SNITCH_API_HOST="${SNITCH_API_HOST:-127.0.0.1}" SSL_CERT_FILE="$PWD/api-cert.pem"
[ -f api-cert.pem ] || openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=$SNITCH_API_HOST" \
    -addext "subjectAltName=IP:$SNITCH_API_HOST" -addext "basicConstraints=critical,CA:TRUE" \
    -addext "extendedKeyUsage=serverAuth" -keyout api-key.pem -out api-cert.pem 2>/dev/null

dotnet build "$root/stubs/Servers/Servers.csproj" -v q -nologo
dotnet "$root/stubs/Servers/bin/Debug/net10.0/Servers.dll" > servers.log 2>&1 &
servers=$!
trap 'kill $servers 2>/dev/null' EXIT
until grep -q "Stand-in servers running" servers.log; do
    kill -0 $servers || { cat servers.log; exit 1; }
    sleep 0.2
done

dotnet "$root/src/bin/Debug/net10.0/Snitch.dll"
