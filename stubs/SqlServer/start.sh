#!/usr/bin/env bash
# Starts the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:14330, over PostgreSQL: installs
# PostgreSQL when missing, starts its cluster, creates the login and database `zentara`, builds the
# stand-in and starts it in the background. `bash stubs/SqlServer/start.sh stop` stops it.
# Run as root. Log: stubs/SqlServer/bin/standin.log.
set -euo pipefail
dir="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
port="${SQLSERVER_STANDIN_PORT:-14330}"
pidfile="$dir/bin/standin.pid"
log="$dir/bin/standin.log"

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

stop() {
  [ -f "$pidfile" ] || return 0
  local pid
  pid="$(cat "$pidfile")"
  if kill -0 "$pid" 2>/dev/null; then
    kill "$pid"
    for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
  fi
  rm -f "$pidfile"
}

if [ "${1:-start}" = stop ]; then
  stop
  exit 0
fi

# PostgreSQL: install, start the cluster, create the login and database.
if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -q </dev/null
  apt-get install -y -q postgresql </dev/null
fi
ver="$(ls /usr/lib/postgresql | sort -V | tail -1)"
pg_lsclusters -h | awk -v v="$ver" '$1 == v && $2 == "main"' | grep -q . || pg_createcluster "$ver" main
read -r pgport pgdata pglog < <(pg_lsclusters -h | awk -v v="$ver" '$1 == v && $2 == "main" { print $3, $6, $7 }')
# A machine copied while PostgreSQL ran keeps its pid and lock files, and another process may now
# hold that pid: with no server process running, they are dropped before the start.
if ! listening "$pgport" && ! pgrep -f "^/usr/lib/postgresql/$ver/bin/postgres" >/dev/null; then
  rm -f "$pgdata/postmaster.pid" "/var/run/postgresql/.s.PGSQL.$pgport.lock"
  pg_ctlcluster "$ver" main start
fi
for _ in $(seq 60); do listening "$pgport" && break; sleep 0.5; done
listening "$pgport" || { tail -n 20 "$pglog" >&2; echo "PostgreSQL did not start on port $pgport" >&2; exit 1; }
cd /tmp
psql_q() { runuser -u postgres -- psql -p "$pgport" -v ON_ERROR_STOP=1 -qtAc "$1"; }
[ "$(psql_q "select 1 from pg_roles where rolname = 'zentara'")" = 1 ] ||
  psql_q "create role zentara login superuser password 'zentara'"
[ "$(psql_q "select 1 from pg_database where datname = 'zentara'")" = 1 ] ||
  runuser -u postgres -- createdb -p "$pgport" -O zentara -E UTF8 -T template0 --locale=C.UTF-8 zentara

# The stand-in: build, (re)start, wait until it accepts connections.
stop
if listening "$port"; then
  echo "port $port on 127.0.0.1 is taken by another process" >&2
  exit 1
fi
mkdir -p "$dir/bin"
export DOTNET_NOLOGO=1 DOTNET_CLI_TELEMETRY_OPTOUT=1
if ! dotnet build "$dir/SqlServer.csproj" -c Release -nologo -v q >"$dir/bin/build.log" 2>&1 </dev/null; then
  cat "$dir/bin/build.log" >&2
  echo "building the SQL Server stand-in failed" >&2
  exit 1
fi
pgconn="Host=127.0.0.1;Port=$pgport;Username=zentara;Password=zentara;Database=zentara"
setsid dotnet "$dir/bin/Release/net10.0/SqlServer.dll" "127.0.0.1:$port" "$pgconn" >"$log" 2>&1 </dev/null &
echo $! >"$pidfile"
for _ in $(seq 120); do
  listening "$port" && { echo "SQL Server stand-in listening on 127.0.0.1:$port (pid $(cat "$pidfile"))"; exit 0; }
  kill -0 "$(cat "$pidfile")" 2>/dev/null || break
  sleep 0.5
done
tail -n 30 "$log" >&2
echo "the SQL Server stand-in did not start on 127.0.0.1:$port" >&2
stop
exit 1
