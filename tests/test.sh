#!/usr/bin/env bash
# Builds Program.exe and runs it with mono as a user starts it, one test a job, on an Xvfb display.
[ -n "$DISPLAY" ] || exec xvfb-run -a bash "$0"
cd "$(dirname "$0")/.." && dotnet build src -v q -nologo || exit 1
exe=$PWD/src/bin/Debug/net48/Program.exe
cd "$(mktemp -d)" && mkdir spiller
echo '<SyncStatus name="Testspiller" modelName="Testmodell" />' > spiller/SyncStatus
python3 -m http.server 11000 --bind 127.0.0.1 --directory spiller &>/dev/null & server=$!
trap 'kill $server' EXIT
sleep 1
pass=0 fail=0
sjekk() {
    if eval "$2"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi
}
BLUOS_SPILLER=127.0.0.1 timeout 60 mono "$exe" 2> ok.txt
sjekk "the check" '[ $? = 0 ] && grep -q "Testspiller.*Testmodell" BluOS-sjekk.txt'
BLUOS_SPILLER= timeout 60 mono "$exe" 2> feil.txt & program=$!
timeout 30 xdotool search --sync --name '^BluOS-sjekk$' windowfocus --sync key Return
wait $program
sjekk "the error box" '[ $? = 1 ]'
sjekk "staying awake" 'grep -A9 0x80000001 ok.txt feil.txt | grep -c "(0x80000000)" | grep -qx 2'
echo "$pass passed, $fail failed"
[ $fail = 0 ]
