#!/usr/bin/env bash
# Starts MariaDB unless it is already running, creates the database `dashboard` and its user, and loads the schema
# (001_DashboardContexto/Schema/mariadb.sql).
set -e
cd "$(dirname "$0")/.."
if ! mysqladmin --protocol=socket ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql >/dev/null
    nohup mysqld_safe --user=mysql --bind-address=127.0.0.1 >/tmp/mariadb.log 2>&1 &
    for i in $(seq 1 60); do mysqladmin --protocol=socket ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql --protocol=socket -e "CREATE DATABASE IF NOT EXISTS dashboard CHARACTER SET utf8mb4;
  CREATE USER IF NOT EXISTS 'dashboard'@'localhost' IDENTIFIED BY 'dashboard';
  CREATE USER IF NOT EXISTS 'dashboard'@'127.0.0.1' IDENTIFIED BY 'dashboard';
  GRANT ALL ON dashboard.* TO 'dashboard'@'localhost';
  GRANT ALL ON dashboard.* TO 'dashboard'@'127.0.0.1';"
# The tables (idempotent: CREATE TABLE IF NOT EXISTS).
mysql --protocol=socket dashboard < 001_DashboardContexto/Schema/mariadb.sql
