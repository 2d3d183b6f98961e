#!/usr/bin/env bash
# Prepares the local MariaDB for the library, its tests and its example: installs Debian's
# mariadb-server where missing, starts it on 127.0.0.1, creates the database and its user, and
# loads src/schema.sql into it. Run as root.
set -euo pipefail
cd "$(dirname "$0")/.."

DB_NAME="${DB_NAME:-dataaccess}"
DB_USER="${DB_USER:-dataaccess}"
DB_PASSWORD="${DB_PASSWORD:-dataaccess}"

if ! command -v mariadbd >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi

if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start
fi

mariadb <<SQL
DROP DATABASE IF EXISTS \`$DB_NAME\`;
CREATE DATABASE \`$DB_NAME\` CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASSWORD';
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO '$DB_USER'@'127.0.0.1';
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO '$DB_USER'@'localhost';
SQL
mariadb --default-character-set=utf8mb4 "$DB_NAME" < src/schema.sql
echo "MariaDB ready: database $DB_NAME, user $DB_USER on 127.0.0.1:3306"
