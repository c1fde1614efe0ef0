#!/usr/bin/env bash
# Starts VideoClipServer on this machine with the stand-ins: the DVR main program's files (a copy
# of stubs/DVR, since the server rewrites them, found through systemroot and the working folder),
# the DVR machine's registry (the copy's Registry folder, mono's machine registry), the DVR main
# program stand-in, and a virtual display when there is none.
# Usage: bash stubs/run-server.sh [working folder, default ~/dvr]
set -eu
top=$(cd "$(dirname "$0")/.." && pwd)
work=${1:-$HOME/dvr}
[ -f "$top/VideoClipServer/bin/Debug/net48/VideoClipServer.exe" ] || dotnet build "$top/VideoClip.slnx"
mkdir -p "$work"
cp -rn "$top/stubs/DVR/." "$work/"
cd "$work"
export systemroot="$work/Windows"
export MONO_REGISTRY_PATH="$work/Registry"
pgrep -x DVRMain >/dev/null || ("$work/DVR SYSTEM/DVRMain" >/dev/null 2>&1 &)
run=""
[ -n "${DISPLAY:-}" ] || run="xvfb-run -a"
exec $run mono "$top/VideoClipServer/bin/Debug/net48/VideoClipServer.exe"
