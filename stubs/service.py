#!/usr/bin/env python3
"""Update and upload service stand-in for DBEncryptTool, on 127.0.0.1 (standard library only).
GET  <base>updatefile/<email>/<serial>/<product>: an UpdateResponse for the newest installer in
     FOLDER/releases (the highest version in its file name, e.g. setup-25.12.0.exe), Status 1; or
     Status 0 with a description when there is none.
POST <base>Add/<version>: a multipart form whose "request" field names Token, SerialNumber and
     FileName; its "file" is stored as FOLDER/uploads/<serial>/<FileName>. Anything else is 400.
Usage: service.py FOLDER PORT [BASE]   (BASE is /es3/es/ by default)"""
import email.parser, email.policy, http.server, json, os, re, sys

FOLDER, PORT = os.path.abspath(sys.argv[1]), int(sys.argv[2])
BASE = sys.argv[3] if len(sys.argv) > 3 else "/es3/es/"


def update(serial):
    releases = os.path.join(FOLDER, "releases")
    found = [(tuple(map(int, m.group(1).split("."))), m.group(1), name)
             for name in (os.listdir(releases) if os.path.isdir(releases) else [])
             for m in [re.search(r"(\d+(?:\.\d+)+)\.exe$", name)] if m]
    if not found:
        return {"Serial": serial, "Status": 0, "ResponseDescription": "No installer is available"}
    _, version, name = max(found)
    return {"Serial": serial, "Status": 1, "Version": version, "ResponseDescription": "Update available",
            "FileUrl": "http://127.0.0.1:%d%sreleases/%s" % (PORT, BASE, name),
            "Length": os.path.getsize(os.path.join(releases, name))}


class Handler(http.server.BaseHTTPRequestHandler):
    def answer(self, status, body=b""):
        self.send_response(status)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        parts = self.path[len(BASE):].split("/")
        if self.path.startswith(BASE) and len(parts) == 4 and parts[0] == "updatefile":
            self.answer(200, json.dumps(update(parts[2])).encode())
        else:
            self.answer(404)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        form = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(
            b"Content-Type: " + self.headers.get("Content-Type", "").encode() + b"\r\n\r\n" + body)
        fields = {part.get_param("name", header="content-disposition"): part.get_payload(decode=True)
                  for part in form.iter_parts()} if form.is_multipart() else {}
        try:
            request = json.loads(fields["request"])
            serial, name = request["SerialNumber"], os.path.basename(request["FileName"])
            if not (self.path.startswith(BASE + "Add/") and request["Token"] and serial and name):
                raise ValueError(self.path)
        except (KeyError, ValueError, TypeError):
            return self.answer(400)
        os.makedirs(os.path.join(FOLDER, "uploads", serial), exist_ok=True)
        with open(os.path.join(FOLDER, "uploads", serial, name), "wb") as stored:
            stored.write(fields.get("file") or b"")
        self.answer(200)


if __name__ == "__main__":
    http.server.ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
