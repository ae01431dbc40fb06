#!/usr/bin/env python3
"""STAND-IN for a USB remote receiver (MediaStar / SuperhetUSB) on the far end of a serial pty.

device.py PORT REPLY
  PORT   the device side of a pty pair (stubs/serial/start makes one with socat)
  REPLY  the handshake answer, e.g. "CES|MediaStar|1.1"; sent with a trailing CR whenever the
         host writes the probe "CES"

Every other block of bytes the host writes is printed as one line "received: b1 b2 ..." (decimal).
Each line read from standard input is a list of byte values (decimal or 0x-hex) sent to the host:
remote codes (201+), keypad codes (1-99), RF complete (255), or v1.0 three-byte frames.
The device is unplugged when standard input closes.
"""
import os
import select
import sys
import termios
import tty

port, reply = sys.argv[1], sys.argv[2]
fd = os.open(port, os.O_RDWR | os.O_NOCTTY)
tty.setraw(fd, termios.TCSANOW)
termios.tcflush(fd, termios.TCIFLUSH)  # a probe written before the device was plugged in gets no answer
print("ready", flush=True)

while True:
    readable, _, _ = select.select([fd, sys.stdin], [], [])
    if fd in readable:
        block = os.read(fd, 1024)
        if block == b"CES":
            os.write(fd, reply.encode("ascii") + b"\r")
        else:
            print("received: " + " ".join(str(b) for b in block), flush=True)
    if sys.stdin in readable:
        line = sys.stdin.readline()
        if not line:
            break
        os.write(fd, bytes(int(v, 0) for v in line.split()))
