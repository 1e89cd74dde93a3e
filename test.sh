#!/usr/bin/env bash
# Builds everything and runs the tests (under Xvfb, since some open windows).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BralaNex.slnx
export LD_LIBRARY_PATH="$PWD/tests/BralaNex.Tests/bin/Debug/net48${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
# The module keeps its settings in the user's folders; the tests get folders of their own.
export XDG_CONFIG_HOME="$(mktemp -d)" XDG_DATA_HOME="$(mktemp -d)"
xvfb-run -a dotnet test tests/BralaNex.Tests --no-build
