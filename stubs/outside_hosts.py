# Stand-ins for the outside hosts the service talks to, run locally (not the real services):
# an SMTP sink on 127.0.0.1:25 and :2525 that keeps each message as <dir>/mail/<n>.eml,
# a plain HTTP file server on 127.0.0.1:8081 serving <dir>/files (the app's file storage and the image server),
# and an FTP server on 127.0.0.1:2121 (pyftpdlib) writing to <dir>/ftp, which holds the folder the code uploads into, for the user and password the code sends.
# Usage: python3 outside_hosts.py <dir>
import functools, http.server, os, socketserver, sys, threading
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

base = os.path.abspath(sys.argv[1])
for d in ("mail", "files", "ftp/TULSITRADING/assets/Transaction"):
    os.makedirs(os.path.join(base, d), exist_ok=True)
lock = threading.Lock()

class Smtp(socketserver.StreamRequestHandler):
    def reply(self, line):
        self.wfile.write((line + "\r\n").encode())

    def handle(self):
        self.reply("220 localhost sink")
        while True:
            line = self.rfile.readline().decode("latin-1").strip()
            verb = line[:4].upper()
            if not line or verb == "QUIT":
                self.reply("221 bye")
                return
            if verb == "DATA":
                self.reply("354 end with .")
                data = b""
                while not data.endswith(b"\r\n.\r\n"):
                    chunk = self.rfile.readline()
                    if not chunk:
                        return
                    data += chunk
                with lock:
                    n = len(os.listdir(os.path.join(base, "mail"))) + 1
                    with open(os.path.join(base, "mail", "%d.eml" % n), "wb") as f:
                        f.write(data[:-5])
                self.reply("250 kept")
            elif verb == "EHLO":
                self.reply("250 localhost")
            else:
                self.reply("250 ok")

socketserver.ThreadingTCPServer.allow_reuse_address = True
servers = [socketserver.ThreadingTCPServer(("127.0.0.1", p), Smtp) for p in (25, 2525)]
files = functools.partial(http.server.SimpleHTTPRequestHandler, directory=os.path.join(base, "files"))
servers.append(http.server.ThreadingHTTPServer(("127.0.0.1", 8081), files))
for s in servers:
    threading.Thread(target=s.serve_forever, daemon=True).start()
auth = DummyAuthorizer()
auth.add_user("<ftp_user>", "<ftp_password>", os.path.join(base, "ftp"), perm="elradfmwMT")
FTPHandler.authorizer = auth
FTPServer(("127.0.0.1", 2121), FTPHandler).serve_forever()
