#!/usr/bin/env bash
# Builds and runs the tests against the stand-ins.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/stubs.sh start
dotnet test TallaNo.sln "$@"
