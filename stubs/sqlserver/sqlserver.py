#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, for running DBUtility here (no SQL Server can be had).

It speaks TDS 7.4 on TCP (PRELOGIN without encryption, LOGIN7 with one SQL login, SQL batches,
RPC sp_executesql, transaction-manager requests) and answers the SQL Server Browser request on
UDP for a named instance. Every statement is turned from the T-SQL that DBUtility sends into
SQLite's and run by SQLite. Each database is one SQLite file <name>.mdf in the data folder; all
sessions on one database share one SQLite connection.

  python3 sqlserver.py --data DIR [--port 1433] [--browser-port 1434] [--user sa]
                       [--password PWD] [--database NAME[=schema.sql]] ...
"""
import argparse
import datetime
import decimal
import os
import re
import socket
import socketserver
import sqlite3
import struct
import threading

COLLATION = b"\x09\x04\xd0\x00\x34"
COLLATION_NAME = "SQL_Latin1_General_CP1_CI_AS"
NVARCHAR_MAX_BYTES = 8000

# ---------------------------------------------------------------- value types


INT_FORMATS = {"tinyint": "<B", "smallint": "<h", "int": "<i", "integer": "<i", "bigint": "<q"}


def kind_of_decltype(decl):
    """The TDS kind (bit, an INT_FORMATS name, ("decimal", precision, scale), float, datetime, str)
    of a declared column type, or None."""
    word = re.split(r"[\s(]", decl.strip().lower() + " ")[0]
    if word in INT_FORMATS:
        return word
    if word in ("decimal", "numeric"):
        m = re.search(r"\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\)", decl)
        return ("decimal", int(m.group(1)), int(m.group(2) or 0)) if m else ("decimal", 18, 0)
    for kind, names in (("bit", ("bit",)), ("float", ("float", "real", "money")),
                        ("datetime", ("datetime", "smalldatetime", "date")),
                        ("str", ("nvarchar", "varchar", "nchar", "char", "ntext", "text"))):
        if word in names:
            return kind
    return None


def as_datetime(v):
    if isinstance(v, datetime.datetime):
        return v
    s = str(v).strip().replace("T", " ")
    if s == "":
        return datetime.datetime(1900, 1, 1)
    for fmt in ("%Y-%m-%d %H:%M:%S.%f", "%Y-%m-%d %H:%M:%S", "%Y-%m-%d %H:%M", "%Y-%m-%d", "%Y/%m/%d %H:%M:%S", "%Y/%m/%d"):
        try:
            return datetime.datetime.strptime(s, fmt)
        except ValueError:
            pass
    raise ValueError(s)


CONVERT = {"bit": lambda v: str(v).strip().lower() in ("1", "true"), "float": float,
           "datetime": as_datetime, "str": str}


def convert(kind, v):
    if kind in INT_FORMATS:
        return int(v)
    if isinstance(kind, tuple):
        return int(decimal.Decimal(str(v)).scaleb(kind[2]).to_integral_value(decimal.ROUND_HALF_UP))
    return CONVERT[kind](v)


def decimal_bytes(precision):
    return 4 if precision <= 9 else 8 if precision <= 19 else 12 if precision <= 28 else 16


def ci_as(a, b):
    """COLLATION_NAME as SQLite compares with it: case-insensitive, trailing blanks ignored."""
    a, b = a.rstrip(" ").lower(), b.rstrip(" ").lower()
    return (a > b) - (a < b)


class SqlError(Exception):
    def __init__(self, number, message, state=1, klass=16):
        Exception.__init__(self, message)
        self.number, self.message, self.state, self.klass = number, message, state, klass


def sql_error(exc):
    """SQL Server's number and message for an SQLite error (a SqlError stays as it is)."""
    if isinstance(exc, SqlError):
        return exc
    msg = str(exc)
    m = re.match(r"no such table: (?:\w+\.)?(\S+)", msg)
    if m:
        return SqlError(208, "Invalid object name '%s'." % m.group(1))
    m = re.match(r"(?:no such column|table \S+ has no column named): (\S+)", msg)
    if m:
        return SqlError(207, "Invalid column name '%s'." % m.group(1))
    if msg.startswith("UNIQUE constraint failed"):
        return SqlError(2627, "Violation of PRIMARY KEY constraint. Cannot insert duplicate key. (%s)" % msg, 1, 14)
    m = re.match(r'near "(.*)": syntax error', msg)
    if m:
        return SqlError(102, "Incorrect syntax near '%s'." % m.group(1), 1, 15)
    return SqlError(50000, msg)

