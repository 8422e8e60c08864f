#!/usr/bin/env bash
# Builds everything, then runs every test with the local backend standing in for the servers.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build AlvaVel.sln -nologo -v q -clp:ErrorsOnly
BACKEND_QUIET=1 stubs/Backend/run-with-backend.sh stubs/Backend/web \
  dotnet test tests/AlvaVel.Tests --no-build -nologo "$@"
