#!/usr/bin/env bash
# Builds the site, then starts the SQL Server stand-in, fastcgi-mono-server4 and nginx on 127.0.0.1 and
# prints the site's address; Ctrl-C (or ending this script) stops them.
# Settings: HTTP_PORT (8080), FCGI_PORT (9000), SQL_PORT (1433), SITE_DIR (site), DATA_DIR (data),
# NO_BUILD=1 to start what was built before.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
HTTP_PORT=${HTTP_PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
SQL_PORT=${SQL_PORT:-1433}
SITE_DIR=$(realpath "${SITE_DIR:-$root/site}")
DATA_DIR=$(realpath -m "${DATA_DIR:-$root/data}")
# Mono takes Encoding.Default (the coupon template is read with it) and the .aspx files' encoding from the locale.
export LANG=${LANG:-C.UTF-8}
if [ "${NO_BUILD:-0}" != 1 ]; then
  dotnet build "$root/web.csproj" -nologo -v q
  dotnet build "$root/stubs/SqlServer/SqlServer.csproj" -nologo -v q
  [ "$SITE_DIR" = "$root/site" ] || cp -r "$root/site/bin" "$SITE_DIR/"
fi
run=$(mktemp -d)
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM

dotnet "$root/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" --port "$SQL_PORT" --data "$DATA_DIR" < /dev/null &
pids+=($!)
# Mono unloads the application the moment web.config changes, killing the request that changed it (the
# installer does). So its own watcher is off, and this loop restarts the application as IIS would: after
# web.config changes, once no request is in flight between nginx and Mono.
serve_mono() {
  local pid stamp busy
  busy=$(printf ':%04X [0-9A-F]*:[0-9A-F]* 01 ' "$FCGI_PORT")
  trap 'kill $pid 2>/dev/null; exit 0' TERM INT
  while true; do
    MONO_MANAGED_WATCHER=disabled MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$SITE_DIR" \
      /socket=tcp:127.0.0.1:"$FCGI_PORT" < /dev/null &
    pid=$!
    stamp=$(stat -c %y "$SITE_DIR/web.config")
    while sleep 1 && [ "$(stat -c %y "$SITE_DIR/web.config")" = "$stamp" ]; do :; done
    while grep -q "$busy" /proc/net/tcp; do sleep 0.2; done
    kill $pid; wait $pid || true
  done
}
serve_mono &
pids+=($!)
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  access_log off;
  client_max_body_size 100m;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi;
  scgi_temp_path $run/scgi;
  server {
    listen 127.0.0.1:$HTTP_PORT;
    root $SITE_DIR;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
CONF
nginx -c "$run/nginx.conf" -e "$run/error.log" < /dev/null &
pids+=($!)
echo "site: http://127.0.0.1:$HTTP_PORT/"
wait
