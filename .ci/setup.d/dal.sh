#!/usr/bin/env bash
# Data access library (027): the servers its tests reach on loopback.
#   MariaDB on 127.0.0.1:3306: database daltest, user dal (password dal)
#   PostgreSQL 15 on 127.0.0.1:5432: database daltest, user dal (password dal)
# Idempotent: installs what is missing, starts what is not running, creates what is absent.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive

need=""
[ -x /usr/sbin/mariadbd ] || [ -x /usr/sbin/mysqld ] || need="$need mariadb-server"
[ -x /usr/bin/pg_ctlcluster ] || need="$need postgresql"
dpkg -s libsqlite3-0 >/dev/null 2>&1 || need="$need libsqlite3-0"
if [ -n "$need" ]; then
  apt-get install -y -qq $need >/dev/null
fi

up() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

if ! up 3306; then
  service mariadb start >/dev/null 2>&1 || {
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    setsid nohup mysqld_safe --bind-address=127.0.0.1 --port=3306 >/dev/null 2>&1 < /dev/null &
  }
fi

if ! up 5432; then
  version=$(ls /usr/lib/postgresql | sort -n | tail -1)
  pg_lsclusters -h | grep -q "^$version main" || pg_createcluster "$version" main >/dev/null
  pg_ctlcluster "$version" main start
fi

for _ in $(seq 1 60); do
  up 3306 && up 5432 && break
  sleep 1
done

mariadb -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS daltest;
CREATE USER IF NOT EXISTS 'dal'@'localhost' IDENTIFIED BY 'dal';
CREATE USER IF NOT EXISTS 'dal'@'127.0.0.1' IDENTIFIED BY 'dal';
GRANT ALL PRIVILEGES ON *.* TO 'dal'@'localhost';
GRANT ALL PRIVILEGES ON *.* TO 'dal'@'127.0.0.1';
FLUSH PRIVILEGES;
SQL

cd /tmp
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'dal'\"" | grep -q 1 \
  || su postgres -c "psql -qc \"CREATE ROLE dal LOGIN CREATEDB PASSWORD 'dal'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'daltest'\"" | grep -q 1 \
  || su postgres -c "psql -qc \"CREATE DATABASE daltest OWNER dal\""
