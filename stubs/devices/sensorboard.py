# Stand-in for the 10 Squared environment board on a serial port: answers its "<x>" queries with
# its id (120040) and the readings it was given: temperatures, humidities, distances and the left
# and right fan speeds. Queries on stdin, replies on stdout (socat joins them to a pty).
import argparse, os, re

ap = argparse.ArgumentParser()
ap.add_argument("--temps", default="21,22,23")
ap.add_argument("--humidity", default="40,41,42")
ap.add_argument("--distance", default="100,101,102")
ap.add_argument("--left-fans", default="1200,1180,0,0")
ap.add_argument("--right-fans", default="1210,1190,0,0")
a = ap.parse_args()


def named(prefix, values):
    return ";".join("%s%d:%s" % (prefix, i + 1, v) for i, v in enumerate(values.split(",")))


replies = {
    "v": "<v;120040;2.1>\r",
    "t": "<t;%s;>\r" % named("Temp", a.temps),
    "h": "<h;%s>\r" % named("Humidity", a.humidity),
    "D": "<D;%s>\r" % named("Distance", a.distance),
    "LP1": "<LP1;%s;>\r" % a.left_fans,
    "RP1": "<RP1;%s;>\r" % a.right_fans,
}
buf = b""
for data in iter(lambda: os.read(0, 4096), b""):
    buf += data
    for query in re.findall(rb"<([A-Za-z0-9]+)>", buf):
        if query.decode() in replies:
            os.write(1, replies[query.decode()].encode())
    buf = buf[buf.rfind(b">") + 1:] if b">" in buf else buf[-16:]
