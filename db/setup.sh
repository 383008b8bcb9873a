#!/usr/bin/env bash
# Starts PostgreSQL, creates the role and the database that src/App.config names when they are
# missing, and loads db/schema.sql into a new database. Safe to run twice: a database that is
# there already keeps its data (tests load the schema again themselves).
set -e
cd "$(dirname "$0")/.."
connection=$(grep -o 'connectionString="[^"]*"' src/App.config)
part() { echo "$connection" | sed -n "s/.*$1=\([^;\"]*\).*/\1/p"; }
user=$(part Username) password=$(part Password) database=$(part Database)
service postgresql start
sql() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -tAc "$1"; }
[ "$(sql "SELECT 1 FROM pg_roles WHERE rolname = '$user'")" = 1 ] || sql "CREATE ROLE $user LOGIN PASSWORD '$password'"
if [ "$(sql "SELECT 1 FROM pg_database WHERE datname = '$database'")" != 1 ]; then
    sql "CREATE DATABASE $database OWNER $user"
    PGPASSWORD=$password psql -h localhost -U "$user" -d "$database" -v ON_ERROR_STOP=1 -q -f db/schema.sql
fi
