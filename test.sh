#!/usr/bin/env bash
# Builds and starts the site, runs the tests against it, and stops what it started.
set -uo pipefail
cd "$(dirname "$0")"
./start.sh || { ./start.sh stop; exit 1; }
CORE_BASE_URL=http://127.0.0.1:5080 dotnet test tests --nologo
status=$?
./start.sh stop
exit $status