# ---------------------------------------------------------------- T-SQL to SQLite


def tokens(sql):
    """Splits sql into (is_literal, text) pieces: string literals (N'' prefix dropped), comments
    dropped, [names] turned into "names"."""
    out, code, i, n = [], [], 0, len(sql)
    while i < n:
        c = sql[i]
        if c == "'" or (c in "Nn" and sql[i + 1:i + 2] == "'" and (i == 0 or not (sql[i - 1].isalnum() or sql[i - 1] == "_"))):
            j = i + 1 if c == "'" else i + 2
            buf = []
            while j < n:
                if sql[j] == "'":
                    if sql[j + 1:j + 2] == "'":
                        buf.append("'")
                        j += 2
                        continue
                    break
                buf.append(sql[j])
                j += 1
            out.append((False, "".join(code)))
            out.append((True, "".join(buf)))
            code, i = [], j + 1
        elif sql.startswith("--", i):
            j = sql.find("\n", i)
            i = n if j < 0 else j
        elif sql.startswith("/*", i):
            j = sql.find("*/", i + 2)
            i = n if j < 0 else j + 2
        elif c == "[":
            j = sql.find("]", i)
            code.append('"%s"' % sql[i + 1:j])
            i = j + 1
        else:
            code.append(c)
            i += 1
    out.append((False, "".join(code)))
    return out


def quote(s):
    return "'" + s.replace("'", "''") + "'"


def join(pieces):
    return "".join(quote(t) if lit else t for lit, t in pieces)


def split_statements(sql):
    """Splits a batch at top-level semicolons. CREATE PROCEDURE takes the rest of its batch."""
    stmts, cur = [], []
    for lit, t in tokens(sql):
        if lit:
            cur.append((True, t))
            continue
        parts = t.split(";")
        for k, part in enumerate(parts):
            if k:
                if re.match(r"\s*create\s+proc", join(cur), re.I):
                    cur.append((False, ";"))
                else:
                    stmts.append(cur)
                    cur = []
            cur.append((False, part))
    stmts.append(cur)
    return [s for s in stmts if join(s).strip()]


TEXT_COLUMN = re.compile(r'(\w"?\s+n?(?:var)?(?:char|text)\b(?:\s*\(\s*\d+\s*\))?)', re.I)
IDENTITY = re.compile(r"\b(\w+)\s+(?:big|small)?int\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)(?:\s+(?:not\s+null|null|primary\s+key))*", re.I)


def translate(pieces, data_dir):
    """The T-SQL of one statement (pieces from tokens) as SQLite SQL."""
    limit = None
    out = []
    create_table = re.match(r"\s*create\s+table\b", join(pieces), re.I)
    for lit, t in pieces:
        if not lit:
            t = re.sub(r"\bgetdate\s*\(\s*\)", "(datetime('now','localtime'))", t, flags=re.I)
            t = re.sub(r"\bisnull\s*\(", "ifnull(", t, flags=re.I)
            t = re.sub(r"\(\s*max\s*\)", "", t, flags=re.I)
            if create_table:
                t = TEXT_COLUMN.sub(r"\1 collate " + COLLATION_NAME, t)
            t = IDENTITY.sub(r"\1 integer primary key autoincrement", t)
            t = re.sub(r"\bmaster\.dbo\.sysfiles\b", lambda m: "(select %s as filename)" % quote(data_dir + "\\master.mdf"), t, flags=re.I)
            if limit is None:
                m = re.search(r"\bselect\s+top\s+(\d+)\s", t, re.I)
                if m:
                    limit = m.group(1)
                    t = t[:m.start()] + "select " + t[m.end():]
        out.append((lit, t))
    sql = join(out).strip()
    sql = re.sub(r"^delete\s+(?!from\b)", "delete from ", sql, flags=re.I)
    if limit is not None:
        sql += " limit " + limit
    return sql


