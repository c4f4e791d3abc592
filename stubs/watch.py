#!/usr/bin/env python3
"""Stand-in for the GPS golf watch, which these machines lack.

A raw pseudo-terminal linked at PATH, serving the report protocol of SpiFlash.cs, with the
watch's 16 MiB flash in IMAGE (created erased when missing; every write lands in it at once).
Usage: watch.py IMAGE MODEL VERSION [PATH]
"""
import os
import pty
import struct
import sys
import tty

WRITE, READ = 0x65AA5571, 0x65AA5572
MODEL, VERSION, RESET = 0x65AA5001, 0x65AA5002, 0x65AA5003
SECTOR = 4096


def main():
    image, model, version = sys.argv[1], sys.argv[2].encode(), sys.argv[3].encode()
    path = sys.argv[4] if len(sys.argv) > 4 else "/tmp/coursemate-watch"
    if not os.path.exists(image):
        with open(image, "wb") as f:
            f.write(b"\xff" * (16 << 20))
    flash = open(image, "r+b", buffering=0)
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(path):
        os.remove(path)
    os.symlink(os.ttyname(slave), path)
    print("watch at", path, flush=True)
    pending = b""
    while True:
        pending += os.read(master, 4096)
        while len(pending) >= 65:
            request, pending = pending[:65], pending[65:]
            if sum(request) & 0xFF != 0xFF:
                print("dropped a request with a bad checksum", flush=True)
                continue
            command, address, _, length = struct.unpack_from("<4I", request, 1)
            reply = None
            if command == WRITE:
                if address % SECTOR == 0:
                    flash.seek(address)
                    flash.write(b"\xff" * SECTOR)
                flash.seek(address)
                flash.write(request[17:17 + length])
                print("write %d bytes at 0x%08X" % (length, address), flush=True)
            elif command == READ:
                flash.seek(address)
                reply = flash.read(length)
                print("read %d bytes at 0x%08X" % (length, address), flush=True)
            elif command == MODEL:
                reply = model[:10]
                print("model name", flush=True)
            elif command == VERSION:
                reply = version[:4]
                print("firmware version", flush=True)
            elif command == RESET:
                print("reset", flush=True)
            else:
                print("unknown command 0x%08X" % command, flush=True)
            if reply is not None:
                os.write(master, struct.pack("<B4I32s16x", 0, command, address, 0, len(reply), reply))


if __name__ == "__main__":
    main()
