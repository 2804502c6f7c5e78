#!/bin/bash
# Stand-in for the update server: serves DIR over HTTPS on port 443 as updates.example (run as root).
# It builds the stand-in installer into DIR and writes the release manifest for it.
set -e
dir=$(realpath "$1")
stubs=$(dirname "$(realpath "$0")")
mkdir -p "$dir/app/v1/releases"
exe=$dir/Happy-Client-Setup.exe
mcs -out:"$exe" "$stubs/Happy-Client-Setup.cs" >/dev/null
printf '{"version":"1.0.0","url":"https://updates.example/Happy-Client-Setup.exe","sha256":"%s","bytes":%s}\n' \
    "$(sha256sum "$exe" | cut -d' ' -f1)" "$(stat -c %s "$exe")" > "$dir/app/v1/releases/bootstrap.json"
grep -q ' updates\.example$' /etc/hosts || echo '127.0.0.1 updates.example' >> /etc/hosts
certs=$HOME/.happy-client-update-server
if [ ! -f "$certs/cert.pem" ]; then
    mkdir -p "$certs"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=updates.example \
        -addext subjectAltName=DNS:updates.example,DNS:localhost \
        -keyout "$certs/key.pem" -out "$certs/cert.pem" 2>/dev/null
fi
cert-sync --user "$certs/cert.pem" >/dev/null
cd "$dir"
exec openssl s_server -accept 443 -WWW -quiet -cert "$certs/cert.pem" -key "$certs/key.pem"
