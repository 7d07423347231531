#!/usr/bin/env bash
# ./run.sh start: installs what the machine lacks, builds, and serves the site on http://127.0.0.1:8080 until stopped.
# ./run.sh test:  the same, then runs the tests in tests/ against it and stops what it started.
set -e
cd "$(dirname "$0")"
root=$PWD run=$PWD/.run
need=""
for p in mono-devel mono-fastcgi-server4 nginx-light postgresql python3-pyftpdlib poppler-utils; do
  dpkg -s $p >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q $need; fi
ln -sf /usr/share/zoneinfo/Asia/Kolkata "/usr/share/zoneinfo/India Standard Time"
mkdir -p "$run"
dotnet build src/WebApplication2.csproj -nologo -v q
dotnet build stubs/sqlserver/sqlserver.csproj -nologo -v q -o "$run/sqlserver"

trap 'kill $(jobs -p) 2>/dev/null; nginx -c "$run/nginx.conf" -s stop 2>/dev/null; pg_ctlcluster $pg main stop' EXIT
pg=$(ls /etc/postgresql | head -1)
pg_ctlcluster $pg main start || true
su postgres -c "psql -qc \"alter user postgres password 'postgres'\""
/usr/bin/python3 stubs/outside_hosts.py "$run" &
dotnet "$run/sqlserver/sqlserver.dll" "$root/src/App_Data" > "$run/sqlserver.log" 2>&1 &
for i in $(seq 120); do grep -q ready "$run/sqlserver.log" && break; sleep 1; done
fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1 &
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:8080;
    root $root/src;
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
nginx -c "$run/nginx.conf"
for i in $(seq 120); do curl -sf -o /dev/null http://127.0.0.1:8080/api/My/GetEmpDetails/1 && break; sleep 1; done
echo "serving http://127.0.0.1:8080"
if [ "$1" = test ]; then
  BACKEND_RUN="$run" dotnet test tests -nologo
else
  wait
fi
