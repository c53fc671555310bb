#!/bin/bash
# Runs the built updater under Mono in temporary ERP folders, against a served copy of stubs/server.
cd "$(dirname "$0")/.."
dotnet build src -nologo -v q >/dev/null && dotnet build stubs/erp -nologo -v q >/dev/null || exit 1
tmp=$(mktemp -d); cp -r stubs/server $tmp/server
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 -m http.server $port --bind 127.0.0.1 --directory $tmp/server >/dev/null 2>&1 & server=$!
until (echo >/dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.2; done
passed=0; failed=0
check() { if eval "$2"; then passed=$((passed+1)); else failed=$((failed+1)); echo "FAIL: $1"; cat $log; fi; }
update() {  # in a new ERP folder with old files and the ERP running
  erp=$tmp/$1; log=$erp.log; mkdir $erp
  for f in MELNERAUtilities.dll BeldeBex.v2.Win.exe Main.Module.dll BeldeBex.v2.Module.Win.dll; do echo old > $erp/$f; done
  cp /bin/sleep $erp/BeldeBex.v2.Win; (cd $erp && exec ./BeldeBex.v2.Win 60) & running=$!
  sleep 0.5; (cd $erp && MONO_IOMAP=all mono $OLDPWD/src/bin/Debug/net48/AlvaLin.exe http://127.0.0.1:$port/ <&-) >$log 2>&1
  for i in $(seq 50); do grep -q "started in $erp$" $log && break; sleep 0.2; done
  kill $running; wait $running; killed=$?  # 137: ended before by the updater
} 2>/dev/null
replaced() { for f in $tmp/server/*.dll $tmp/server/*.exe; do cmp -s $f $erp/${f##*/} || return 1; done; }

update update
check "update" '[ $killed = 137 ] && replaced && grep -q "started in $erp$" $log'
rm $tmp/server/Main.Module.dll; update missing
check "file missing on the server" 'grep -q "Phat sinh loi.*404" $log && grep -qx old $erp/Main.Module.dll && replaced && grep -q "started in $erp$" $log'

kill $server; rm -rf $tmp
echo "$passed passed, $failed failed"; [ $failed = 0 ]
