#!/bin/bash
# Stops what scripts/start.sh started.
cd "$(dirname "$0")/.."
[ -f run/nginx.pid ] && kill "$(cat run/nginx.pid)" 2>/dev/null
[ -f run/pids ] && kill $(cat run/pids) 2>/dev/null
rm -f run/pids run/nginx.pid
sleep 1
exit 0
