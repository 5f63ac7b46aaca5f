#!/bin/bash
# Starts AlertManager with the stand-ins it needs: the SQL Server stand-in, an SMTP server (Debian's
# python3-aiosmtpd) on 127.0.0.1:2525 writing each mail to /tmp/am-smtp.log, and this SMS gateway stand-in on
# 127.0.0.1:8025 (Relateconfig.Master's SMSGateway) appending to /tmp/am-sms.log. Stores AlertManager as
# the config folder (setpath), then runs the program on $DISPLAY, or under Xvfb without one; the SMTP server
# and the gateway stop when it ends. Arguments go before the program (run-alerts.sh passes faketime).
set -e
here="$(cd "$(dirname "$0")" && pwd)"; root="$(cd "$here/../.." && pwd)"
bash "$root/stubs/SqlServer/start.sh"
rm -f /tmp/am-smtp.log /tmp/am-sms.log; touch /tmp/am-sms.log
/usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:2525 > /tmp/am-smtp.log 2>&1 & smtp=$!
"$here/start.sh" 8025 /tmp/am-sms.log > /dev/null & sms=$!
trap 'kill $smtp $sms 2>/dev/null' EXIT
cd "$root/AlertManager"
mono bin/Debug/net48/AlertManager.exe setpath here
if [ -n "$DISPLAY" ]; then "$@" mono bin/Debug/net48/AlertManager.exe; else "$@" xvfb-run -a mono bin/Debug/net48/AlertManager.exe; fi
