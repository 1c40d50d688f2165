#!/usr/bin/env python3
"""Stand-in for a speed test server of servers.json: HTTPS on localhost, where
POST /testing-download-data?dataLength=N answers N bytes with their Content-Length.
Its certificate (stubs/certs, for the name localhost) is made and trusted by stubs/setup.sh.

Usage: python3 stubs/speed_server.py [port]    (the port of servers.json, 44380, by default)"""
import os
import ssl
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

CERTS = os.path.join(os.path.dirname(os.path.abspath(__file__)), "certs")
BLOCK = memoryview(bytes(64 * 1024))


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        url = urlsplit(self.path)
        try:
            length = int(parse_qs(url.query)["dataLength"][0])
        except (KeyError, ValueError):
            length = -1
        if url.path != "/testing-download-data" or length < 0:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Type", "application/octet-stream")
        self.send_header("Content-Length", str(length))
        self.end_headers()
        try:
            while length > 0:
                self.wfile.write(BLOCK[:min(length, len(BLOCK))])
                length -= len(BLOCK)
        except (ConnectionError, ssl.SSLError):
            pass  # the tester stops reading when its time is up

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 44380
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(os.path.join(CERTS, "localhost.crt"), os.path.join(CERTS, "localhost.key"))
    server = ThreadingHTTPServer(("localhost", port), Handler)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print(f"speed test stand-in on https://localhost:{port}/", flush=True)
    server.serve_forever()
