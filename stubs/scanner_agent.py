#!/usr/bin/env python3
"""Stand-in for the local scanning agent (a device program) that CyvadorCommunicationFramework's
script calls at http://localhost:60024/CyvadorCommunicationTechnology/<command><data>.

It is not a scanner: ScanDocument writes a blank PNG named with the page's GUID into the folder given
on the command line (the site's UploadedFiles/Temp) and answers ScanDocumentCompleted with ".png";
SetAddress and OpenAndReSaveDocument are taken and answered empty. Every answer allows any origin,
so the page's script may read it.

    python3 stubs/scanner_agent.py example/UploadedFiles/Temp
"""
import os
import struct
import sys
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PREFIX = "/CyvadorCommunicationTechnology/"
SET_ADDRESS = "b68646fd-4964-4237-9749-f42956493225"
OPEN_AND_RESAVE = "613d43ac-3968-48a7-962b-31f5fe78bcf5"
SCAN = "d4907b6c-ca43-4247-a64a-a680e79002a8"
SCAN_COMPLETED = "65fc9fff-2c7b-455b-8b57-92b9ce006d13"


def blank_png(width=120, height=170):
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    rows = b"".join(b"\0" + b"\xff\xff\xff" * width for _ in range(height))
    header = struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0)
    return b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", header) + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b"")


class Agent(BaseHTTPRequestHandler):
    folder = "."
    site_address = ""

    def do_GET(self):
        request = self.path[len(PREFIX):] if self.path.startswith(PREFIX) else None
        if request is None:
            return self.answer(404, "")
        command, data = request[:36], request[36:]
        if command == SET_ADDRESS:
            Agent.site_address = data
            return self.answer(200, "")
        if command == OPEN_AND_RESAVE:
            return self.answer(200, "")
        if command == SCAN and data:
            os.makedirs(Agent.folder, exist_ok=True)
            with open(os.path.join(Agent.folder, os.path.basename(data) + ".png"), "wb") as image:
                image.write(blank_png())
            return self.answer(200, SCAN_COMPLETED + ".png")
        return self.answer(400, "")

    def answer(self, status, text):
        body = text.encode()
        self.send_response(status)
        self.send_header("Access-Control-Allow-Origin", "*")
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    Agent.folder = sys.argv[1] if len(sys.argv) > 1 else "."
    ThreadingHTTPServer(("localhost", 60024), Agent).serve_forever()
