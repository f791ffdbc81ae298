#!/bin/bash
# Builds the whole solution and runs every test under Mono, with a virtual display for the forms.
set -e
cd "$(dirname "$0")/.."
dotnet build FenviVo.sln -c Release -nologo -v q
export MONO_IOMAP=all
xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
  tests/bin/Release/net48/FenviVo.Tests.dll -parallel none
