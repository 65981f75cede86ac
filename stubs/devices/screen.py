# Stand-in for a screen's RS232 / LAN control port (NEC, Samsung, Mitsubishi, Esprit, LG): reads
# the frames as the screen does (check codes, screen id), keeps its power and input state and
# answers in its protocol. Serial: frames on stdin, replies on stdout (socat joins them to a pty).
# LAN: --tcp PORT on 127.0.0.1. --log FILE gets "rx HEX" / "tx HEX" lines.
import argparse, os, socket

ap = argparse.ArgumentParser()
ap.add_argument("protocol", choices=["nec", "samsung", "mitsubishi", "esprit", "lg"])
ap.add_argument("--id", type=int, default=1)
ap.add_argument("--power", choices=["on", "off"], default="on")
ap.add_argument("--tcp", type=int)
ap.add_argument("--log")
a = ap.parse_args()
state = {"power": a.power == "on", "input": 1}


def log(kind, data):
    if a.log and data:
        with open(a.log, "a") as f:
            f.write("%s %s\n" % (kind, data.hex().upper()))


def nec(buf):
    # SOH '0' dest src type len(2 ascii hex) STX message ETX BCC CR; BCC = XOR after SOH up to ETX
    i = buf.find(b"\x01")
    if i < 0:
        return b"", b""
    buf = buf[i:]
    if len(buf) < 7:
        return buf, b""
    try:
        n = int(buf[5:7].decode(), 16)
    except ValueError:
        return buf[1:], b""
    if len(buf) < 9 + n:
        return buf, b""
    frame, rest = buf[:9 + n], buf[9 + n:]
    bcc = 0
    for b in frame[1:7 + n]:
        bcc ^= b
    me = 0x40 + a.id
    if bcc != frame[7 + n] or frame[2] not in (me, 0x2A) or frame[7] != 2 or frame[6 + n] != 3:
        return rest, b""
    kind, msg = chr(frame[4]), frame[8:6 + n].decode()
    if kind == "A" and msg.startswith("C203D6"):
        state["power"] = msg[6:10] == "0001"
        out, rkind = "00C203D6" + msg[6:10], "B"
    elif kind == "A" and msg == "01D6":
        out, rkind = "0200D6000004000" + ("1" if state["power"] else "4"), "B"
    elif kind in "CE" and msg[:4] == "0060":
        if kind == "E":
            state["input"] = int(msg[4:8], 16)
        out, rkind = "000060000011%04X" % state["input"], chr(ord(kind) + 1)
    else:
        out, rkind = "01" + msg[:4] + "000000000000", chr(ord(kind) + 1)
    body = b"\x300" + bytes([me]) + rkind.encode() + ("%02X" % (len(out) + 2)).encode() + b"\x02" + out.encode() + b"\x03"
    bcc = 0
    for b in body:
        bcc ^= b
    return rest, b"\x01" + body + bytes([bcc, 0x0D])


def ack(head, sid, cmd, data, ok=True):
    # Samsung: AA FF id len A/N cmd data checksum; Mitsubishi: DF 80 F8 len A/N cmd data checksum
    status = [2 + len(data), 0x41 if ok else 0x4E, cmd] + list(data)
    if head == 0xAA:
        body = bytes([0xFF, sid] + status)
        return bytes([0xAA]) + body + bytes([sum(body) & 0xFF])
    frame = bytes([0xDF, 0x80, 0xF8] + status)
    return frame + bytes([~sum(frame) & 0xFF])


