#!/usr/bin/env python3
"""Stand-in for the NORRIDOR simulator's line link (not the simulator): listens on 127.0.0.1 and
the port given on the command line (default 10747), prints every line VELVENO sends and sends
every line typed on stdin to each connected VELVENO, e.g. "Qs75=41" for a CDU key or the
ground-handling add-on's "addon=GROUND.HANDLING;;;;V1|EVENT|2|FUEL.READY|<id>".

    python3 stubs/Norridor/norridor_peer.py [port]
"""
import socket
import sys
import threading

clients = []
lock = threading.Lock()


def serve(conn, peer):
    print(f"# VELVENO connected from {peer[0]}:{peer[1]}", flush=True)
    with conn, conn.makefile("r", encoding="utf-8", newline="\n") as lines:
        try:
            for line in lines:
                print(line.rstrip("\r\n"), flush=True)
        except OSError:
            pass
    with lock:
        clients.remove(conn)
    print(f"# VELVENO {peer[0]}:{peer[1]} disconnected", flush=True)


def accept(server):
    while True:
        conn, peer = server.accept()
        with lock:
            clients.append(conn)
        threading.Thread(target=serve, args=(conn, peer), daemon=True).start()


def main():
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 10747
    server = socket.create_server(("127.0.0.1", port))
    print(f"# NORRIDOR stand-in listening on 127.0.0.1:{port}", flush=True)
    threading.Thread(target=accept, args=(server,), daemon=True).start()
    for line in sys.stdin:
        with lock:
            for conn in list(clients):
                try:
                    conn.sendall((line.rstrip("\r\n") + "\n").encode("utf-8"))
                except OSError:
                    pass
    threading.Event().wait()  # stdin closed: keep printing until interrupted


if __name__ == "__main__":
    try:
        main()
    except KeyboardInterrupt:
        pass
