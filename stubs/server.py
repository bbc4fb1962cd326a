#!/usr/bin/env python3
"""Stand-in for the update mirrors and the site: serves stubs/www on 127.0.0.1, and answers the
site's /graphql battle-server query from stubs/battle_servers.json.

usage: server.py [port]   (8931 by default; www/launcher/configV2.json names it as the site)
"""
import http.server
import json
import os
import sys

STUBS = os.path.dirname(os.path.abspath(__file__))


class Handler(http.server.SimpleHTTPRequestHandler):
    def __init__(self, *args, **kwargs):
        super().__init__(*args, directory=os.path.join(STUBS, "www"), **kwargs)

    def do_POST(self):
        query = json.loads(self.rfile.read(int(self.headers["Content-Length"]))).get("query", "")
        if self.path != "/graphql" or "battleServers" not in query:
            self.send_error(400, "unknown query")
            return
        with open(os.path.join(STUBS, "battle_servers.json"), encoding="utf-8") as servers:
            body = json.dumps({"data": {"server": {"battleServers": json.load(servers)}}}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


port = int(sys.argv[1]) if len(sys.argv) > 1 else 8931
http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
