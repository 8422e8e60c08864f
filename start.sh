#!/usr/bin/env bash
# Starts the app on the stand-in device, behind the local backend. Optional: the device's data folder
# and permissions to grant; LOCALE=en-US sets the device's language (default de-DE).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build example/Example.csproj -nologo -v q -clp:ErrorsOnly >&2
dll=$(dotnet msbuild example/Example.csproj -nologo -getProperty:TargetPath)
BACKEND_QUIET=${BACKEND_QUIET:-1} stubs/Backend/run-with-backend.sh stubs/Backend/web dotnet "$dll" "$@"
