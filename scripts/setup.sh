#!/usr/bin/env bash
# Setup step: installs what a clean machine lacks for the program, its stand-ins and its tests.
set -euo pipefail
cd "$(dirname "$0")/.."
command -v dotnet >/dev/null || { echo "the .NET 10 SDK is required" >&2; exit 1; }
dotnet restore TallaNo.sln >/dev/null
