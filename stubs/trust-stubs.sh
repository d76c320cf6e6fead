#!/usr/bin/env bash
# Points the remote host names the code calls at this machine, and makes this machine trust a
# certificate made for them, so that the stand-ins in stubs/ answer the code's https URLs.
# Needs root. The certificate and its key go to /etc/ssl/backend-stubs/.
set -euo pipefail
HOSTS="portal.example api.service.example console.realityhub.example"
DIR=/etc/ssl/backend-stubs
mkdir -p "$DIR"
if [ ! -f "$DIR/stubs.pfx" ]; then
  SAN=$(for h in $HOSTS; do printf 'DNS:%s,' "$h"; done)
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=backend-stubs" \
    -addext "subjectAltName=${SAN}IP:127.0.0.1,IP:127.0.0.2" -addext "basicConstraints=critical,CA:TRUE" \
    -keyout "$DIR/stubs.key" -out "$DIR/stubs.crt" 2>/dev/null
  openssl pkcs12 -export -inkey "$DIR/stubs.key" -in "$DIR/stubs.crt" -out "$DIR/stubs.pfx" -passout pass:
  cp "$DIR/stubs.crt" /usr/local/share/ca-certificates/backend-stubs.crt
  update-ca-certificates >/dev/null
fi
# The sign-in server listens on its own loopback address, so that it and the portal can both
# answer on port 443.
for entry in "127.0.0.1 portal.example" "127.0.0.1 api.service.example" "127.0.0.2 console.realityhub.example"; do
  h=${entry#* }
  sed -i "/\s$h\$/d" /etc/hosts
  echo "$entry" >> /etc/hosts
done
