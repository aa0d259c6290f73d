#!/bin/bash
# Starts the Garveno Desktop Assistant here (Debian, Mono): builds it, puts the stand-ins phantomjs.exe and
# gswin32c.exe beside it (where HtmlRenderer and PdfPrinter look), starts the update-server stand-in on
# 127.0.0.1:5080 serving a copy of this build as release 1.0.0, starts Xvfb with a system tray (trayer)
# and runs the program with mono and MONO_IOMAP=all. It prints the X display to reach the tray icon on.
#   run-here.sh                      start the program (ends with it)
#   run-here.sh 'rohanda://...'      send a command to the running program through its named pipe, as a
#                                    second launch does on Windows (under Mono a second launch does not see
#                                    the first one: named mutexes are per process)
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
out=$root/001_GarvenoDesktopAssistant/bin/Debug/net48
if [ $# -gt 0 ]; then
    exec csharp -r:"$out/Garveno.dll" -e "Garveno.Client.NamedPipeServer.SendMessage(\"Garveno Desktop Assistant\", \"$1\")"
fi

dotnet build "$root/001_GarvenoDesktopAssistant/GarvenoDesktopAssistant.csproj" -nologo -v:q
cp "$root/stubs/phantomjs.exe" "$root/stubs/gswin32c.exe" "$out/"

release=${GARVENO_RELEASE:-/tmp/garveno-release}
rm -rf "$release" && mkdir -p "$release" && cp -a "$out/." "$release/" && rm -f "$release/Setting.xml" "$release/Version.xml"

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
python3 "$root/stubs/update-server/update_server.py" "$release" --port 5080 --version 1.0.0 &
pids+=($!)
displayfile=$(mktemp)
Xvfb -displayfd 4 -screen 0 1280x800x24 -nolisten tcp 4>"$displayfile" 2>/dev/null &
pids+=($!)
for _ in $(seq 50); do [ -s "$displayfile" ] && break; sleep 0.1; done
export DISPLAY=:$(head -n 1 "$displayfile")
echo "Desktop Assistant on DISPLAY=$DISPLAY"
trayer --edge top --align right --widthtype request --height 24 --transparent false &
pids+=($!)
cd "$out"
MONO_IOMAP=all mono GarvenoDesktopAssistant.exe
