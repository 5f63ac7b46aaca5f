#!/bin/bash
# One run of AlertManager's alert pass against the stand-ins: the SQL Server stand-in, an SMTP server
# (Debian's python3-aiosmtpd) on 127.0.0.1:2525 printing each mail to /tmp/am-smtp.log, and this SMS
# gateway stand-in on 127.0.0.1:8025 (Relateconfig.Master's SMSGateway) appending to /tmp/am-sms.log.
# Loads alert-rows.sql, starts AlertManager under Xvfb, waits for its first pass, stops what it started and
# lists what arrived.
#   FREQ="Just Once" (default), "Daily" or "Weekly": the frequency every section is set to.
#   AT="2026-12-14 00:05:00": the program's clock (Debian's faketime), e.g. inside the daily/weekly window
#   (00:01-00:30; weekly on Mondays).
set -e
here="$(cd "$(dirname "$0")" && pwd)"; root="$(cd "$here/../.." && pwd)"
bash "$root/stubs/SqlServer/start.sh"
rm -f /tmp/am-smtp.log /tmp/am-sms.log; touch /tmp/am-sms.log
/usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:2525 > /tmp/am-smtp.log 2>&1 & smtp=$!
"$here/start.sh" 8025 /tmp/am-sms.log > /dev/null & sms=$!
sed -e "s/{DAY}/$(date -d "${AT:-now}" +%F)/g" -e "s/{FREQ}/${FREQ:-Just Once}/g" "$here/alert-rows.sql" > /tmp/am-rows.sql
(cd "$here" && SQLFILE=/tmp/am-rows.sql csharp -r:System.Data sqlbatch.cs)
exe="$root/001_AlertManager/bin/Debug/net48/AlertManager.exe"
log="$root/001_AlertManager/bin/Debug/net48/AlertManagerLog.txt"
(cd "$root/001_AlertManager" && mono "$exe" setpath here)
start=$(wc -l < "$log" 2>/dev/null || echo 0)
if [ -n "$AT" ]; then setsid faketime -f "@$AT" xvfb-run -a mono "$exe" & else setsid xvfb-run -a mono "$exe" & fi; am=$!
for i in $(seq 180); do tail -n +"$start" "$log" 2>/dev/null | grep -q "Fetch Quotes data ended" && break; sleep 1; done
sleep 2
kill -- -$am $smtp $sms 2>/dev/null || true   # AlertManager, Xvfb and xvfb-run: the group setsid made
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
