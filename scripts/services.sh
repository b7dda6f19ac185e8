#!/usr/bin/env bash
# Installs (when missing) and starts MariaDB, Redis and RabbitMQ on loopback, without systemd,
# then creates the databases and the user that src/appsettings.json names, and starts the loopback
# stand-in for the outside HTTP services (stubs/ServiceStandIn). Safe to run twice.
# With --fresh it first empties the databases and Redis, so the program starts on empty servers.
set -e
need=""
command -v mariadbd >/dev/null 2>&1 || command -v mysqld >/dev/null 2>&1 || need="$need mariadb-server"
command -v redis-server >/dev/null 2>&1 || need="$need redis-server"
command -v rabbitmq-server >/dev/null 2>&1 || need="$need rabbitmq-server"
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi

wait_for() { # name, command
  for i in $(seq 1 60); do
    if eval "$2" >/dev/null 2>&1; then return 0; fi
    sleep 1
  done
  echo "$1 did not start" >&2; return 1
}

# MariaDB
if ! mysqladmin --protocol=socket ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql --datadir=/var/lib/mysql >/dev/null
  (setsid mysqld_safe --bind-address=127.0.0.1 --sql-mode=NO_ENGINE_SUBSTITUTION >/dev/null 2>&1 &)
  wait_for MariaDB "mysqladmin --protocol=socket ping"
fi
if [ "$1" = "--fresh" ]; then
  mysql --protocol=socket -uroot -e "DROP DATABASE IF EXISTS mysystem; DROP DATABASE IF EXISTS mysystem_bs; DROP DATABASE IF EXISTS mysystem_cash; DROP DATABASE IF EXISTS mysystem_sp;"
fi
mysql --protocol=socket -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS mysystem CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS mysystem_bs CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS mysystem_cash CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS mysystem_sp CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'mysystem'@'localhost' IDENTIFIED BY 'mysystem';
CREATE USER IF NOT EXISTS 'mysystem'@'127.0.0.1' IDENTIFIED BY 'mysystem';
GRANT ALL PRIVILEGES ON *.* TO 'mysystem'@'localhost';
GRANT ALL PRIVILEGES ON *.* TO 'mysystem'@'127.0.0.1';
FLUSH PRIVILEGES;
SQL

# Redis
if ! redis-cli -h 127.0.0.1 ping >/dev/null 2>&1; then
  redis-server --bind 127.0.0.1 --port 6379 --daemonize yes --save "" >/dev/null
  wait_for Redis "redis-cli -h 127.0.0.1 ping"
fi
[ "$1" = "--fresh" ] && redis-cli -h 127.0.0.1 flushall >/dev/null

# RabbitMQ
if ! rabbitmqctl -q status >/dev/null 2>&1; then
  export RABBITMQ_NODE_IP_ADDRESS=127.0.0.1
  (setsid rabbitmq-server >/tmp/rabbitmq.log 2>&1 &)
  wait_for RabbitMQ "rabbitmqctl -q status"
  rabbitmqctl -q await_startup >/dev/null
fi
rabbitmqctl -q list_users | grep -q '^mysystem' || rabbitmqctl -q add_user mysystem mysystem >/dev/null
rabbitmqctl -q set_permissions -p / mysystem '.*' '.*' '.*' >/dev/null

# Stand-in for WeChat Pay, the acquirer fee API and translate (stubs/ServiceStandIn)
if ! curl -sf http://127.0.0.1:5010/health >/dev/null 2>&1; then
  standin="$(cd "$(dirname "$0")/.." && pwd)/stubs/ServiceStandIn"
  dotnet build "$standin" -o "$standin/bin/run" -v q -nologo >/dev/null
  (setsid dotnet "$standin/bin/run/ServiceStandIn.dll" --urls http://127.0.0.1:5010 >/tmp/service-standin.log 2>&1 &)
  wait_for ServiceStandIn "curl -sf http://127.0.0.1:5010/health"
fi
# Front-end libraries (layui, xlsx) that the program serves from src/node_modules
[ -d "$(dirname "$0")/../src/node_modules" ] || (cd "$(dirname "$0")/../src" && npm install --no-audit --no-fund >/dev/null)
echo "services: MariaDB, Redis, RabbitMQ and the service stand-in are up on 127.0.0.1"
