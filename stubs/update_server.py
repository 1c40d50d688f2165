#!/usr/bin/env python3
"""Stand-in for the update server (appSettings Server of App.config), serving a folder of releases.
A release is a description, any *.json file of the folder in the shape of VersionInfo
(AppName, VersionText, VersionNumber, ChangeLog, DownloadLink), and the file its DownloadLink names.

GET /api/v1/version/latest?app=NAME answers the description of NAME with the highest VersionNumber
(404 where the folder has none); any other GET answers that file of the folder.

Usage: python3 stubs/update_server.py FOLDER [port]    (5080 by default, as in the apps' App.config)"""
import glob
import json
import os
import sys
from functools import partial
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit


class Handler(SimpleHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != "/api/v1/version/latest":
            return super().do_GET()
        app = parse_qs(url.query).get("app", [""])[0]
        releases = []
        for path in glob.glob(os.path.join(self.directory, "*.json")):
            with open(path, encoding="utf-8") as f:
                release = json.load(f)
            if release.get("AppName") == app:
                releases.append(release)
        if not releases:
            return self.send_error(404, f"no release of {app}")
        body = json.dumps(max(releases, key=lambda r: r["VersionNumber"])).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    folder = sys.argv[1]
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 5080
    server = ThreadingHTTPServer(("localhost", port), partial(Handler, directory=folder))
    print(f"update server stand-in on http://localhost:{port}/ serving {folder}", flush=True)
    server.serve_forever()
