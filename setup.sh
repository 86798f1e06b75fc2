#!/usr/bin/env bash
# Run as root: installs what the project needs, starts PostgreSQL and makes its role and databases.
set -e
apt-get update -qq
DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete postgresql nginx-light mono-fastcgi-server4 > /dev/null
pg_ctlcluster 15 main start 2> /dev/null || true
until pg_isready -q -h 127.0.0.1; do sleep 1; done
su postgres -c "psql -qc \"CREATE ROLE pelnevik LOGIN PASSWORD 'pelnevik'\"" 2> /dev/null || true
for db in pelnevik pelnevik_test; do
    su postgres -c "createdb -O pelnevik $db" 2> /dev/null || true
done
