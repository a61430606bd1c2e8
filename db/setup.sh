#!/usr/bin/env bash
# Sets up the database that stands in for SQL Server (see stubs/SqlClient): installs MariaDB when it
# is missing, starts it, creates the database and its login as the App.config settings name them,
# and loads the schema under db/ afresh, then any SQL files given as arguments.
set -euo pipefail
cd "$(dirname "$0")/.."
if [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
service mariadb status >/dev/null 2>&1 || service mariadb start
mariadb <<'SQL'
DROP DATABASE IF EXISTS TaskManager;
CREATE DATABASE TaskManager;
CREATE USER IF NOT EXISTS 'taskmanager'@'localhost' IDENTIFIED BY 'TaskManager#1';
CREATE USER IF NOT EXISTS 'taskmanager'@'127.0.0.1' IDENTIFIED BY 'TaskManager#1';
GRANT ALL PRIVILEGES ON TaskManager.* TO 'taskmanager'@'localhost';
GRANT ALL PRIVILEGES ON TaskManager.* TO 'taskmanager'@'127.0.0.1';
SQL
for file in db/tables.sql db/procedures.sql db/lists.sql stubs/SqlClient/sysobjects.sql "$@"; do
    mariadb TaskManager < "$file"
done
