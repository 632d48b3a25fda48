#!/usr/bin/env python3
"""Planning portal stand-in for NORRIDOR VELVENO (not the real portal): a small HTTP server on
127.0.0.1 that requires the bearer token it is given, serves what a tester writes to its data
folder and keeps what the program sends there.

    python3 stubs/Portal/portal.py PORT DATA_FOLDER TOKEN

Every request needs "Authorization: Bearer TOKEN" (else 401).
  GET  /api/aircraft           DATA/aircraft.json: [{"Registration": "D-ABCD", "FleetId": 12}, ...]
  GET  /api/defects/REG        DATA/defects/REG.json: [{"Id": "D1", "MalfunctionName": "...",
                               "MEL": {"NORRIDOR_Malfunction": "APU_GEN-Sev"}}, ...], each with
                               "State" set to the last state the program reported for its Id
  GET  /api/flights/FLIGHT     DATA/flights/FLIGHT.json as it is
       (any GET /api/PATH serves DATA/PATH.json; 404 when it is missing)
  POST /api/telemetry, /api/techlog, /api/flightstatus
                               the JSON body appended as one line to DATA/received/NAME.jsonl
"""
import json, os, re, sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

port, data, token = int(sys.argv[1]), sys.argv[2], sys.argv[3]
received = os.path.join(data, "received")
lock = threading.Lock()


def reported_states():
    try:
        with open(os.path.join(received, "techlog.jsonl"), encoding="utf-8") as f:
            return {r.get("DefectId"): r.get("State") for r in map(json.loads, filter(str.strip, f))}
    except FileNotFoundError:
        return {}


class Portal(BaseHTTPRequestHandler):
    # HTTP/1.1 keeps the connection open as the program's client expects (Mono's client fails now
    # and then reusing one an HTTP/1.0 server closed); an error answer closes it, as a refused
    # POST's body is left unread.
    protocol_version = "HTTP/1.1"

    def answer(self, status, body):
        payload = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        if status != 200:
            self.send_header("Connection", "close")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    def route(self):
        """The path after /api/ when the token is right; names may not start with '.'."""
        if self.headers.get("Authorization") != "Bearer " + token:
            self.answer(401, '{"error": "portal authorization required"}')
            return None
        m = re.fullmatch(r"/api/((?:[A-Za-z0-9_-][A-Za-z0-9_.-]*/)*[A-Za-z0-9_-][A-Za-z0-9_.-]*)", self.path.split("?")[0])
        if not m:
            self.answer(404, '{"error": "not found"}')
        return m and m.group(1)

    def do_GET(self):
        name = self.route()
        if not name:
            return
        try:
            with open(os.path.join(data, name + ".json"), encoding="utf-8") as f:
                body = f.read()
        except (FileNotFoundError, IsADirectoryError):
            return self.answer(404, '{"error": "not found"}')
        if name.startswith("defects/"):
            states, defects = reported_states(), json.loads(body)
            for d in defects:
                if d.get("Id") in states:
                    d["State"] = states[d["Id"]]
            body = json.dumps(defects)
        self.answer(200, body)

    def do_POST(self):
        name = self.route()
        if not name:
            return
        if name not in ("telemetry", "techlog", "flightstatus"):
            return self.answer(404, '{"error": "not found"}')
        try:
            record = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))))
        except ValueError:
            return self.answer(400, '{"error": "body is not JSON"}')
        with lock:
            os.makedirs(received, exist_ok=True)
            with open(os.path.join(received, name + ".jsonl"), "a", encoding="utf-8") as f:
                f.write(json.dumps(record) + "\n")
        print(name, json.dumps(record), flush=True)
        self.answer(200, '{"ok": true}')


if __name__ == "__main__":
    print(f"Planning portal stand-in on http://127.0.0.1:{port}/ serving {os.path.abspath(data)}", flush=True)
    ThreadingHTTPServer(("127.0.0.1", port), Portal).serve_forever()
