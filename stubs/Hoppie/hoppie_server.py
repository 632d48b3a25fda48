#!/usr/bin/env python3
"""Stand-in for the Hoppie ACARS network's connect endpoint, written for NORRIDOR VELVENO tests
and runs (it is not the network's code). It keeps real messages per callsign in memory.

    python3 hoppie_server.py PORT LOGON [LOGON ...]

Serves /acars/system/connect.html on 127.0.0.1:PORT (POST form) with the fields logon, from,
to, type and packet. A logon code not given on the command line gets
"error {illegal logon code}". Types:
  ping   -> "ok"
  telex  stores the packet for the 'to' callsign -> "ok"
  poll   returns and removes the messages for 'from': "ok {FROM type {packet}} ..."
Every request and its answer is printed on stdout.
"""
import sys
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PATH = "/acars/system/connect.html"
lock = threading.Lock()
logons = set()
mailboxes = {}  # callsign -> [(from, type, packet)]


def answer(fields):
    get = lambda name: fields.get(name, [""])[0]
    kind, sender, to, packet = get("type").lower(), get("from").upper(), get("to").upper(), get("packet")
    if get("logon") not in logons:
        return "error {illegal logon code}"
    if not sender:
        return "error {missing from}"
    with lock:
        if kind == "ping":
            return "ok"
        if kind == "telex":
            if not to:
                return "error {missing to}"
            mailboxes.setdefault(to, []).append((sender, kind, packet))
            return "ok"
        if kind == "poll":
            waiting = mailboxes.get(sender, [])
            mailboxes[sender] = []
            return ("ok " + " ".join("{%s %s {%s}}" % m for m in waiting)).strip()
    return "error {unknown type %s}" % kind


class Handler(BaseHTTPRequestHandler):
    def reply(self, query):
        if urlsplit(self.path).path != PATH:
            self.send_error(404)
            return
        fields = parse_qs(query, keep_blank_values=True)
        text = answer(fields)
        print("%s %s %s -> %s: %r => %s" % (time.strftime("%H:%M:%S"), fields.get("type", [""])[0], fields.get("from", [""])[0],
                                           fields.get("to", [""])[0], fields.get("packet", [""])[0], text), flush=True)
        body = text.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        self.reply(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8"))

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    if len(sys.argv) < 3:
        sys.exit("usage: hoppie_server.py PORT LOGON [LOGON ...]")
    logons.update(sys.argv[2:])
    print("Hoppie stand-in on http://127.0.0.1:%s%s" % (sys.argv[1], PATH), flush=True)
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
