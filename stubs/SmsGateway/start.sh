#!/bin/bash
# Starts the SMS gateway stand-in (smsgateway.py) on 127.0.0.1, port $1 (default 8025, the SMSGateway
# address in AlertManager/Relateconfig.Master), appending each message to $2 (default /tmp/sms.log).
here="$(cd "$(dirname "$0")" && pwd)"
exec /usr/bin/python3 "$here/smsgateway.py" "${1:-8025}" "${2:-/tmp/sms.log}"