def literal_value(text):
    """A value of an EXEC argument list."""
    text = text.strip()
    if text.lower() == "null":
        return None
    for kind in (int, float):
        try:
            return kind(text)
        except ValueError:
            pass
    return text

# ---------------------------------------------------------------- databases


class Database:
    def __init__(self, path):
        self.conn = sqlite3.connect(path, isolation_level=None, check_same_thread=False)
        self.conn.create_collation(COLLATION_NAME, ci_as)
        self.conn.execute("create table if not exists sys_procedures (name text primary key, params text, body text)")
        self.lock = threading.RLock()
        self.tran_lock = threading.Lock()


class Server:
    def __init__(self, data_dir, user, password):
        self.data_dir, self.user, self.password = os.path.abspath(data_dir), user, password
        self.databases = {}
        self.lock = threading.Lock()
        os.makedirs(self.data_dir, exist_ok=True)
        self.database("master", create=True)

    def file_of(self, name):
        for f in os.listdir(self.data_dir):
            if f.lower() == name.lower() + ".mdf":
                return os.path.join(self.data_dir, f)
        return None

    def database(self, name, create=False):
        with self.lock:
            key = name.lower()
            if key not in self.databases:
                path = self.file_of(name)
                if path is None:
                    if not create:
                        return None
                    path = os.path.join(self.data_dir, name + ".mdf")
                self.databases[key] = Database(path)
            return self.databases[key]

# ---------------------------------------------------------------- TDS encoding


def b_varchar(s):
    d = s.encode("utf-16-le")
    return bytes([len(s)]) + d


def us_varchar(s):
    return struct.pack("<H", len(s)) + s.encode("utf-16-le")


def envchange(kind, new, old):
    body = bytes([kind]) + new + old
    return b"\xe3" + struct.pack("<H", len(body)) + body


def done(status, count=0, command=0xC1):
    """DONE token; the client counts rows only for a command other than SELECT (0xC1)."""
    return b"\xfd" + struct.pack("<HHQ", status, command, count)


def error_token(err, server_name="SQLSTANDIN"):
    body = struct.pack("<iBB", err.number, err.state, err.klass) + us_varchar(err.message) + b_varchar(server_name) + b_varchar("") + struct.pack("<i", 1)
    return b"\xaa" + struct.pack("<H", len(body)) + body


def column_kind(values):
    """The TDS kind of a result column with no declared type, from its values."""
    kinds = set()
    for v in values:
        if isinstance(v, int):
            kinds.add("bigint")
        elif isinstance(v, float):
            kinds.add("float")
        elif v is not None:
            kinds.add("str")
    if len(kinds) == 1:
        return kinds.pop()
    return "float" if kinds == {"bigint", "float"} else "str"


def encode_value(kind, v):
    try:
        v = None if v is None else convert(kind, v)
    except (ValueError, ArithmeticError):
        v = None
    if v is None:
        return b"\xff\xff" if kind == "str" else b"\x00"
    if kind == "bit":
        return b"\x01" + bytes([1 if v else 0])
    if kind in INT_FORMATS:
        return bytes([struct.calcsize(INT_FORMATS[kind])]) + struct.pack(INT_FORMATS[kind], v)
    if isinstance(kind, tuple):
        n = decimal_bytes(kind[1])
        return bytes([1 + n, 1 if v >= 0 else 0]) + abs(v).to_bytes(n, "little")
    if kind == "float":
        return b"\x08" + struct.pack("<d", float(v))
    if kind == "datetime":
        delta = v - datetime.datetime(1900, 1, 1)
        ticks = round((v - v.replace(hour=0, minute=0, second=0, microsecond=0)).total_seconds() * 300)
        return b"\x08" + struct.pack("<iI", delta.days, ticks)
    d = (v if isinstance(v, str) else str(v)).encode("utf-16-le")[:NVARCHAR_MAX_BYTES]
    return struct.pack("<H", len(d)) + d


