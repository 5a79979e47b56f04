#!/usr/bin/env python3
"""SQL Server stand-in for DBEncryptTool: speaks TDS 7.4 on 127.0.0.1, without TLS, and answers only
the statements that DatabaseManager sends. Each database is a <name>.mdf file in the data folder; the
DbDefence encryptor stand-in (stubs/dbencrypt) leaves <name>_key there, which opens that database's
key. It takes one SQL login, sa, with the password given (StandIn#1 by default). Anything else,
or a database or key that does not fit, is an SQL error.
Usage: sqlserver.py DATA_FOLDER [PORT [PASSWORD]]   (port 1433 by default)"""
import hashlib, os, shutil, socketserver, struct, sys

DATA = os.path.abspath(sys.argv[1])
PASSWORD = sys.argv[3] if len(sys.argv) > 3 else "StandIn#1"
COLLATION = bytes.fromhex("0904d00034")
LIST = "SELECT name FROM sys.databases WHERE database_id > 4"
DATA_PATH = "SELECT CONVERT(nvarchar(4000), SERVERPROPERTY('InstanceDefaultDataPath'))"
CHECK = "DBCC CHECKDB (@database)"
BACKUP = "BACKUP DATABASE @database TO DISK = @disk"
OPEN_KEY = "OPEN SYMMETRIC KEY @database DECRYPTION BY PASSWORD = @password"


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def done(status=0, rows=0):
    return struct.pack("<BHHQ", 0xFD, status | (0x10 if rows else 0), 0xC1 if rows else 0, rows)


def error(message):
    body = struct.pack("<iBBH", 50000, 1, 16, len(message)) + message.encode("utf-16-le")
    body += b_varchar("STANDIN") + b_varchar("") + struct.pack("<i", 1)
    return struct.pack("<BH", 0xAA, len(body)) + body + done(2)


def rows(values):
    result = struct.pack("<BHIHBH", 0x81, 1, 0, 1, 0xE7, 8000) + COLLATION + b_varchar("name")
    for value in values:
        data = value.encode("utf-16-le")
        result += b"\xd1" + struct.pack("<H", len(data)) + data
    return result + done(rows=len(values))


def prelogin():
    options = [(0, bytes([16, 0, 0, 0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
    head, data = b"", b""
    for token, value in options:
        head += struct.pack(">BHH", token, 5 * len(options) + 1 + len(data), len(value))
        data += value
    return head + b"\xff" + data


def login_fits(payload):
    def field(offset):
        start, count = struct.unpack_from("<HH", payload, offset)
        return payload[start:start + 2 * count]
    password = bytes(((b ^ 0xA5) & 0x0F) << 4 | (b ^ 0xA5) >> 4 for b in field(44))
    return field(40).decode("utf-16-le") == "sa" and password.decode("utf-16-le") == PASSWORD


def login():
    ack = b"\x01" + bytes.fromhex("74000004") + b_varchar("Microsoft SQL Server") + bytes([16, 0, 0, 0])
    return (struct.pack("<BHBB", 0xE3, 8, 7, 5) + COLLATION + b"\x00"
            + struct.pack("<BH", 0xAD, len(ack)) + ack + done())


def rpc_parameters(data, pos):
    """The statement and the named values of an sp_executesql call; only NVARCHAR is sent."""
    if data[pos:pos + 4] != b"\xff\xff\x0a\x00":
        raise ValueError("only sp_executesql is served")
    pos += 6
    values = []
    while pos < len(data):
        name = data[pos + 1:pos + 1 + 2 * data[pos]].decode("utf-16-le")
        pos += 2 + 2 * data[pos]
        if data[pos] != 0xE7:
            raise ValueError("only NVARCHAR parameters are served")
        length = struct.unpack_from("<H", data, pos + 8)[0]
        pos += 10
        values.append((name, None if length == 0xFFFF else data[pos:pos + length].decode("utf-16-le")))
        pos += 0 if length == 0xFFFF else length
    return values[0][1], dict(values[2:])


def key_opens(database, password):
    path = os.path.join(DATA, database + "_key")
    if not os.path.isfile(path):
        return False
    with open(path) as key:
        lines = dict(line.strip().split("=", 1) for line in key if "=" in line)
    return lines.get("key") == hashlib.sha256(password.encode()).hexdigest()


def execute(text, values):
    if text == LIST:
        return rows(sorted(name[:-4] for name in os.listdir(DATA) if name.endswith(".mdf")))
    if text == DATA_PATH:
        return rows([DATA + os.sep])
    if text not in (CHECK, BACKUP, OPEN_KEY):
        return error("Statement not supported: " + text)
    database = values.get("@database") or ""
    mdf = os.path.join(DATA, database + ".mdf")
    if not os.path.isfile(mdf):
        return error("Database '%s' does not exist." % database)
    if text == BACKUP:
        shutil.copyfile(mdf, os.path.join(DATA, values.get("@disk") or ""))
    if text == OPEN_KEY and not key_opens(database, values.get("@password") or ""):
        return error("The key of database '%s' does not open with this password." % database)
    return done()


class Session(socketserver.BaseRequestHandler):
    def read(self, size):
        data = b""
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def message(self):
        kind, payload, status = None, b"", 0
        while not status & 1:
            kind, status, length = struct.unpack(">BBH", self.read(4))
            self.read(4)
            payload += self.read(length - 8)
        return kind, payload

    def send(self, payload):
        for start in range(0, max(len(payload), 1), 4088):
            part = payload[start:start + 4088]
            last = 1 if start + 4088 >= len(payload) else 0
            self.request.sendall(struct.pack(">BBHHBB", 4, last, len(part) + 8, 0, 1, 0) + part)

    def handle(self):
        try:
            while True:
                kind, payload = self.message()
                if kind == 0x12:
                    self.send(prelogin())
                elif kind == 0x10:
                    self.send(login() if login_fits(payload) else error("Login failed for user."))
                elif kind in (1, 3):
                    pos = struct.unpack_from("<I", payload)[0]
                    try:
                        if kind == 1:
                            text, values = payload[pos:].decode("utf-16-le"), {}
                        else:
                            text, values = rpc_parameters(payload, pos)
                        self.send(execute(text.strip(), values))
                    except (ValueError, OSError) as failure:
                        self.send(error(str(failure)))
        except (EOFError, ConnectionError):
            pass


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


if __name__ == "__main__":
    with Server(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 1433), Session) as server:
        server.serve_forever()
