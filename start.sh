#!/bin/bash
# Serves site/ through Mono's FastCGI server behind nginx: bash start.sh [PORT] (80 unless given).
# The FastCGI server listens on 127.0.0.1:PORT+1. Stops both on Ctrl-C or SIGTERM.
PORT=${1:-80}
SITE=$(cd "$(dirname "$0")/site" && pwd)
RUN=$(mktemp -d)
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
events {}
http {
    access_log off;
    server {
        listen $PORT;
        root $SITE;
        location / {
            fastcgi_pass 127.0.0.1:$((PORT + 1));
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$RUN"' EXIT
trap 'exit' INT TERM
fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$((PORT + 1)) &
nginx -c "$RUN/nginx.conf" -e "$RUN/error.log" &
echo "serving $SITE on http://localhost:$PORT/"
wait
