#!/usr/bin/env bash
# Stands in for the app's remote servers (not part of the app): builds and starts the local backend,
# runs a command through it, stops it, and exits with the command's exit code.
#
# Usage: stubs/Backend/run-with-backend.sh WEB_FOLDER COMMAND [ARGS...]
#   BACKEND_STATE  state folder (default: a new temporary folder); BACKEND_PORT (default 0: any free port);
#   BACKEND_QUIET=1 keeps the backend's lines in $BACKEND_STATE/backend.log only (default: also on stderr).
# The command gets HTTPS_PROXY, SSL_CERT_FILE, BACKEND_STATE and BACKEND_LOG.
# Everything HTTPS the command does goes to the backend, NuGet too: build and restore before, not inside.
set -u
if [ $# -lt 2 ]; then echo "usage: $0 WEB_FOLDER COMMAND [ARGS...]" >&2; exit 2; fi
here=$(cd "$(dirname "$0")" && pwd)
web=$(cd "$1" && pwd) || exit 2
shift
state=${BACKEND_STATE:-$(mktemp -d "${TMPDIR:-/tmp}/backend-state.XXXXXX")}
mkdir -p "$state" && state=$(cd "$state" && pwd)
log="$state/backend.log"

if ! built=$(dotnet build "$here/Backend.csproj" -nologo -v q 2>&1); then echo "$built" >&2; exit 1; fi
dll=$(dotnet msbuild "$here/Backend.csproj" -nologo -getProperty:TargetPath) || exit 1

dotnet "$dll" "${BACKEND_PORT:-0}" "$web" "$state" >"$log" 2>&1 &
backend=$!
tailer=
stop() {
    kill "$backend" 2>/dev/null && wait "$backend" 2>/dev/null
    if [ -n "$tailer" ]; then wait "$tailer" 2>/dev/null; fi
}
trap stop EXIT

start=
for _ in $(seq 1 600); do
    start=$(grep -m1 '^PROXY ' "$log" 2>/dev/null)
    [ -n "$start" ] && break
    if ! kill -0 "$backend" 2>/dev/null; then cat "$log" >&2; echo "backend did not start" >&2; exit 1; fi
    sleep 0.1
done
if [ -z "$start" ]; then echo "backend did not start in 60 s" >&2; exit 1; fi
if [ "${BACKEND_QUIET:-0}" != 1 ]; then
    tail -n +1 -f --pid="$backend" "$log" >&2 &
    tailer=$!
fi

# start line: PROXY 127.0.0.1:PORT CA /path/to/ca.pem
read -r _ address _ ca <<<"$start"
export HTTPS_PROXY="http://$address" https_proxy="http://$address" SSL_CERT_FILE="$ca"
export BACKEND_STATE="$state" BACKEND_LOG="$log" DOTNET_CLI_TELEMETRY_OPTOUT=1

"$@"
rc=$?
stop
trap - EXIT
exit $rc
