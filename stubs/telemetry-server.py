# Stand-in for the telemetry service: answers each ping on localhost and prints its fields on one line.
import http.server
import urllib.parse


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        fields = urllib.parse.parse_qs(urllib.parse.urlsplit(self.path).query)
        print(" ".join("%s=%s" % (k, v[0]) for k, v in fields.items()), flush=True)
        self.send_response(200)
        self.end_headers()

    def log_message(self, *args):
        pass


http.server.HTTPServer(("localhost", 8765), Handler).serve_forever()
