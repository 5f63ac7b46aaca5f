#!/usr/bin/env python3
# Stand-in for the HTTP SMS gateway that IntelliSMS posts to (not the vendor's service): a small HTTP
# server on 127.0.0.1 that takes each POSTed message (form fields username, password, to, from, text,
# as stubs/IntelliSMS posts them), appends it to a file as one JSON line and answers with a message id.
# Usage: smsgateway.py PORT FILE
import json, sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

FIELDS = ("username", "password", "to", "from", "text")
lock = threading.Lock()
count = 0

class Gateway(BaseHTTPRequestHandler):
    def do_POST(self):
        global count
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        form = parse_qs(body, keep_blank_values=True)
        msg = {f: form.get(f, [""])[0] for f in FIELDS}
        if not msg["to"] or not msg["text"]:
            return self.reply(400, "ERR:missing to or text")
        with lock:
            count += 1
            msg_id = "ID:%d" % count
            with open(sys.argv[2], "a", encoding="utf-8") as out:
                out.write(json.dumps(dict(msg, id=msg_id)) + "\n")
        self.reply(200, msg_id)

    def reply(self, code, text):
        data = text.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass

if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Gateway)
    print("SMS gateway stand-in on 127.0.0.1:%s, messages to %s" % (sys.argv[1], sys.argv[2]), flush=True)
    server.serve_forever()
