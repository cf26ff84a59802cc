#!/usr/bin/env bash
# Starts the services the program needs, then the program itself.
set -euo pipefail
cd "$(dirname "$0")/.."

bash scripts/start-services.sh
cd 003_Presentation && dotnet run --urls "${URLS:-http://127.0.0.1:5000}"
