#!/usr/bin/env bash
# Starts MariaDB (lower_case_table_names=1) unless it is already running, creates the database `dashboard` and its user, and loads the schema
# (001_DashboardContexto/Schema/mariadb.sql).
# Starts Firebird 3 unless it is already running, sets SYSDBA's password to $FB_PASSWORD (default masterkey: the value
# Web.config names), creates $FB_DATABASE unless it exists and loads 001_DashboardContexto/Schema/firebird.sql.
set -e
cd "$(dirname "$0")/.."
# Table names are read case-insensitively (lower_case_table_names=1), as on the servers the reports' SQL was written for
# (`FROM Tarefas`); every table of the schema is lower case. A server running without it is restarted.
if mysqladmin --protocol=socket ping >/dev/null 2>&1 && [ "$(mysql --protocol=socket -Nse 'SELECT @@lower_case_table_names')" != 1 ]; then
    mysqladmin --protocol=socket shutdown
    for i in $(seq 1 30); do mysqladmin --protocol=socket ping >/dev/null 2>&1 || break; sleep 1; done
fi
if ! mysqladmin --protocol=socket ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql >/dev/null
    nohup mysqld_safe --user=mysql --bind-address=127.0.0.1 --lower-case-table-names=1 >/tmp/mariadb.log 2>&1 &
    for i in $(seq 1 60); do mysqladmin --protocol=socket ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql --protocol=socket -e "CREATE DATABASE IF NOT EXISTS dashboard CHARACTER SET utf8mb4;
  CREATE USER IF NOT EXISTS 'dashboard'@'localhost' IDENTIFIED BY 'dashboard';
  CREATE USER IF NOT EXISTS 'dashboard'@'127.0.0.1' IDENTIFIED BY 'dashboard';
  GRANT ALL ON dashboard.* TO 'dashboard'@'localhost';
  GRANT ALL ON dashboard.* TO 'dashboard'@'127.0.0.1';"
# The tables (idempotent: CREATE TABLE IF NOT EXISTS).
mysql --protocol=socket dashboard < 001_DashboardContexto/Schema/mariadb.sql

# Firebird 3 (Debian's firebird3.0-server does not start by itself here).
FB_DATABASE=${FB_DATABASE:-/var/lib/firebird/3.0/data/dashboard.fdb}
FB_PASSWORD=${FB_PASSWORD:-masterkey}
fb_up() { (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null; }
if ! fb_up; then
    mkdir -p /run/firebird3.0 && chown firebird: /run/firebird3.0
    setsid nohup su -s /bin/sh firebird -c /usr/sbin/firebird >/tmp/firebird.log 2>&1 &
    for i in $(seq 1 60); do fb_up && break; sleep 1; done
    fb_up || { echo "Firebird did not start; see /tmp/firebird.log" >&2; exit 1; }
fi
# SYSDBA's password is generated at install (/etc/firebird/3.0/SYSDBA.password): set it to the known one, and keep that
# file in step with it (as the file asks).
fb_login() { fbsvcmgr localhost:service_mgr -user SYSDBA -password "$1" info_server_version >/dev/null 2>&1; }
if ! fb_login "$FB_PASSWORD"; then
    FB_INSTALL_PASSWORD=$(. /etc/firebird/3.0/SYSDBA.password; echo "$ISC_PASSWORD")
    fbsvcmgr localhost:service_mgr -user SYSDBA -password "$FB_INSTALL_PASSWORD" \
        action_modify_user sec_username SYSDBA sec_password "$FB_PASSWORD"
    sed -i "s/^ISC_PASSWORD=.*/ISC_PASSWORD=\"$FB_PASSWORD\"/" /etc/firebird/3.0/SYSDBA.password
fi
# The database is created through the server (so the file belongs to the firebird user), then the schema (idempotent:
# tables only when missing, CREATE OR ALTER for the procedures).
if [ ! -f "$FB_DATABASE" ]; then
    echo "CREATE DATABASE 'localhost:$FB_DATABASE' DEFAULT CHARACTER SET UTF8;" |
        isql-fb -q -bail -user SYSDBA -password "$FB_PASSWORD"
fi
isql-fb -q -bail -user SYSDBA -password "$FB_PASSWORD" -i 001_DashboardContexto/Schema/firebird.sql "localhost:$FB_DATABASE"
