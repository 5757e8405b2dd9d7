#!/usr/bin/env bash
# Builds everything, then runs the xunit tests under Mono on an Xvfb display of their own (stopped by its PID).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/ImgView.Tests.csproj -nologo -v q -clp:ErrorsOnly
n=90
while [ -e /tmp/.X$n-lock ]; do n=$((n + 1)); done
Xvfb :$n -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 &
xvfb=$!
trap 'kill $xvfb' EXIT
export DISPLAY=:$n MONO_IOMAP=all
for i in $(seq 50); do xdpyinfo >/dev/null 2>&1 && break; sleep 0.1; done
status=0
# The runner runs beside ImgView.exe, so Application.StartupPath (NoImage.png) is the exe's folder, as in the program.
cp -u "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/"* tests/bin/Debug/net48/
mono tests/bin/Debug/net48/xunit.console.exe \
    tests/bin/Debug/net48/ImgView.Tests.dll -noshadow -parallel none -xml tests/bin/results.xml "$@" || status=$?
python3 - <<'PY'
import xml.etree.ElementTree as E
a = E.parse('tests/bin/results.xml').getroot().find('assembly')
print(f"{int(a.get('passed'))} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed")
PY
exit $status
