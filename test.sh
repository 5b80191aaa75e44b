#!/usr/bin/env bash
# Builds the solution and runs all tests under Mono; installs mono-devel, xvfb and xauth when they are missing.
set -e
cd "$(dirname "$0")"
missing=""
[ -f /usr/lib/mono/4.5/Mono.Data.Sqlite.dll ] || missing="mono-devel"
command -v xvfb-run >/dev/null || missing="$missing xvfb"
command -v xauth >/dev/null || missing="$missing xauth"
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends $missing libsqlite3-0 >/dev/null
fi
dotnet build Warehouse.slnx -nologo -v q
MONO_IOMAP=all xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -noshadow
