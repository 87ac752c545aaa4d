#!/usr/bin/env bash
# Link tracker (004): its SQLite store runs over the system's libsqlite3 (dllmap e_sqlite3 -> libsqlite3.so.0).
# The HTTP server its URL check reaches is started by the test itself (HttpListener on a free 127.0.0.1 port).
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
dpkg -s libsqlite3-0 >/dev/null 2>&1 || apt-get install -y -qq libsqlite3-0 >/dev/null
