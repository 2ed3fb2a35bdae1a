#!/usr/bin/env bash
# Starts the MariaDB stand-in of the ERP database on 127.0.0.1:3306 (root, no password) and loads
# esquema.sql and datos.sql. Installs mariadb-server when it is missing; needs no systemd.
# BD_DATOS sets the data folder (default /tmp/dalrazo-bd).
set -euo pipefail
D="${BD_DATOS:-/tmp/dalrazo-bd}"
cd "$(dirname "$0")"
if ! command -v mariadbd >/dev/null; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin --socket="$D/mysqld.sock" -uroot ping >/dev/null 2>&1; then
  if [ ! -d "$D/mysql" ]; then
    mkdir -p "$D"
    mariadb-install-db --user=root --datadir="$D" --auth-root-authentication-method=normal --skip-test-db >/dev/null
  fi
  setsid mariadbd --no-defaults --user=root --datadir="$D" --socket="$D/mysqld.sock" --port=3306 \
    --bind-address=127.0.0.1 --pid-file="$D/mysqld.pid" --log-error="$D/error.log" </dev/null >/dev/null 2>&1 &
  for _ in $(seq 60); do
    mariadb-admin --socket="$D/mysqld.sock" -uroot ping >/dev/null 2>&1 && break
    sleep 1
  done
fi
mariadb --socket="$D/mysqld.sock" -uroot < esquema.sql
mariadb --socket="$D/mysqld.sock" -uroot < datos.sql
echo "Base de datos de pruebas lista en 127.0.0.1:3306/CS_ACCSPY_PKG"
