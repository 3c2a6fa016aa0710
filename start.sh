#!/usr/bin/env bash
# Starts the Access Manager web services on this machine: builds them, sets up the databases on
# the first start (setup/setup.sh; AM_SETUP=1 sets them up anew), starts MariaDB when it is not
# running, then fastcgi-mono-server4 and nginx on 127.0.0.1. Ctrl-C stops both.
# Settings: AM_PORT=8080 (HTTP), AM_FASTCGI_PORT=9000, AM_NO_BUILD=1 skips the build, and the
# AM_* database settings of setup/setup.sh.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
app="$root/002_AMWebService"
port=${AM_PORT:-8080}
fcgi=${AM_FASTCGI_PORT:-9000}
run="$root/run/$port"
export MONO_IOMAP=all AM_PORT=$port

if [ "${AM_NO_BUILD:-}" != 1 ]; then
  dotnet build "$app/AMWebService.csproj" -nologo -v q -clp:ErrorsOnly
fi
if [ "${AM_SETUP:-}" = 1 ] || [ ! -f /usr/share/Belsanix/AccessManager/AccessManager_Config ]; then
  bash "$root/setup/setup.sh"
elif ! mysqladmin --protocol=socket -uroot status >/dev/null 2>&1; then
  (service mariadb start || service mysql start) >/dev/null
fi

mkdir -p "$run/tmp" "$app/logs"
cat > "$run/nginx.conf" <<NGINX
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  access_log $run/access.log;
  client_body_temp_path $run/tmp;
  fastcgi_temp_path $run/tmp;
  client_max_body_size 64m;
  server {
    listen 127.0.0.1:$port;
    root $app;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fcgi;
    }
  }
}
NGINX

pids=()
stop() { kill "${pids[@]}" 2>/dev/null || true; wait 2>/dev/null || true; }
trap 'stop; exit 0' INT TERM
trap stop EXIT
fastcgi-mono-server4 --applications=/:"$app" /socket=tcp:127.0.0.1:$fcgi > "$run/fastcgi.log" 2>&1 &
pids+=($!)
nginx -c "$run/nginx.conf" &
pids+=($!)
for s in AccessService AgentService SystemService; do
  echo "http://127.0.0.1:$port/$s.asmx"
done
wait -n
