# Stand-in for the central web server (ConfigBase.webServerRoot): plugin repository, unit registration, feed lists, RS232 command lists and monitor logs.
"""Usage: python3 webserver.py [ROOT] [PORT] [DATA]

GET  /PATH        the file ROOT/PATH (the plugin repository is ROOT/plugins/); / answers "ok".
POST /register    mac, pcname, ...: the record of the unit with that MAC (ROOT/units.json; a new MAC gets a record
                  holding only the next unitId) and externalIP, the address the request came from.
POST /feeds       unitID, mac, requestType=get: the unit's feed list (ROOT/feeds.json, by unit id).
POST /rscommands  requestType=get: ROOT/rscommands/UNITID.json;
                  requestType=update, type=monitor_log: rsMonitorJSON saved as DATA/monitor_log/UNITID.json.
Units must be registered (unit id and MAC matching) for feeds and rscommands.
"""
import json
import os
import sys
import threading
from http.server import ThreadingHTTPServer, SimpleHTTPRequestHandler
from urllib.parse import parse_qs

ROOT = os.path.abspath(sys.argv[1] if len(sys.argv) > 1 else os.path.join(os.path.dirname(__file__), "www"))
PORT = int(sys.argv[2]) if len(sys.argv) > 2 else 8085
DATA = os.path.abspath(sys.argv[3] if len(sys.argv) > 3 else ROOT)
lock = threading.Lock()


def load(name, default):
    try:
        with open(os.path.join(ROOT, name)) as f:
            return json.load(f)
    except (OSError, ValueError):
        return default


units = load("units.json", {})  # MAC -> the unit's record (unitId, displayName, location, ...)


def fail(message):
    return {"success": False, "message": message}


def register(form, client):
    mac = form.get("mac", "").strip().upper()
    if not mac:
        return fail("Registration needs the unit's MAC address")
    with lock:
        if mac not in units:
            units[mac] = {"unitId": max((u["unitId"] for u in units.values()), default=0) + 1}
        return dict(units[mac], success=True, externalIP=client)


def unit_of(form):
    """The unit id when unitID and mac name a registered unit, else None."""
    unit = form.get("unitID", "")
    mac = form.get("mac", "").strip().upper()
    return unit if mac in units and str(units[mac]["unitId"]) == unit else None


def feeds(form, _client):
    unit = unit_of(form)
    if unit is None:
        return fail("Unit %s is not registered with MAC '%s'" % (form.get("unitID", ""), form.get("mac", "")))
    return load("feeds.json", {}).get(unit, [])


def rscommands(form, _client):
    unit = unit_of(form)
    if unit is None:
        return fail("Unit %s is not registered with MAC '%s'" % (form.get("unitID", ""), form.get("mac", "")))
    if form.get("requestType") == "get":
        return load(os.path.join("rscommands", unit + ".json"), fail("No RS232 commands for unit " + unit))
    if form.get("requestType") == "update" and form.get("type") == "monitor_log":
        entries = json.loads(form.get("rsMonitorJSON", "[]"))
        os.makedirs(os.path.join(DATA, "monitor_log"), exist_ok=True)
        with open(os.path.join(DATA, "monitor_log", unit + ".json"), "w") as f:
            json.dump(entries, f, indent=1)
        return {"success": True, "message": "%d log entries saved" % len(entries)}
    return fail("Unknown request")


POSTS = {"/register": register, "/feeds": feeds, "/rscommands": rscommands}


class Handler(SimpleHTTPRequestHandler):
    def __init__(self, *args, **kwargs):
        super().__init__(*args, directory=ROOT, **kwargs)

    def do_GET(self):
        if self.path == "/":
            return self.answer(200, b"ok", "text/plain")
        super().do_GET()

    def do_POST(self):
        handler = POSTS.get(self.path.rstrip("/"))
        if handler is None:
            return self.send_error(404)
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode()
        form = {k: v[0] for k, v in parse_qs(body, keep_blank_values=True).items()}
        self.answer(200, json.dumps(handler(form, self.client_address[0])).encode(), "application/json")

    def answer(self, status, data, kind):
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
