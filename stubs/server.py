#!/usr/bin/env python3
"""Stand-in for the update mirrors and the site: serves stubs/www on 127.0.0.1.

usage: server.py [port]   (8931 by default; www/launcher/configV2.json names it as the site)
"""
import http.server
import os
import sys

WWW = os.path.join(os.path.dirname(os.path.abspath(__file__)), "www")


class Handler(http.server.SimpleHTTPRequestHandler):
    def __init__(self, *args, **kwargs):
        super().__init__(*args, directory=WWW, **kwargs)


port = int(sys.argv[1]) if len(sys.argv) > 1 else 8931
http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
