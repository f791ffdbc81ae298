#!/bin/bash
# Builds the whole solution and runs every test under Mono, with a virtual display for the forms.
set -e
cd "$(dirname "$0")/.."
dotnet build FenviVo.sln -c Release -nologo -v q
export MONO_IOMAP=all
# Xvfb picks a free display itself and writes its number once it accepts connections; without one the
# forms cannot be made, so the run stops here.
displayfile=$(mktemp)
Xvfb -displayfd 1 -nolisten tcp -screen 0 1280x1024x24 >"$displayfile" 2>"$displayfile.log" &
xvfb=$!
trap 'kill $xvfb 2>/dev/null; rm -f "$displayfile" "$displayfile.log"' EXIT
for i in $(seq 300); do [ -s "$displayfile" ] && break; kill -0 $xvfb 2>/dev/null || break; sleep 0.1; done
if [ ! -s "$displayfile" ]; then echo "Xvfb did not start:"; cat "$displayfile.log"; exit 1; fi
export DISPLAY=:$(head -1 "$displayfile")
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
  tests/bin/Release/net48/FenviVo.Tests.dll -parallel none
