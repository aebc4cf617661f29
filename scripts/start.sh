#!/bin/bash
# Starts the program on 127.0.0.1: the SQL Server stand-in (14330), a local SMTP server (2525) that keeps
# mail in run/mail, fastcgi-mono-server4 (9000) serving the web root, and nginx (http://127.0.0.1:8080/).
set -e
cd "$(dirname "$0")/.."
ROOT=$PWD RUN=$PWD/run WEB=$PWD/001_WebSite/src/WebSite
bash scripts/stop.sh
mkdir -p "$RUN" "$WEB/Download" "$WEB/Upload"
nohup dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll 14330 "$RUN/db" 001_WebSite/src/Schema >"$RUN/sqlserver.log" 2>&1 &
echo $! >"$RUN/pids"
nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$RUN/mail" >"$RUN/smtp.log" 2>&1 &
echo $! >>"$RUN/pids"
nohup fastcgi-mono-server4 /applications=/:"$WEB" /socket=tcp:127.0.0.1:9000 >"$RUN/fastcgi.log" 2>&1 &
echo $! >>"$RUN/pids"
mkdir -p "$WEB/Download" "$WEB/Upload"
sed "s|@RUN@|$RUN|g; s|@WEB@|$WEB|g" scripts/nginx.conf >"$RUN/nginx.conf"
nginx -c "$RUN/nginx.conf"
for i in $(seq 60); do
  if [ "$(curl -s -o /dev/null -w "%{http_code}" http://127.0.0.1:8080/Login.aspx)" != 502 ]; then echo "started: http://127.0.0.1:8080/"; exit 0; fi
  sleep 1
done
echo "the site did not answer" >&2; exit 1
