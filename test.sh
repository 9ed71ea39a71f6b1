#!/usr/bin/env bash
# Builds every project of GartaRix.sln and runs every test; ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build GartaRix.sln -nologo -v q || exit 1
log=$(mktemp)
dotnet test GartaRix.sln --no-build -nologo 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
awk '/(Passed|Failed)!/ { for (i = 1; i <= NF; i++) { if ($i == "Failed:") f += $(i+1); if ($i == "Passed:") p += $(i+1) } }
     END { printf "%d passed, %d failed\n", p, f }' FS='[ ,]+' "$log"
rm -f "$log"
exit $rc
