#!/usr/bin/env bash
# Starts a MariaDB server on 127.0.0.1 for the tests and the example, installing Debian's
# mariadb-server first when it is missing. Does nothing more when the server already answers.
set -euo pipefail

PORT="${TORVALIN_DB_PORT:-3307}"
DATA="${TORVALIN_DB_DATA:-/tmp/torvalin-mariadb}"
SOCK="$DATA/mysqld.sock"

answers() {
    mariadb-admin --protocol=tcp -h127.0.0.1 -P"$PORT" -utorvalin -ptorvalin ping >/dev/null 2>&1
}

if command -v mariadb-admin >/dev/null && answers; then
    exit 0
fi

if ! command -v mariadbd >/dev/null; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -q >/dev/null
    apt-get install -y -q mariadb-server >/dev/null
fi

mkdir -p "$DATA"
if [ ! -d "$DATA/db/mysql" ]; then
    mariadb-install-db --user=root --datadir="$DATA/db" >"$DATA/install.log" 2>&1
fi

setsid mariadbd --user=root --datadir="$DATA/db" --bind-address=127.0.0.1 --port="$PORT" \
    --socket="$SOCK" --pid-file="$DATA/mysqld.pid" --log-error="$DATA/error.log" \
    --local-infile=1 </dev/null >/dev/null 2>&1 &

for _ in $(seq 60); do
    mariadb-admin --socket="$SOCK" -uroot ping >/dev/null 2>&1 && break
    sleep 1
done

mariadb --socket="$SOCK" -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS torvalin;
CREATE USER IF NOT EXISTS 'torvalin'@'127.0.0.1' IDENTIFIED BY 'torvalin';
CREATE USER IF NOT EXISTS 'torvalin'@'localhost' IDENTIFIED BY 'torvalin';
GRANT ALL ON torvalin.* TO 'torvalin'@'127.0.0.1';
GRANT ALL ON torvalin.* TO 'torvalin'@'localhost';
SQL

answers || { cat "$DATA/error.log" >&2; exit 1; }
echo "MariaDB answers on 127.0.0.1:$PORT"
