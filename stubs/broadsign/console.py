#!/usr/bin/env python3
# Stand-in for the BroadSign player's console (telnet on 127.0.0.1:2323): greets with the player's name as its
# prompt, answers `clear` and `push` on its list of pending requests. --password: asks for it before the prompt.
# --offline: the player has no link to its server, so `push` fails. Runs until killed.
import argparse, socket, threading

ap = argparse.ArgumentParser()
ap.add_argument("--name", default=socket.gethostname())
ap.add_argument("--password")
ap.add_argument("--offline", action="store_true")
ap.add_argument("requests", nargs="*", help="pending requests")
opt = ap.parse_args()
pending = list(opt.requests)
IAC, WILL, SGA, ECHO = 255, 251, 3, 1


def lines(conn):
    buf = b""
    while True:
        data = conn.recv(1024)
        if not data:
            return
        buf += data
        while True:
            i = buf.find(b"\xff")  # drop telnet commands (the client's answers to WILL)
            if i < 0 or i + 2 >= len(buf):
                break
            buf = buf[:i] + buf[i + 3:]
        while b"\n" in buf:
            line, buf = buf.split(b"\n", 1)
            yield line.decode(errors="replace").strip()


def answer(cmd):
    if cmd == "clear":
        n = len(pending)
        pending.clear()
        return "Clear requests command completed (%d dropped)" % n
    if cmd == "push":
        if opt.offline:
            return "Push requests command failed: no server connection"
        n = len(pending)
        pending.clear()
        return "Push requests command completed (%d sent)" % n
    return "Unknown command: " + cmd


def session(conn):
    with conn:
        conn.sendall(bytes([IAC, WILL, ECHO, IAC, WILL, SGA]) + b"BroadSign Control Player console\r\n")
        prompt = (opt.name + "> ").encode()
        conn.sendall(b"Password: " if opt.password else prompt)
        logged_in = not opt.password
        for cmd in lines(conn):
            if not logged_in:
                logged_in = cmd == opt.password
                conn.sendall(prompt if logged_in else b"Wrong password\r\nPassword: ")
                continue
            if cmd:
                conn.sendall((answer(cmd) + "\r\n").encode())
            conn.sendall(prompt)


srv = socket.socket()
srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
srv.bind(("127.0.0.1", 2323))
srv.listen()
print("listening on 127.0.0.1:2323", flush=True)
while True:
    c, _ = srv.accept()
    threading.Thread(target=session, args=(c,), daemon=True).start()
