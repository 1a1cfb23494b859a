#!/usr/bin/env bash
# One command for this checkout: `bash run.sh test` installs what is missing, starts the SQL Server
# stand-in (stubs/SqlServer, on PostgreSQL), builds and runs the tests under mono, and ends with
# the line "N passed, N failed"; `bash run.sh example` runs the example the same way.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

if ! command -v mono >/dev/null || [ ! -d /usr/lib/mono/4.8-api ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null
fi

if [ -f stubs/SqlServer/start.sh ]; then
    bash stubs/SqlServer/start.sh
    trap 'bash stubs/SqlServer/start.sh stop' EXIT
fi

case "${1:-test}" in
test)
    dotnet build tests/HR_PY.Tests.csproj -c Release -v q -nologo
    runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
    set +e
    mono "$runner" tests/bin/Release/net48/HR_PY.Tests.dll -parallel none | tee /tmp/hr_py_tests.log
    set -e
    summary=$(grep -E "Total: [0-9]+" /tmp/hr_py_tests.log | tail -n 1)
    [ -n "$summary" ] || { echo "0 passed, 1 failed"; exit 1; }
    num() { echo "$summary" | sed -E "s/.*$1: ([0-9]+).*/\1/"; }
    failed=$(( $(num Failed) + $(num Errors) ))
    echo "$(( $(num Total) - failed - $(num Skipped) )) passed, $failed failed"
    [ "$failed" -eq 0 ]
    ;;
example)
    dotnet build examples/PayrollExample.csproj -c Release -v q -nologo
    mono examples/bin/Release/net48/PayrollExample.exe
    ;;
*)
    echo "usage: bash run.sh [test|example]" >&2; exit 2
    ;;
esac
