#!/usr/bin/env bash
# Logging library (066): the servers its tests reach on loopback.
#   SMTP (python3-aiosmtpd) on 127.0.0.1:2525, storing every mail in the Maildir /var/tmp/logging-smtp
#   MariaDB on 127.0.0.1:3306 with database/user logtest (password logtest), reached through
#   unixODBC and the MariaDB ODBC driver
# Idempotent: installs what is missing, starts what is not running, creates what is absent.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive

need=""
/usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || need="$need python3-aiosmtpd"
[ -x /usr/sbin/mariadbd ] || [ -x /usr/sbin/mysqld ] || need="$need mariadb-server"
dpkg -s unixodbc >/dev/null 2>&1 || need="$need unixodbc"
dpkg -s odbc-mariadb >/dev/null 2>&1 || need="$need odbc-mariadb"
if [ -n "$need" ]; then
  apt-get install -y -qq $need >/dev/null
fi

up() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

if ! up 2525; then
  setsid nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox /var/tmp/logging-smtp \
    >/var/tmp/logging-smtp.log 2>&1 < /dev/null &
fi

if ! up 3306; then
  service mariadb start >/dev/null 2>&1 || {
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    setsid nohup mysqld_safe --bind-address=127.0.0.1 --port=3306 >/dev/null 2>&1 < /dev/null &
  }
fi

for _ in $(seq 1 60); do
  up 2525 && up 3306 && break
  sleep 1
done

mariadb -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS logtest;
CREATE USER IF NOT EXISTS 'logtest'@'localhost' IDENTIFIED BY 'logtest';
CREATE USER IF NOT EXISTS 'logtest'@'127.0.0.1' IDENTIFIED BY 'logtest';
GRANT ALL PRIVILEGES ON logtest.* TO 'logtest'@'localhost';
GRANT ALL PRIVILEGES ON logtest.* TO 'logtest'@'127.0.0.1';
FLUSH PRIVILEGES;
SQL
