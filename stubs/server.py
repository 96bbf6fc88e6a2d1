# Stand-in for the game's server: login, one save per ID, ranking entry and list, kept in memory.
"""Each request is a POST whose body is one header line of the client's getPostHed
(id=..&pass=..&apl=..&cmd=..&prm=..) followed by the data. Usage: python3 server.py [port]"""
import http.server
import sys
import urllib.parse

passwords = {}
saves = {}
ranking = []


class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        line, _, data = body.partition(b'\n')
        q = {k: v[0] for k, v in urllib.parse.parse_qs(line.decode(), keep_blank_values=True).items()}
        uid, cmd = q.get('id', ''), q.get('cmd', '')
        if cmd == 'rank':
            self.answer(200, ''.join('%s %d\n' % (n, a) for n, a in ranking[:10]).encode())
        elif cmd == 'entry':
            ranking.append((data.decode(errors='replace') or 'nobody', int(q.get('prm') or 0)))
            ranking.sort(key=lambda r: -r[1])
            self.answer(200, b'OK')
        elif not uid or passwords.setdefault(uid, q.get('pass', '')) != q.get('pass', ''):
            self.answer(403, b'NG')
        elif cmd == 'save':
            saves[uid] = data
            self.answer(200, b'OK')
        elif cmd == 'load':
            self.answer(200, saves[uid]) if uid in saves else self.answer(404, b'NG')
        else:
            self.answer(200, b'OK')

    def answer(self, code, data):
        self.send_response(code)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == '__main__':
    http.server.ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 8080), Handler).serve_forever()
