#!/usr/bin/env python3
"""Stand-in for the ALM server, for the launcher on this machine: answers what the launcher asks
under /qcbin, on 127.0.0.1.

  POST /qcbin/rest/launcher/install-tokens   keeps the launcher's token and prints it
  GET  /qcbin/rest/serversettings            authType 0: the server's own login, no SSO
  GET  /qcbin/qcservlet?method=ServerVersion the server version

Usage: almserver.py [--port PORT]   (default 8080; 0 picks a free port; the port is printed)
"""
import argparse
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

VERSION = "12.60.0.1234"
SETTINGS = '<ServerSettings><parameter name="authType" value="0"/></ServerSettings>'


class Handler(BaseHTTPRequestHandler):
    tokens = []

    def reply(self, status, body="", content_type="text/plain"):
        data = body.encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlparse(self.path)
        if url.path == "/qcbin/rest/serversettings":
            self.reply(200, SETTINGS, "application/xml")
        elif url.path == "/qcbin/qcservlet" and parse_qs(url.query).get("method") == ["ServerVersion"]:
            self.reply(200, VERSION)
        else:
            self.reply(404)

    def do_POST(self):
        if urlparse(self.path).path != "/qcbin/rest/launcher/install-tokens":
            self.reply(404)
            return
        token = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("ascii")
        Handler.tokens.append(token)
        print("token " + token, flush=True)
        self.reply(201)

    def log_message(self, format, *args):
        sys.stderr.write("%s\n" % (format % args))


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8080)
    server = ThreadingHTTPServer(("127.0.0.1", parser.parse_args().port), Handler)
    print("listening http://127.0.0.1:%d/qcbin" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
