# Stand-in for the 10 Squared environment board on a serial port: answers its "<x>" queries with
# its id (120040) and the readings it was given: temperatures, humidities, distances and the left
# and right fan speeds. Queries on stdin, replies on stdout (socat joins them to a pty). With --documented
# it answers in the board's documented format that ComPortTest reads (<CON:BAT#21;MOT1#22;MOT2#23>).
import argparse, os, re

ap = argparse.ArgumentParser()
ap.add_argument("--temps", default="21,22,23")
ap.add_argument("--humidity", default="40,41,42")
ap.add_argument("--distance", default="100,101,102")
ap.add_argument("--left-fans", default="1200,1180,0,0")
ap.add_argument("--right-fans", default="1210,1190,0,0")
ap.add_argument("--documented", action="store_true")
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
if a.documented:
    def tagged(tag, values):
        return "<%s:%s>\r" % (tag, ";".join("%s#%s" % p for p in zip(["BAT", "MOT1", "MOT2"], values.split(","))))

    def rpm(fans):  # given as A1,A2,B1,B2; sent as A1,B1;A2,B2
        f = fans.split(",")
        return "<RPM:%s,%s;%s,%s>\r" % (f[0], f[2], f[1], f[3])

    replies.update(t=tagged("CON", a.temps), h="<HEF:LH#%s;RH#%s;sum#%s>\r" % tuple(a.humidity.split(",")),
                   D=tagged("ADC", a.distance), LP1=rpm(a.left_fans), RP1=rpm(a.right_fans))
buf = b""
for data in iter(lambda: os.read(0, 4096), b""):
    buf += data
    for query in re.findall(rb"<([A-Za-z0-9]+)>", buf):
        if query.decode() in replies:
            os.write(1, replies[query.decode()].encode())
    buf = buf[buf.rfind(b">") + 1:] if b">" in buf else buf[-16:]
