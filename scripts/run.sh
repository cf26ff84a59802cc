#!/usr/bin/env bash
# Starts the services the program needs, then the program itself.
set -euo pipefail
cd "$(dirname "$0")/.."

bash scripts/start-services.sh
dotnet run --project 003_Presentation/Solvono.Presentation.csproj --urls "${URLS:-http://127.0.0.1:5000}"
