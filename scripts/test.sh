#!/usr/bin/env bash
# Installs what is missing, starts the hosts, builds moBlog and runs its tests under Xvfb.
set -e
cd "$(dirname "$0")/.."
# Restored before hosts.sh points http_proxy at the stand-in.
dotnet restore tests
. scripts/hosts.sh
MONO_IOMAP=all timeout 1800 xvfb-run -a dotnet test tests