def samsung(buf):
    # AA cmd id len data checksum; checksum = low byte of the sum after AA
    i = buf.find(b"\xAA")
    if i < 0:
        return b"", b""
    buf = buf[i:]
    if len(buf) < 4 or len(buf) < 5 + buf[3]:
        return buf, b""
    n = buf[3]
    frame, rest = buf[:5 + n], buf[5 + n:]
    cmd, sid, data = frame[1], frame[2], list(frame[4:4 + n])
    if sid not in (a.id, 0xFE):
        return rest, b""
    if sum(frame[1:4 + n]) & 0xFF != frame[4 + n]:
        return rest, ack(0xAA, a.id, cmd, [0x01], False)
    if cmd == 0x11:
        if data:
            state["power"] = data[0] == 1
        out = [int(state["power"])]
    elif cmd == 0x14:
        if data:
            state["input"] = data[0]
        out = [state["input"]]
    elif cmd == 0x00:
        out = [int(state["power"]), 0x0A, 0x00, state["input"], 0x10]
    elif cmd == 0x0B:
        out = list(b"SCREEN%06d" % a.id)
    else:
        return rest, ack(0xAA, a.id, cmd, [0x02], False)
    return rest, ack(0xAA, a.id, cmd, out)


def mitsubishi(buf):
    # DF 80 id F8 cmd args checksum; 02 00 p = power, 03 01 00 s = input; checksum = inverted low byte of the sum
    i = buf.find(b"\xDF\x80")
    if i < 0:
        return buf[-1:], b""
    buf = buf[i:]
    if len(buf) < 5:
        return buf, b""
    n = {0x02: 2, 0x03: 3}.get(buf[4], 0)
    if len(buf) < 6 + n:
        return buf, b""
    frame, rest = buf[:6 + n], buf[6 + n:]
    if ~sum(frame[:5 + n]) & 0xFF != frame[5 + n]:
        return rest, ack(0xDF, a.id, frame[4], [0x01], False)
    if frame[4] == 0x02:
        state["power"] = frame[6] == 1
        return rest, ack(0xDF, a.id, 0x02, [int(state["power"])])
    if frame[4] == 0x03:
        state["input"] = frame[8]
        return rest, ack(0xDF, a.id, 0x03, [state["input"]])
    return rest, ack(0xDF, a.id, frame[4], [0x02], False)


def esprit(buf):
    # one byte a command: B0 power off, B1 power on; the reply is the new state as text
    out = b""
    for b in buf:
        if b in (0xB0, 0xB1):
            state["power"] = b == 0xB1
            out += b"ON\r" if state["power"] else b"OFF\r"
    return b"", out


def lg(buf):
    # "kc ID DATA\r": ka power (01 on, 00 off, FF read), xb input; reply "c ID OKDATAx" or "c ID NGDATAx"
    out = b""
    while b"\r" in buf:
        line, buf = buf.split(b"\r", 1)
        parts = line.decode(errors="replace").split()
        if len(parts) != 3 or len(parts[0]) != 2 or parts[1] not in ("%02d" % a.id, "00"):
            continue
        cmd, sid, data = parts[0], parts[1], parts[2].upper()
        if cmd == "ka" and data in ("00", "01"):
            state["power"] = data == "01"
        elif cmd == "xb" and data != "FF":
            state["input"] = int(data, 16)
        elif cmd not in ("ka", "xb"):
            out += ("%s %s NG%sx" % (cmd[1], sid, data)).encode()
            continue
        value = "%02d" % int(state["power"]) if cmd == "ka" else "%02X" % state["input"]
        out += ("%s %s OK%sx" % (cmd[1], sid, value)).encode()
    return buf, out


handle = globals()[a.protocol]


def serve(read, write):
    buf = b""
    while True:
        data = read()
        if not data:
            return
        log("rx", data)
        buf += data
        while True:
            rest, out = handle(buf)
            if out:
                log("tx", out)
                write(out)
            if rest == buf:
                break
            buf = rest


if a.tcp:
    srv = socket.socket()
    srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    srv.bind(("127.0.0.1", a.tcp))
    srv.listen(5)
    while True:
        c, _ = srv.accept()
        with c:
            try:
                serve(lambda: c.recv(4096), c.sendall)
            except OSError:
                pass
else:
    serve(lambda: os.read(0, 4096), lambda d: os.write(1, d))
