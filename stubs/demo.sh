#!/usr/bin/env bash
# Starts the example against the stand-ins: two socat pairs, the board stand-in (slots 1-6
# fitted, 4 of them empty, the rest not fitted) and the printer stand-in on their far ends, then
# shows what the board got and what the printer printed, and stops what it started.
#   bash stubs/demo.sh SLOT [LINE ...]
set -u
top=$(cd "$(dirname "$0")/.." && pwd)
dotnet build -nologo -v q "$top/example/example.csproj" > /dev/null || exit 1
dotnet build -nologo -v q "$top/stubs/devices/devices.csproj" > /dev/null || exit 1
dir=$(mktemp -d)
socats=() stubs=()
# The stand-ins end by themselves once socat is gone; kill is only for one that did not.
trap 'kill "${socats[@]}" 2> /dev/null; sleep 0.3; kill "${stubs[@]}" 2> /dev/null; wait; rm -rf "$dir"' EXIT

for device in board printer; do
    socat pty,raw,echo=0,link="$dir/$device" pty,raw,echo=0,link="$dir/$device-far" & socats+=($!)
    for i in $(seq 50); do [ -e "$dir/$device-far" ] && break; sleep 0.1; done
done
dotnet "$top/stubs/devices/bin/Debug/net10.0/devices.dll" board "$dir/board-far" 1-6 4 > "$dir/board.log" & stubs+=($!)
dotnet "$top/stubs/devices/bin/Debug/net10.0/devices.dll" printer "$dir/printer-far" > "$dir/printer.log" & stubs+=($!)
for i in $(seq 100); do grep -q ready "$dir/board.log" && grep -q ready "$dir/printer.log" && break; sleep 0.1; done

dotnet "$top/example/bin/Debug/net10.0/example.dll" "$dir/board" "$dir/printer" "$@"
rc=$?
sleep 0.5
echo "--- the board stand-in got:"
cat "$dir/board.log"
echo "--- the printer stand-in printed:"
cat "$dir/printer.log"
exit $rc
