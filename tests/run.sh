#!/usr/bin/env bash
# Builds everything into bin/ and runs the tests under mono in a virtual display.
# The event log's entries land as files under bin/eventlog. Ends with "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
dotnet build BriveTec.slnx -nologo -v quiet || exit 1
rm -rf bin/TestResults.xml bin/eventlog
export MONO_EVENTLOG_TYPE="local:$PWD/bin/eventlog"
xvfb-run -a mono bin/xunit.console.exe bin/BriveTec.Tests.dll -noshadow -xml bin/TestResults.xml
rc=$?
count() { grep -o " $1=\"[0-9]*\"" bin/TestResults.xml | head -n 1 | grep -o '[0-9]*' || echo 0; }
echo "$(count passed) passed, $(count failed) failed"
exit $rc
