#!/usr/bin/env python3
"""Stand-in for the central server's REST API (see README): keeps the alarms posted for each asset.

GET  /assets/{type}/{uid}/status  -> {"LastUpdateTimeUTC", "StatusParameters": [], "Alarms": last alarms posted for uid}
POST /assets/{type}/{uid}/alarms  <- {"Alarms": [...]}: stored for uid and printed as one JSON line
Usage: central_server.py PORT
"""
import datetime
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

alarms = {}


class Handler(BaseHTTPRequestHandler):
    def parts(self):
        parts = self.path.strip("/").split("/")
        return parts if len(parts) == 4 and parts[0] == "assets" else None

    def answer(self, code, body=None):
        data = json.dumps(body).encode() if body is not None else b""
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        parts = self.parts()
        if not parts or parts[3] != "status":
            return self.answer(404)
        now = datetime.datetime.now(datetime.timezone.utc).strftime("%Y-%m-%dT%H:%M:%SZ")
        self.answer(200, {"LastUpdateTimeUTC": now, "StatusParameters": [], "Alarms": alarms.get(parts[2], [])})

    def do_POST(self):
        parts = self.parts()
        if not parts or parts[3] != "alarms":
            return self.answer(404)
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        alarms[parts[2]] = body.get("Alarms") or []
        print(json.dumps({"asset": parts[2], "type": parts[1], "alarms": alarms[parts[2]]}), flush=True)
        self.answer(200)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
