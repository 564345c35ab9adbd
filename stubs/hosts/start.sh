#!/usr/bin/env bash
# Starts the stand-in hosts on 127.0.0.1 (device: snmpsim on UDP 16161 and pyftpdlib on 2121;
# central server on 18080), lays out the device's data file under the name the asset file gives for
# the last period, then runs the adapter; the hosts stop when the adapter stops. The device's process
# ids are written to stubs/run/device.pid.
set -euo pipefail
cd "$(dirname "$0")/../.."
run=stubs/run
rm -rf "$run"
mkdir -p "$run/device" "$run/ftp"
cp stubs/hosts/device/public.snmprec "$run/device/"
cp stubs/hosts/device/data.ber "$run/ftp/data_$(date -d '-1 hour' +%Y%m%d%H00).ber"
chmod -R a+rwx "$run"
user=""
if [ "$(id -u)" = 0 ]; then user="--process-user=nobody --process-group=nogroup"; fi
snmpsimd --data-dir="$run/device" --cache-dir="$run/device/cache" --agent-udpv4-endpoint=127.0.0.1:16161 $user --logging-method=null &
pids=$!
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -u ntcip -P ntcip -d "$run/ftp" >"$run/ftp.log" 2>&1 &
pids="$pids $!"
echo $pids >"$run/device.pid"
python3 stubs/hosts/central_server.py 18080 >"$run/central-server.log" 2>&1 &
pids="$pids $!"
trap 'kill $pids 2>/dev/null || true' EXIT
dotnet run --project src/Ntcip1206Adapter/Ntcip1206Adapter.csproj
