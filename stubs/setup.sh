#!/usr/bin/env bash
# Installs what the build, the tests and the stand-ins need on a Debian machine (the .NET SDK is
# already there): Mono, which runs the .NET Framework code and its tests, and the certificate of the
# speed test stand-in for localhost, made here and trusted by the system and Mono. Safe to run again.
set -eu
sudo=; [ "$(id -u)" = 0 ] || sudo=sudo
if ! command -v mono >/dev/null || ! command -v cert-sync >/dev/null; then
    $sudo apt-get update -qq
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq mono-devel ca-certificates-mono >/dev/null
fi
certs=$(dirname "$0")/certs
if [ ! -f "$certs/localhost.crt" ]; then
    mkdir -p "$certs"
    # A subject of its own each time: Mono's store keeps the certificates made before, and would
    # take one of them for a name that they share.
    openssl req -x509 -newkey rsa:2048 -nodes -days 825 -addext subjectAltName=DNS:localhost \
        -subj "/CN=localhost/O=QuareLia speed test stand-in $(date +%s%N)" \
        -keyout "$certs/localhost.key" -out "$certs/localhost.crt" 2>/dev/null
fi
# One file a certificate, so that the certificate of each checkout stays trusted.
trusted=/usr/local/share/ca-certificates/quarelia-speed-stand-in-$(sha256sum <"$certs/localhost.crt" | cut -c1-16).crt
if [ ! -f "$trusted" ]; then
    $sudo cp "$certs/localhost.crt" "$trusted"
    $sudo update-ca-certificates >/dev/null
fi
