"""What the HTTP stand-ins in stubs/ share: a handler that answers JSON, served on 127.0.0.1."""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class JsonHandler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def answer(self, status, body):
        data = json.dumps(body, ensure_ascii=False).encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', 'application/json; charset=UTF-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def serve(handler):
    """Serves the handler on 127.0.0.1 at the port given as the first argument."""
    ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), handler).serve_forever()
