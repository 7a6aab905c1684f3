#!/usr/bin/env bash
# Setup step: installs what a clean machine lacks, makes the stand-ins' certificate and signing key
# (in .stubs/, trusted through the system store) and restores the NuGet packages.
set -euo pipefail
cd "$(dirname "$0")/.."
command -v dotnet >/dev/null || { echo "the .NET 10 SDK is required" >&2; exit 1; }
if ! /usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null || ! command -v openssl >/dev/null || ! fc-list 2>/dev/null | grep -qi 'DejaVuSans.ttf' || ! command -v pdftotext >/dev/null; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq python3-aiosmtpd openssl ca-certificates fonts-dejavu-core fontconfig poppler-utils >/dev/null
fi
mkdir -p .stubs
if [ ! -f .stubs/smtp.crt ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext subjectAltName=DNS:localhost,IP:127.0.0.1 \
    -keyout .stubs/smtp.key -out .stubs/smtp.crt 2>/dev/null
fi
if ! cmp -s .stubs/smtp.crt /usr/local/share/ca-certificates/tallano-stub.crt; then
  cp .stubs/smtp.crt /usr/local/share/ca-certificates/tallano-stub.crt
  update-ca-certificates >/dev/null 2>&1
fi
if [ ! -f .stubs/gcs-key.json ]; then
  openssl genrsa -out .stubs/gcs-key.pem 2048 2>/dev/null
  /usr/bin/python3 - <<'PY'
import json
key = open(".stubs/gcs-key.pem").read()
json.dump({"type": "service_account", "project_id": "tallano-local", "private_key_id": "local",
           "private_key": key, "client_email": "tallano@tallano-local.iam.gserviceaccount.com",
           "client_id": "1", "token_uri": "https://oauth2.googleapis.com/token"}, open(".stubs/gcs-key.json", "w"))
PY
fi
dotnet restore TallaNo.sln >/dev/null