TYPE_INFO = {"bit": b"\x68\x01", "float": b"\x6d\x08", "datetime": b"\x6f\x08",
             "str": b"\xe7" + struct.pack("<H", NVARCHAR_MAX_BYTES) + COLLATION}


def type_info(kind):
    if kind in INT_FORMATS:
        return b"\x26" + bytes([struct.calcsize(INT_FORMATS[kind])])
    if isinstance(kind, tuple):
        return b"\x6a" + bytes([1 + decimal_bytes(kind[1]), kind[1], kind[2]])
    return TYPE_INFO[kind]


def result_set(names, rows, decltypes):
    """COLMETADATA and ROW tokens; a column takes the declared type of its table's column of that name."""
    kinds = [kind_of_decltype(decltypes.get(name.lower(), "")) or column_kind([r[i] for r in rows]) for i, name in enumerate(names)]
    out = [b"\x81", struct.pack("<H", len(names))]
    for name, kind in zip(names, kinds):
        out.append(struct.pack("<IH", 0, 0x0001) + type_info(kind) + b_varchar(name))
    for r in rows:
        out.append(b"\xd1")
        out.extend(encode_value(k, v) for k, v in zip(kinds, r))
    return b"".join(out)

# ---------------------------------------------------------------- TDS decoding


class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        b = self.data[self.pos:self.pos + n]
        self.pos += n
        return b

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def ucs2(self, chars):
        return self.take(chars * 2).decode("utf-16-le")

    def skip_all_headers(self):
        total = struct.unpack("<I", self.data[self.pos:self.pos + 4])[0]
        self.pos += total

    def param_value(self):
        """TYPE_INFO then value of one RPC parameter."""
        t = self.unpack("B")
        if t in (0x26, 0x68, 0x6D, 0x6F):
            self.take(1)
            n = self.unpack("B")
            if n == 0:
                return None
            raw = self.take(n)
            if t == 0x26:
                return int.from_bytes(raw, "little", signed=True)
            if t == 0x68:
                return raw[0]
            if t == 0x6D:
                return struct.unpack("<d" if n == 8 else "<f", raw)[0]
            days, ticks = struct.unpack("<iI", raw) if n == 8 else struct.unpack("<HH", raw)
            if n == 4:
                ticks *= 18000
            v = datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, milliseconds=ticks * 10 / 3)
            return v.strftime("%Y-%m-%d %H:%M:%S")
        if t in (0x6A, 0x6C):
            self.take(1)
            scale = self.take(2)[1]
            n = self.unpack("B")
            if n == 0:
                return None
            raw = self.take(n)
            v = int.from_bytes(raw[1:], "little") / (10 ** scale)
            return v if raw[0] else -v
        if t in (0xE7, 0xA7, 0xEF, 0xAF, 0xA5, 0xAD):
            maxlen = self.unpack("<H")
            if t != 0xA5 and t != 0xAD:
                self.take(5)
            if maxlen == 0xFFFF:
                total = self.unpack("<Q")
                if total == 0xFFFFFFFFFFFFFFFF:
                    return None
                raw = b""
                while True:
                    n = self.unpack("<I")
                    if n == 0:
                        break
                    raw += self.take(n)
            else:
                n = self.unpack("<H")
                if n == 0xFFFF:
                    return None
                raw = self.take(n)
            if t in (0xE7, 0xEF):
                return raw.decode("utf-16-le")
            return raw if t in (0xA5, 0xAD) else raw.decode("latin-1")
        if t in (0x63, 0x23):
            self.take(4 + 5)
            n = self.unpack("<i")
            if n < 0:
                return None
            raw = self.take(n)
            return raw.decode("utf-16-le") if t == 0x63 else raw.decode("latin-1")
        raise SqlError(8016, "The incoming request has a parameter of type 0x%02X that the stand-in does not take." % t)

