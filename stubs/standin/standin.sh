#!/bin/bash
# Stand-in for SQL Server / Oracle: MariaDB plays the server for tests and tries.
# Not part of the program. Usage:
#   standin.sh start | stop
#   standin.sh create NAME sqlserver|oracle [legacy] [limited]
#   standin.sh connstr NAME sqlserver|oracle
#   standin.sh sql NAME "STATEMENTS"
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd)
DIR=${STANDIN_DIR:-/tmp/dbutility-standin}
PORT=${STANDIN_PORT:-3307}
SOCK=$DIR/mysqld.sock
PID=$DIR/mysqld.pid
export PATH=$PATH:/usr/sbin:/usr/bin

die() { echo "standin: $*" >&2; exit 1; }
server() { command -v mariadbd || command -v mysqld; }
client() { mariadb -uroot -S "$SOCK" "$@"; }
running() { [ -f "$PID" ] && kill -0 "$(cat "$PID")" 2>/dev/null; }

start() {
  if ! server >/dev/null || ! ls /usr/lib/*/odbc/libmaodbc.so >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server odbc-mariadb unixodbc
  fi
  if ! odbcinst -q -d -n "MariaDB Unicode" >/dev/null 2>&1; then
    printf '[MariaDB Unicode]\nDriver=%s\n' "$(ls /usr/lib/*/odbc/libmaodbc.so | head -1)" > /tmp/standin-odbc.ini
    odbcinst -i -d -f /tmp/standin-odbc.ini
  fi
  if running; then echo "standin: already running (pid $(cat "$PID"), port $PORT)"; return; fi
  mkdir -p "$DIR"
  if [ ! -d "$DIR/data/mysql" ]; then
    mariadb-install-db --no-defaults --user=root --datadir="$DIR/data" \
      --auth-root-authentication-method=normal --skip-test-db >"$DIR/install.log" 2>&1 \
      || die "mariadb-install-db failed, see $DIR/install.log"
  fi
  setsid "$(server)" --no-defaults --user=root --datadir="$DIR/data" --socket="$SOCK" \
    --pid-file="$PID" --port="$PORT" --bind-address=127.0.0.1 --skip-name-resolve \
    --log-error="$DIR/error.log" </dev/null >/dev/null 2>&1 &
  for _ in $(seq 60); do
    if client -e "SELECT 1" >/dev/null 2>&1; then
      client -e "DROP USER IF EXISTS ''@'localhost', ''@'$(hostname)'"
      echo "standin: running on 127.0.0.1:$PORT"; return
    fi
    sleep 1
  done
  die "server did not answer within 60 s, see $DIR/error.log"
}

stop() {
  running || { echo "standin: not running"; return; }
  local p; p=$(cat "$PID"); kill "$p"
  for _ in $(seq 60); do kill -0 "$p" 2>/dev/null || { echo "standin: stopped"; return; }; sleep 1; done
  die "server (pid $p) did not stop within 60 s"
}

create() {
  local n=$1 d=$2; shift 2
  local legacy= limited=
  for o in "$@"; do case $o in legacy) legacy=1;; limited) limited=1;; *) die "unknown option $o";; esac; done
  [ -f "$HERE/$d.sql" ] || die "dialect must be sqlserver or oracle"
  local u="'$n'@'localhost', '$n'@'127.0.0.1'" privs="ALL PRIVILEGES"
  [ -n "$limited" ] && privs="SELECT, INSERT, UPDATE, DELETE, EXECUTE"
  client <<SQL
DROP DATABASE IF EXISTS \`$n\`;
CREATE DATABASE \`$n\`;
DROP USER IF EXISTS $u;
CREATE USER '$n'@'localhost' IDENTIFIED BY 'secret';
CREATE USER '$n'@'127.0.0.1' IDENTIFIED BY 'secret';
GRANT $privs ON \`$n\`.* TO $u;
SQL
  client "$n" < "$HERE/$d.sql"
  if [ "$d" = sqlserver ] && [ -z "$limited" ]; then
    client -e "CREATE ROLE IF NOT EXISTS db_owner; GRANT db_owner TO $u;
      SET DEFAULT ROLE db_owner FOR '$n'@'localhost'; SET DEFAULT ROLE db_owner FOR '$n'@'127.0.0.1';"
  fi
  if [ -n "$legacy" ]; then
    client "$n" <<'SQL'
CREATE TABLE TBL_ACTIONS (ACTION_ID INT NOT NULL, ACTION_NAME VARCHAR(64), DESCRIPTION VARCHAR(255), TIME_STAMP DATETIME);
INSERT INTO TBL_ACTIONS VALUES (1, 'login', 'User logged in', '2001-02-03 04:05:06'),
  (2, 'upload', 'File uploaded', '2002-03-04 05:06:07'), (3, 'logout', 'User logged out', '2003-04-05 06:07:08');
SQL
  fi
  echo "standin: created $d database $n${legacy:+ (legacy)}${limited:+ (limited)}"
}

connstr() {
  local s="Driver={MariaDB Unicode};Server=127.0.0.1;Port=$PORT;Database=$1;User=$1;Password=secret"
  [ "$2" = oracle ] && s="$s;InitStmt=SET sql_mode=ORACLE"
  echo "$s"
}

case ${1:-} in
  start) start ;;
  stop) stop ;;
  create) [ $# -ge 3 ] || die "usage: create NAME sqlserver|oracle [legacy] [limited]"; shift; create "$@" ;;
  connstr) [ $# -eq 3 ] || die "usage: connstr NAME sqlserver|oracle"; connstr "$2" "$3" ;;
  sql) [ $# -eq 3 ] || die "usage: sql NAME STATEMENTS"; client -N -B "$2" -e "$3" ;;
  *) die "usage: standin.sh start|stop|create|connstr|sql ..." ;;
esac
