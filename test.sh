#!/usr/bin/env bash
# Builds every project of GartaRix.sln and runs every test; ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build GartaRix.sln -nologo -v q || exit 1
log=$(mktemp)
dotnet test GartaRix.sln --no-build -nologo 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
# net48 test projects (IsTestProject false, so dotnet test skips them): under Mono with the xunit
# console runner; their summary lines are counted as dotnet test's
runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
for dll in tests/*/bin/Debug/net48/*.Tests.dll; do
  [ -f "$dll" ] || continue
  mono "$runner" "$dll" -noshadow 2>&1 | tee -a "$log" | grep -v '^\s*at '
  [ "${PIPESTATUS[0]}" = 0 ] || rc=1
done
awk '/(Passed|Failed)!/ { for (i = 1; i <= NF; i++) { if ($i == "Failed:") f += $(i+1); if ($i == "Passed:") p += $(i+1) } }
     / Total: [0-9]+, Errors: / { for (i = 1; i <= NF; i++) { if ($i == "Total:") t = $(i+1); if ($i == "Errors:" || $i == "Failed:") { f += $(i+1); t -= $(i+1) } if ($i == "Skipped:") t -= $(i+1) } p += t }
     END { printf "%d passed, %d failed\n", p, f }' FS='[ ,]+' "$log"
rm -f "$log"
exit $rc
