#!/usr/bin/env bash
# Installs Mono and MariaDB when missing, starts MariaDB, loads db/schema.sql and creates the
# account that DB_USER and DB_PASSWORD name. Run as root; safe to run twice.
set -eu
cd "$(dirname "$0")"
user=${DB_USER:-backup}
password=${DB_PASSWORD:-backup}

if ! dpkg -s mono-devel mariadb-server >/dev/null 2>&1; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -q
    apt-get install -y -q mono-devel mariadb-server
fi

service mariadb start
mariadb < db/schema.sql
mariadb <<SQL
CREATE USER IF NOT EXISTS '$user'@'localhost' IDENTIFIED BY '$password';
CREATE USER IF NOT EXISTS '$user'@'127.0.0.1' IDENTIFIED BY '$password';
GRANT ALL ON easy_databackup.* TO '$user'@'localhost', '$user'@'127.0.0.1';
GRANT ALL ON sollerex.* TO '$user'@'localhost', '$user'@'127.0.0.1';
SQL
