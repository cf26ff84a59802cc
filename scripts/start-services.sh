#!/usr/bin/env bash
# Installs (when missing) and starts what the program needs on loopback: PostgreSQL, Redis, an SMTP sink
# and the stand-in server for Stripe, Twilio and Google Cloud Storage; generates throwaway service-account keys.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! command -v pg_ctlcluster >/dev/null 2>&1 || ! command -v redis-server >/dev/null 2>&1 \
   || ! /usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || ! command -v openssl >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql redis-server python3-aiosmtpd openssl >/dev/null
fi

port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# PostgreSQL, with the role and database named in appsettings.json
PG_VERSION=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_ctlcluster "$PG_VERSION" main start 2>/dev/null || true
until pg_isready -q -h 127.0.0.1; do sleep 1; done
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='solvono'\"" | grep -q 1 \
  || su postgres -c "psql -qc \"CREATE ROLE solvono LOGIN CREATEDB PASSWORD 'solvono'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='solvono'\"" | grep -q 1 \
  || su postgres -c "createdb -O solvono solvono"

# Redis
port_open 6379 || redis-server --bind 127.0.0.1 --port 6379 --daemonize yes --save "" >/dev/null

# SMTP sink: every mail lands as a file in the Maildir
MAILDIR=${SOLVONO_MAILDIR:-/tmp/solvono-mail}
mkdir -p "$MAILDIR/tmp" "$MAILDIR/new" "$MAILDIR/cur"
port_open 2525 || { setsid nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$MAILDIR" >/tmp/solvono-smtp.log 2>&1 & }

# Stand-in for Stripe, Twilio and Google Cloud Storage
port_open 12111 || { setsid nohup python3 stubs/standin/standin.py 12111 >/tmp/solvono-standin.log 2>&1 & }

# Throwaway service-account keys for the Google clients (never a real account's key)
for key in 003_Presentation/gcp-service-account-key.json 003_Presentation/firebase-service-account-key.json; do
  [ -f "$key" ] || python3 - "$key" <<'PY'
import json, subprocess, sys
pem = subprocess.run(["openssl", "genrsa", "2048"], capture_output=True, check=True, text=True).stdout
json.dump({"type": "service_account", "project_id": "solvono-local", "private_key_id": "local",
           "private_key": pem, "client_email": "solvono-local@solvono-local.iam.gserviceaccount.com",
           "client_id": "0", "token_uri": "http://127.0.0.1:12111/token"}, open(sys.argv[1], "w"))
PY
done

for port in 2525 12111; do until port_open $port; do sleep 0.5; done; done
