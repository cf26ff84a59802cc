#!/usr/bin/env bash
# Installs (when missing) and starts what the program needs on loopback: PostgreSQL.
set -euo pipefail

if ! command -v pg_ctlcluster >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi

PG_VERSION=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_ctlcluster "$PG_VERSION" main start 2>/dev/null || true
until pg_isready -q -h 127.0.0.1; do sleep 1; done

# The role and database named in appsettings.json
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='solvono'\"" | grep -q 1 \
  || su postgres -c "psql -qc \"CREATE ROLE solvono LOGIN CREATEDB PASSWORD 'solvono'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='solvono'\"" | grep -q 1 \
  || su postgres -c "createdb -O solvono solvono"
