#!/usr/bin/env bash
# Installs what is missing, starts the hosts, builds moBlog and runs it (under Xvfb when there is no display).
set -e
cd "$(dirname "$0")/.."
# Restored before hosts.sh points http_proxy at the stand-in.
dotnet restore src
. scripts/hosts.sh
dotnet build src
run=(mono src/bin/Debug/net48/moBlog.exe)
[ -n "${DISPLAY:-}" ] || run=(xvfb-run -a "${run[@]}")
MONO_IOMAP=all "${run[@]}"
