#!/bin/bash
# End-to-end tests: the real bootstrapper against the stand-in update server, one run a case (run as root).
cd "$(dirname "$0")/.." || exit 1
[ -n "$DISPLAY" ] || exec xvfb-run -a bash "$0"
dotnet build src -o bin -v q -nologo >/dev/null || { echo "build failed"; exit 1; }
work=$(mktemp -d)
stubs/update-server.sh "$work/www" >"$work/server.log" 2>&1 &
server=$!
for i in $(seq 100); do (: </dev/tcp/127.0.0.1/443) 2>/dev/null && break; sleep 0.2; done
manifest=$work/www/app/v1/releases/bootstrap.json
cp "$manifest" "$work/good.json"
pass=0 fail=0

# run NAME BOX SETUP [SED]: BOX and SETUP say whether the error box appears and the setup runs
run() {
    sed -e "${4:-}" "$work/good.json" >"$manifest"
    rm -rf "$work/tmp" && mkdir "$work/tmp"
    TMPDIR=$work/tmp timeout 120 mono bin/HappyClientBootstrap.exe >"$work/out" 2>&1 &
    local pid=$! box=no setup=no
    while kill -0 $pid 2>/dev/null; do
        w=$(xdotool search --name "Happy Client Setup" 2>/dev/null | head -n 1)
        [ -n "$w" ] && box=yes && xdotool key --window "$w" Return 2>/dev/null
        sleep 0.2
    done
    grep -q '^Happy-Client-Setup /S$' "$work/out" && setup=yes
    if [ "$box $setup" = "$2 $3" ] && [ -z "$(ls -A "$work/tmp")" ]; then
        pass=$((pass + 1)); echo "ok: $1"
    else
        fail=$((fail + 1)); echo "FAIL: $1 (box $box, setup $setup, temp: $(ls -A "$work/tmp"))"; cat "$work/out"
    fi
}

run "good release" no yes
HAPPY_SETUP_EXIT=1 run "setup fails" yes yes
run "manifest without sha256" yes no 's/"sha256":"[^"]*",//'
run "wrong checksum" yes no 's/"sha256":"[^"]*"/"sha256":"00"/'
run "short download" yes no 's/"bytes":[0-9]*/"bytes":99999/'
run "download on another host" yes no 's#//updates.example/#//localhost/#'
kill $server; wait $server 2>/dev/null
run "server stopped" yes no
rm -rf "$work"
echo "$pass passed, $fail failed"
[ "$fail" -eq 0 ]
