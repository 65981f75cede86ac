# Stand-in for a Novastar LED display controller on a serial port: reads its 55 AA frames (check
# sum = bytes after the head + 0x5555, low byte first) and answers with AA 55 frames: version,
# receiving cards per output, and the brightness register it keeps. Frames on stdin, replies on
# stdout (socat joins them to a pty). --log FILE gets "brightness N" whenever it is written. A slow
# controller: --late MS answers a brightness write MS late, --split MS sends each receiving card reply's
# first byte MS before the rest.
import argparse, os, time

ap = argparse.ArgumentParser()
ap.add_argument("--version", default="1.4.2.0")
ap.add_argument("--cards", default="1,0,0,0", help="receiving cards on outputs 0-3")
ap.add_argument("--brightness", type=int, default=255, help="register value 0-255")
ap.add_argument("--log")
ap.add_argument("--late", type=int, default=0)
ap.add_argument("--split", type=int, default=0)
a = ap.parse_args()
cards = [int(c) for c in a.cards.split(",")]
brightness = a.brightness


def checksum(body):
    return ((sum(body) + 0x5555) & 0xFFFF).to_bytes(2, "little")


def reply(req, status, payload=b""):
    body = bytes([status]) + req[3:16] + len(payload).to_bytes(2, "little") + payload
    body = bytes([body[0], body[1], body[3], body[2]]) + body[4:]  # source and destination swapped
    return b"\xAA\x55" + body + checksum(body)


def answer(req):
    global brightness
    reg = int.from_bytes(req[12:16], "little")
    write, output, card, size = req[10] == 1, req[7], req[8], int.from_bytes(req[16:18], "little")
    if req[3] == 0x15 and reg == 0x04100004 and not write:
        return reply(req, 0, bytes(int(v) for v in a.version.split(".")))
    if reg == 0x02000001:
        if write:
            time.sleep(a.late / 1000)
            brightness = req[18]
            if a.log:
                with open(a.log, "a") as f:
                    f.write("brightness %d\n" % brightness)
            return reply(req, 0)
        return reply(req, 0, bytes([brightness]))
    if req[3] == 0x32 and reg == 0:
        if output < len(cards) and card < cards[output]:
            return reply(req, 0, bytes(size))
        return reply(req, 1)
    return reply(req, 4)


buf = b""
for data in iter(lambda: os.read(0, 4096), b""):
    buf += data
    while True:
        i = buf.find(b"\x55\xAA")
        if i < 0:
            buf = buf[-1:]
            break
        buf = buf[i:]
        if len(buf) < 18:
            break
        n = 20 + (int.from_bytes(buf[16:18], "little") if buf[10] == 1 else 0)  # reads carry no data
        if len(buf) < n:
            break
        frame = buf[:n]
        if checksum(frame[2:n - 2]) != frame[n - 2:n]:
            buf = buf[2:]
            continue
        buf = buf[n:]
        out = answer(frame)
        if a.split and frame[3] == 0x32:
            os.write(1, out[:1])
            time.sleep(a.split / 1000)
            out = out[1:]
        os.write(1, out)
