#!/usr/bin/env bash
# Builds and starts the site through start.sh without its SMTP stand-ins (the tests start their own
# on ports 25 and 587), runs the tests and stops what it started.
set -u
cd "$(dirname "$0")"
mkdir -p run
setsid ./start.sh --no-smtp > run/test-site.log 2>&1 &
site=$!
trap 'rc=$?; kill -- -$site 2>/dev/null; wait $site 2>/dev/null; exit $rc' EXIT
until curl -sf -o /dev/null http://127.0.0.1:8080/; do
  kill -0 $site 2>/dev/null || { cat run/test-site.log; exit 1; }
  sleep 1
done
dotnet test tests
