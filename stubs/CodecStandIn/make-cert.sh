#!/usr/bin/env bash
# Makes the codec stand-in's self-signed certificate for localhost (localhost.pfx, localhost.pem beside
# this script) when missing, and has Mono trust it, so that the HTTPS drivers connect to the stand-in.
set -e
cd "$(dirname "$0")"
if [ ! -f localhost.pfx ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -subj /CN=localhost -addext subjectAltName=DNS:localhost -days 3650 \
        -keyout localhost.key -out localhost.pem 2>/dev/null
    openssl pkcs12 -export -in localhost.pem -inkey localhost.key -out localhost.pfx -passout pass: \
        -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
fi
# Twice: when the store holds another certificate for localhost, cert-sync writes the new one and
# then deletes the old one's file, which has the same name; the second run puts the new one back.
cert-sync --user localhost.pem >/dev/null
cert-sync --user localhost.pem >/dev/null
