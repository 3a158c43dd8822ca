#!/usr/bin/env bash
# Builds, starts the backend stand-in (stubs/Backend) in the background, copies launcher.config.json
# beside the built launcher and runs it; the stand-in stops when the launcher exits.
# BACKEND_PORT (default 5080) moves the stand-in; BACKEND_ARGS adds its flags (e.g. --login).
set -euo pipefail
cd "$(dirname "$0")"
PORT="${BACKEND_PORT:-5080}"
OUT=src/bin/Debug/net10.0

dotnet build stubs/Backend/Backend.csproj -nologo -v q
dotnet build src/GameLauncher.csproj -nologo -v q
dotnet build stubs/SelfPatcher/SelfPatcher.csproj -nologo -v q   # the SelfPatcher stand-in, into the launcher's output

dotnet stubs/Backend/bin/Debug/net10.0/Backend.dll --urls "http://127.0.0.1:$PORT" --data stubs/Backend/data ${BACKEND_ARGS:-} &
BACKEND_PID=$!
trap 'kill "$BACKEND_PID" 2>/dev/null || true' EXIT
for _ in $(seq 60); do
  curl -fs "http://127.0.0.1:$PORT/api/health" >/dev/null && break
  kill -0 "$BACKEND_PID" 2>/dev/null || { echo "backend stand-in failed to start" >&2; exit 1; }
  sleep 0.5
done
curl -fs "http://127.0.0.1:$PORT/api/health" >/dev/null || { echo "backend stand-in does not answer" >&2; exit 1; }

sed "s#127.0.0.1:5080#127.0.0.1:$PORT#g" launcher.config.json > "$OUT/launcher.config.json"
if [ -z "${DISPLAY:-}" ] && [ -z "${WAYLAND_DISPLAY:-}" ]; then
  xvfb-run -a "$OUT/GameLauncher" "$@"
else
  "$OUT/GameLauncher" "$@"
fi
