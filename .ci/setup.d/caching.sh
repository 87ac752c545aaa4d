#!/usr/bin/env bash
# Caching: the MySQL provider's tests reach MariaDB on 127.0.0.1:3306, database
# cachetest, user dal (password dal). dal.sh installs and starts the server and makes the user;
# it is idempotent, so it is run here first whatever the order of the scripts.
# Idempotent: creates the database only when it is absent.
set -euo pipefail
bash "$(dirname "$0")/dal.sh"
mariadb -uroot -e "CREATE DATABASE IF NOT EXISTS cachetest;"
