#!/usr/bin/env bash
# Builds the service, starts it on a fresh database, runs the tests in tests/ against it over
# HTTP, stops it, and exits with the tests' result.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")" && pwd)
cd "$ROOT"
export PORT=${PORT:-8080}
export DATA=$ROOT/.data-test
dotnet build -nologo -v q TestCentre.csproj
rm -rf "$DATA"
./run.sh > "$ROOT/.data-test.log" 2>&1 &
service=$!
trap 'kill $service 2>/dev/null; wait $service 2>/dev/null || true' EXIT
for _ in $(seq 120); do
    curl -sf "http://127.0.0.1:$PORT/src/Login.ashx" >/dev/null && break
    kill -0 $service 2>/dev/null || { cat "$ROOT/.data-test.log"; exit 1; }
    sleep 1
done
SERVICE_URL=http://127.0.0.1:$PORT dotnet test tests/Tests.csproj -nologo
