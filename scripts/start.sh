#!/usr/bin/env bash
# Starts the stand-ins, then the program on http://localhost:5000 with the settings of TallaNo/appsettings.json.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/stubs.sh start
exec dotnet run --project TallaNo --launch-profile TallaNo "$@"