# ---------------------------------------------------------------- sessions


class Session(socketserver.BaseRequestHandler):
    server_state = None  # set at start

    def setup(self):
        self.state = Session.server_state
        self.db = None
        self.in_tran = False
        self.packet_size = 4096
        self.next_tran = 1

    def recv_exact(self, n):
        buf = b""
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                raise ConnectionError
            buf += chunk
        return buf

    def recv_message(self):
        data, status, kind = b"", 0, None
        while True:
            head = self.recv_exact(8)
            kind, st, length = head[0], head[1], struct.unpack(">H", head[2:4])[0]
            status |= st
            data += self.recv_exact(length - 8)
            if st & 0x01:
                return kind, status, data

    def send_message(self, data, kind=0x04):
        size = self.packet_size - 8
        chunks = [data[i:i + size] for i in range(0, len(data), size)] or [b""]
        for k, chunk in enumerate(chunks):
            last = k == len(chunks) - 1
            self.request.sendall(struct.pack(">BBHHBB", kind, 1 if last else 0, len(chunk) + 8, 0, (k + 1) % 256, 0) + chunk)

    def handle(self):
        try:
            while True:
                kind, status, data = self.recv_message()
                if kind == 0x12:
                    self.prelogin()
                elif kind == 0x10:
                    if not self.login(data):
                        return
                elif kind == 0x06:
                    self.send_message(done(0x0020))
                else:
                    if status & 0x18:
                        self.end_tran("rollback")  # a pooled connection's reset
                    if kind == 0x01:
                        r = Reader(data)
                        r.skip_all_headers()
                        self.send_message(self.run_batch(r.ucs2((len(data) - r.pos) // 2), {}))
                    elif kind == 0x03:
                        self.send_message(self.rpc(data))
                    elif kind == 0x0E:
                        self.send_message(self.transaction(data))
        except (ConnectionError, OSError):
            pass
        finally:
            self.end_tran("rollback")

    # -- login
    def prelogin(self):
        options = [(0x00, bytes([15, 0]) + struct.pack(">HH", 2000, 0)), (0x01, b"\x02"), (0x02, b"\x00"),
                   (0x03, b""), (0x04, b"\x00")]
        head_len = 5 * len(options) + 1
        head, body = b"", b""
        for token, value in options:
            head += struct.pack(">BHH", token, head_len + len(body), len(value))
            body += value
        self.send_message(head + b"\xff" + body)

    def login(self, data):
        self.packet_size = struct.unpack("<I", data[8:12])[0] or 4096
        option_flags2 = data[25]

        def field(at):
            off, n = struct.unpack("<HH", data[at:at + 4])
            return data[off:off + n * 2]
        user = field(40).decode("utf-16-le")
        pwd = bytes((((b ^ 0xA5) & 0x0F) << 4) | ((b ^ 0xA5) >> 4) for b in field(44)).decode("utf-16-le")
        database = field(68).decode("utf-16-le") or "master"
        if option_flags2 & 0x80 or user.lower() != self.state.user.lower() or pwd != self.state.password:
            self.send_message(error_token(SqlError(18456, "Login failed for user '%s'." % user, 1, 14)) + done(0x0002))
            return False
        attach = re.split(r"[\\/]", field(82).decode("utf-16-le"))[-1]
        held = attach and self.state.file_of(database)
        if held and os.path.basename(held).lower() != attach.lower():
            self.send_message(error_token(SqlError(1801, "Database '%s' already exists. Choose a different database name." % database, 1, 16))
                              + done(0x0002))
            return False
        db = self.state.database(database)
        if db is None:
            self.send_message(error_token(SqlError(4060, 'Cannot open database "%s" requested by the login. The login failed.' % database, 1, 11))
                              + error_token(SqlError(18456, "Login failed for user '%s'." % user, 1, 14)) + done(0x0002))
            return False
        self.db = db
        ack = b"\x01" + b"\x74\x00\x00\x04" + b_varchar("Microsoft SQL Server") + bytes([15, 0, 7, 208])
        self.send_message(envchange(1, b_varchar(database), b_varchar("master"))
                          + envchange(7, bytes([5]) + COLLATION, b"\x00")
                          + b"\xad" + struct.pack("<H", len(ack)) + ack
                          + envchange(4, b_varchar(str(self.packet_size)), b_varchar("4096"))
                          + done(0))
        return True

    # -- transactions
    def begin_tran(self):
        if not self.db.tran_lock.acquire(timeout=30):
            raise SqlError(1222, "Lock request time out period exceeded.")
        with self.db.lock:
            self.db.conn.execute("begin")
        self.in_tran = True

    def end_tran(self, verb):
        if self.in_tran:
            self.in_tran = False
            try:
                with self.db.lock:
                    self.db.conn.execute(verb)
            finally:
                self.db.tran_lock.release()

    def transaction(self, data):
        r = Reader(data)
        r.skip_all_headers()
        request = r.unpack("<H")
        try:
            if request == 5:
                self.begin_tran()
                desc = struct.pack("<Q", self.next_tran)
                self.next_tran += 1
                return envchange(8, b"\x08" + desc, b"\x00") + done(0)
            if request in (7, 8):
                self.end_tran("commit" if request == 7 else "rollback")
                return envchange(9 if request == 7 else 10, b"\x00", b"\x08" + struct.pack("<Q", self.next_tran - 1)) + done(0)
            return done(0)
        except (SqlError, sqlite3.Error) as e:
            return error_token(sql_error(e)) + done(0x0002)

    # -- RPC
    def rpc(self, data):
        r = Reader(data)
        r.skip_all_headers()
        n = r.unpack("<H")
        proc = {10: "sp_executesql"}.get(r.unpack("<H"), "") if n == 0xFFFF else r.ucs2(n)
        r.take(2)
        params = []
        try:
            while r.pos < len(data):
                name = r.ucs2(r.unpack("B"))
                r.take(1)
                params.append((name, r.param_value()))
            if proc.lower() != "sp_executesql":
                raise SqlError(2812, "Could not find stored procedure '%s'." % proc)
            return self.run_batch(params[0][1], {k.lstrip("@"): v for k, v in params[2:]})
        except SqlError as e:
            return error_token(e) + done(0x0002)

    # -- statements
    def run_batch(self, sql, params):
        """Runs every statement of the batch; results as TDS tokens ending in a final DONE."""
        out = []
        try:
            for stmt in split_statements(sql):
                for names, rows, count, decltypes in self.run_statement(stmt, params):
                    if names is not None:
                        out.append(result_set(names, rows, decltypes))
                    out.append(done(0x0011, count, 0xC1 if names is not None else 0xC3))
        except Exception as e:
            out.append(error_token(sql_error(e)))
            out.append(done(0x0002))
            return b"".join(out)
        if not out:
            out.append(done(0))
        else:
            last = out[-1]
            out[-1] = last[:1] + struct.pack("<H", struct.unpack("<H", last[1:3])[0] & ~0x0001) + last[3:]
        return b"".join(out)

    def run_statement(self, pieces, params):
        text = join(pieces).strip()
        m = re.match(r"create\s+proc(?:edure)?\s+(\w+)\s*(.*?)\s+as\s+(.*)$", text, re.I | re.S)
        if m:
            names = re.findall(r"@(\w+)", m.group(2))
            with self.db.lock:
                self.db.conn.execute("insert or replace into sys_procedures (name, params, body) values (?, ?, ?)",
                                     (m.group(1).lower(), ",".join(names), m.group(3)))
            return [(None, None, 0, None)]
        m = re.match(r"exec(?:ute)?\s+(\w+)(.*)$", text, re.I | re.S)
        if m:
            args, arg = [], []
            for lit, t in tokens(m.group(2)):
                if lit:
                    arg.append(t)
                    continue
                pieces = t.split(",")
                for k, part in enumerate(pieces):
                    if k:
                        args.append(arg)
                        arg = []
                    if part.strip():
                        arg.append(literal_value(part))
            if arg or args:
                args.append(arg)
            values = [a[0] if a else None for a in args]
            return self.call_procedure(m.group(1), values)
        sql = translate(pieces, self.state.data_dir)
        used = {k: v for k, v in params.items() if re.search(r"@" + re.escape(k) + r"\b", sql, re.I)}
        with self.db.lock:
            cur = self.db.conn.execute(sql, used)
            if cur.description is not None:
                names = [d[0] for d in cur.description]
                rows = cur.fetchall()
                decltypes = {}
                for table in re.findall(r"\b(?:from|join)\s+\"?(\w+)", sql, re.I):
                    for column in self.db.conn.execute('pragma table_info("%s")' % table):
                        decltypes.setdefault(column[1].lower(), column[2])
                return [(names, rows, len(rows), decltypes)]
            return [(None, None, max(cur.rowcount, 0), None)]

    def call_procedure(self, name, values):
        with self.db.lock:
            row = self.db.conn.execute("select params, body from sys_procedures where name = ?", (name.lower(),)).fetchone()
        if row is None:
            raise SqlError(2812, "Could not find stored procedure '%s'." % name)
        names = [p for p in row[0].split(",") if p]
        params = {p: values[i] if i < len(values) else None for i, p in enumerate(names)}
        body = re.sub(r"^\s*begin\b(.*)\bend\s*;?\s*$", r"\1", row[1], flags=re.I | re.S)
        results = []
        for stmt in split_statements(body):
            results.extend(self.run_statement(stmt, params))
        return results

# ---------------------------------------------------------------- browser and start


class Browser(socketserver.BaseRequestHandler):
    tcp_port = 1433

    def handle(self):
        data, sock = self.request
        if data[:1] in (b"\x03", b"\x04"):
            instance = data[1:].split(b"\x00")[0].decode("latin-1") or "SQLEXPRESS"
            text = ("ServerName;%s;InstanceName;%s;IsClustered;No;Version;15.0.2000.5;tcp;%d;;"
                    % (socket.gethostname(), instance.upper(), Browser.tcp_port)).encode("ascii")
            sock.sendto(b"\x05" + struct.pack("<H", len(text)) + text, self.client_address)


class ThreadingTCP(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def apply_schema(server, name, path):
    db = server.database(name, create=True)
    with open(path, encoding="utf-8") as f:
        batches = re.split(r"^\s*GO\s*$", f.read(), flags=re.I | re.M)
    session = Session.__new__(Session)
    session.state, session.db = server, db
    for batch in batches:
        for stmt in split_statements(batch):
            session.run_statement(stmt, {})


def main():
    ap = argparse.ArgumentParser(description="SQL Server stand-in over SQLite")
    ap.add_argument("--data", required=True, help="folder of the <name>.mdf database files")
    ap.add_argument("--host", default="127.0.0.1")
    ap.add_argument("--port", type=int, default=1433)
    ap.add_argument("--browser-port", type=int, default=1434)
    ap.add_argument("--user", default="sa")
    ap.add_argument("--password", default="")
    ap.add_argument("--database", action="append", default=[], help="NAME or NAME=schema.sql, made when missing")
    args = ap.parse_args()
    server = Server(args.data, args.user, args.password)
    for spec in args.database:
        name, _, schema = spec.partition("=")
        if server.file_of(name) is None and schema:
            apply_schema(server, name, schema)
        server.database(name, create=True)
    Session.server_state = server
    Browser.tcp_port = args.port
    browser = socketserver.ThreadingUDPServer((args.host, args.browser_port), Browser)
    threading.Thread(target=browser.serve_forever, daemon=True).start()
    tcp = ThreadingTCP((args.host, args.port), Session)
    print("SQL Server stand-in on %s:%d, data in %s" % (args.host, args.port, server.data_dir), flush=True)
    tcp.serve_forever()


if __name__ == "__main__":
    main()
