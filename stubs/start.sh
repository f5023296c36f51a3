#!/bin/bash
# Starts ZalbeLor on this machine with its stand-ins: the operator's network (stubs/network) as the
# program's HTTP proxy, a copy of the Wi-Fi state file (stubs/wifi-state.txt), the SMTP server
# (Debian's python3-aiosmtpd, printing what it receives), the browser and mail-client stand-ins,
# and Xvfb when there is no display. What it starts stops when the program ends.
set -e
here=$(cd "$(dirname "$0")" && pwd)
top=$(dirname "$here")
dotnet build "$top/ZalbeLor.csproj" -nologo -v q >/dev/null
sh "$here/register.sh"
state=/tmp/zalbelor-stand-ins/wifi-state.txt
cp "$here/wifi-state.txt" $state
pids=""
trap 'kill $pids 2>/dev/null' EXIT
/usr/bin/python3 "$here/network/server.py" 8642 "$here/network/data" 2>/tmp/zalbelor-stand-ins/network.log &
pids="$pids $!"
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Debugging &
pids="$pids $!"
if [ -z "$DISPLAY" ]; then
  Xvfb :57 -screen 0 1024x768x24 >/dev/null 2>&1 &
  pids="$pids $!"
  export DISPLAY=:57
fi
echo "Wi-Fi state file: $state; dialogs on DISPLAY=$DISPLAY; log: $top/bin/Debug/net48/ZalbeLor.log"
sleep 1
http_proxy=http://127.0.0.1:8642 ZALBELOR_WIFI_STATE=$state mono "$top/bin/Debug/net48/ZalbeLor.exe"
