#!/bin/bash
# Uruchamia usługę KPWeb na tej maszynie: Firebird (jeśli nie działa), bazę (jeśli jej brak),
# fastcgi-mono-server4 z witryną KPWeb i nginx na 127.0.0.1:$KPWEB_PORT (domyślnie 8080).
# Usługa: http://127.0.0.1:$KPWEB_PORT/DmsWS.asmx
set -euo pipefail
cd "$(dirname "$0")"
KATALOG=$(pwd)
PORT=${KPWEB_PORT:-8080}
PORT_FCGI=${KPWEB_FCGI_PORT:-9000}
mkdir -p run/nginx

bash db/start_firebird.sh
ALIASY=/etc/firebird/3.0/databases.conf
grep -q "^kpweb = " "$ALIASY" || echo "kpweb = $KATALOG/run/kpweb.fdb" >> "$ALIASY"
[ -f run/kpweb.fdb ] || bash db/utworz_baze.sh "$KATALOG/run/kpweb.fdb"

dotnet build KPWeb/KPWeb.csproj -c Release -v q -nologo

pkill -f "fastcgi-mono-server4.*socket=tcp:127.0.0.1:$PORT_FCGI" || true
nohup fastcgi-mono-server4 /applications=/:"$KATALOG/KPWeb" /socket=tcp:127.0.0.1:$PORT_FCGI \
    >run/fastcgi.log 2>&1 </dev/null &

cat > run/nginx/nginx.conf <<KONIEC
pid $KATALOG/run/nginx/nginx.pid;
error_log $KATALOG/run/nginx/error.log;
events { worker_connections 64; }
http {
    access_log $KATALOG/run/nginx/access.log;
    client_body_temp_path $KATALOG/run/nginx/body;
    fastcgi_temp_path $KATALOG/run/nginx/fastcgi;
    proxy_temp_path $KATALOG/run/nginx/proxy;
    uwsgi_temp_path $KATALOG/run/nginx/uwsgi;
    scgi_temp_path $KATALOG/run/nginx/scgi;
    client_max_body_size 100m;
    server {
        listen 127.0.0.1:$PORT;
        root $KATALOG/KPWeb;
        location / {
            fastcgi_pass 127.0.0.1:$PORT_FCGI;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
KONIEC
[ -f run/nginx/nginx.pid ] && kill "$(cat run/nginx/nginx.pid)" 2>/dev/null && sleep 1 || true
nginx -c "$KATALOG/run/nginx/nginx.conf" -p "$KATALOG/run/nginx"

for _ in $(seq 1 60); do
    if curl -fs "http://127.0.0.1:$PORT/DmsWS.asmx?wsdl" -o /dev/null; then
        echo "KPWeb: http://127.0.0.1:$PORT/DmsWS.asmx"
        exit 0
    fi
    sleep 1
done
echo "KPWeb nie odpowiada; zob. run/fastcgi.log i run/nginx/error.log" >&2
exit 1
