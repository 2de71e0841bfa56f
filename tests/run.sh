#!/bin/bash
# Builds the program, the unit stand-in and the tests, then runs the tests with xunit's
# console runner under Mono (under Xvfb when there is no display). Ends with the line
# "N passed, N failed".
set -e -o pipefail
cd "$(dirname "$0")"
dotnet build -nologo -v q 1258_Manager.Tests.csproj
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
command=(mono "$runner" bin/Debug/net48/1258_Manager.Tests.dll -noshadow)
if [ -z "$DISPLAY" ]; then
    command=(xvfb-run -a "${command[@]}")
fi
log=$(mktemp)
status=0
"${command[@]}" 2>&1 | tee "$log" || status=$?
# xunit's summary: "Total: T, Errors: E, Failed: F, Skipped: S"
read -r total errors failed skipped < <(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$log" | tr -dc '0-9 \n' | tr -s ' ' | tail -1)
rm -f "$log"
echo "$((${total:-0} - ${errors:-0} - ${failed:-0} - ${skipped:-0})) passed, $((${failed:-0} + ${errors:-0})) failed"
exit $status
