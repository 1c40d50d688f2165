#!/usr/bin/env bash
# Installs what the build, the tests and the stand-ins need on a Debian machine (the .NET SDK is
# already there): Mono, which runs the .NET Framework code and its tests. Safe to run again.
set -eu
sudo=; [ "$(id -u)" = 0 ] || sudo=sudo
if ! command -v mono >/dev/null; then
    $sudo apt-get update -qq
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq mono-devel ca-certificates-mono >/dev/null
fi
