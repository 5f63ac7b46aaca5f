#!/bin/bash
# One run of AlertManager's alert pass against the stand-ins: loads alert-rows.sql, starts AlertManager under
# Xvfb through start-alertmanager.sh, waits for its first pass, stops what it started and lists what reached
# the SMTP server (/tmp/am-smtp.log) and the SMS gateway (/tmp/am-sms.log).
#   FREQ="Just Once" (default), "Daily" or "Weekly": the frequency every section is set to.
#   AT="2026-12-14 00:05:00": the program's clock (Debian's faketime), e.g. inside the daily/weekly window
#   (00:01-00:30; weekly on Mondays).
set -e
here="$(cd "$(dirname "$0")" && pwd)"; root="$(cd "$here/../.." && pwd)"
bash "$root/stubs/SqlServer/start.sh"
sed -e "s/{DAY}/$(date -d "${AT:-now}" +%F)/g" -e "s/{FREQ}/${FREQ:-Just Once}/g" "$here/alert-rows.sql" > /tmp/am-rows.sql
(cd "$here" && SQLFILE=/tmp/am-rows.sql csharp -r:System.Data sqlbatch.cs)
log="$root/AlertManager/bin/Debug/net48/AlertManagerLog.txt"
start=$(wc -l < "$log" 2>/dev/null || echo 0)
DISPLAY= setsid "$here/start-alertmanager.sh" ${AT:+faketime -f "@$AT"} > /dev/null & am=$!
for i in $(seq 180); do tail -n +"$((start + 1))" "$log" 2>/dev/null | grep -q "Fetch Quotes data ended" && break; sleep 1; done
sleep 2
kill -- -$am 2>/dev/null || true   # the group setsid made: AlertManager, Xvfb, the SMTP server and the gateway
for i in $(seq 10); do kill -0 -- -$am 2>/dev/null || break; sleep 0.5; done; kill -9 -- -$am 2>/dev/null || true
echo "e-mails: $(grep -c '^---------- MESSAGE FOLLOWS' /tmp/am-smtp.log)  SMS: $(wc -l < /tmp/am-sms.log)"
/usr/bin/python3 - <<'PY'
import json, re
for m in open("/tmp/am-smtp.log").read().split("---------- MESSAGE FOLLOWS ----------")[1:]:
    h = dict(re.findall(r"^(Subject|To): (.*)$", m, re.M))
    if "AMRun" in m or "Dear Paula" in m or "Dear Mark" in m or "Dear Sam" in m: print("mail", h.get("To"), "|", h.get("Subject"))
for l in open("/tmp/am-sms.log"):
    d = json.loads(l)
    if d["to"].startswith("077009000"): print("sms ", d["to"], "|", d["text"][:100].replace("\n", " "))
PY
