#!/usr/bin/env python3
# Stand-in for Microsoft SQL Server (stubs/sqlserver), not SQL Server itself: speaks the part of
# TDS 7.4 that System.Data.SqlClient uses (PRELOGIN without TLS, LOGIN7 with SQL login, SQL batch,
# RPC sp_executesql, transaction-manager requests) and runs the T-SQL on SQLite, one file per
# database in the data folder. Python 3 standard library only; listens on 127.0.0.1.
#   python3 stubs/sqlserver/sqlserver.py --port 1433 --data DIR --user sa --password PW
import argparse, datetime, os, re, socketserver, sqlite3, struct, uuid

VERSION_TEXT = 'SQL Server stand-in (stubs/sqlserver) on SQLite ' + sqlite3.sqlite_version
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS
EPOCH = datetime.datetime(1900, 1, 1)


class Small(int):
    pass


class Bit(int):
    pass


sqlite3.register_converter('uniqueidentifier', lambda b: uuid.UUID(b.decode()))
sqlite3.register_converter('smallint', lambda b: Small(int(b)))
sqlite3.register_converter('bit', lambda b: Bit(int(b)))
sqlite3.register_converter('datetime', lambda b: datetime.datetime.fromisoformat(b.decode()))


class SqlError(Exception):
    def __init__(self, text, number=50000, cls=16):
        super().__init__(text)
        self.number, self.cls = number, cls


# ---------------------------------------------------------------- token writers

def utf16(s):
    return s.encode('utf-16-le')


def b_varchar(s):
    b = utf16(s)
    return bytes([len(b) // 2]) + b


def us_varchar(s):
    b = utf16(s)
    return struct.pack('<H', len(b) // 2) + b


def envchange(kind, new=b'\x00', old=b'\x00'):
    body = bytes([kind]) + new + old
    return b'\xe3' + struct.pack('<H', len(body)) + body


def done(status=0, count=0, token=0xFD):
    return struct.pack('<BHHQ', token, status, 0, count)


def message(token, number, cls, text, server='stand-in'):
    body = struct.pack('<iBB', number, 1, cls) + us_varchar(text) + b_varchar(server) + b_varchar('') + struct.pack('<i', 1)
    return bytes([token]) + struct.pack('<H', len(body)) + body


def plp(b):
    if b is None:
        return b'\xff' * 8
    return struct.pack('<Q', len(b)) + (struct.pack('<I', len(b)) + b if b else b'') + b'\x00' * 4


def to_datetime_text(dt):
    return dt.strftime('%Y-%m-%d %H:%M:%S.') + '%03d' % (dt.microsecond // 1000)


# column kinds: type info for COLMETADATA, and the writer of one value
KINDS = {
    'guid': (b'\x24\x10', lambda v: b'\x10' + uuid.UUID(str(v)).bytes_le),
    'small': (b'\x26\x02', lambda v: b'\x02' + struct.pack('<h', int(v))),
    'int': (b'\x26\x04', lambda v: b'\x04' + struct.pack('<i', int(v))),
    'bigint': (b'\x26\x08', lambda v: b'\x08' + struct.pack('<q', int(v))),
    'bit': (b'\x68\x01', lambda v: b'\x01' + bytes([1 if v else 0])),
    'float': (b'\x6d\x08', lambda v: b'\x08' + struct.pack('<d', float(v))),
    'datetime': (b'\x6f\x08', lambda v: b'\x08' + struct.pack('<iI', (v - EPOCH).days,
                 round(((v - EPOCH).seconds + v.microsecond / 1e6) * 300))),
    'str': (b'\xe7\xff\xff' + COLLATION, lambda v: plp(utf16(v if isinstance(v, str) else str(v).upper()))),
    'bytes': (b'\xa5\xff\xff', lambda v: plp(bytes(v))),
}
NULLS = {'str': plp(None), 'bytes': plp(None)}


def kind_of(v):
    if isinstance(v, uuid.UUID):
        return 'guid'
    if isinstance(v, (Small, Bit)):
        return 'small' if isinstance(v, Small) else 'bit'
    if isinstance(v, int):
        return 'int' if -2 ** 31 <= v < 2 ** 31 else 'bigint'
    if isinstance(v, float):
        return 'float'
    if isinstance(v, datetime.datetime):
        return 'datetime'
    if isinstance(v, (bytes, memoryview)):
        return 'bytes'
    return 'str'


def result_set(names, rows):
    kinds = []
    for i in range(len(names)):
        values = [r[i] for r in rows if r[i] is not None]
        kinds.append(kind_of(values[0]) if values else 'str')
        if any(kind_of(v) not in (kinds[-1], 'int') for v in values):
            kinds[-1] = 'str'
    out = bytearray(b'\x81' + struct.pack('<H', len(names)))
    for name, kind in zip(names, kinds):
        out += struct.pack('<IH', 0, 1) + KINDS[kind][0] + b_varchar(name)
    for r in rows:
        out += b'\xd1'
        for v, kind in zip(r, kinds):
            out += NULLS.get(kind, b'\x00') if v is None else KINDS[kind][1](v)
    return bytes(out)


# ---------------------------------------------------------------- request readers

def read_param(p, pos):
    n = p[pos]
    name = p[pos + 1:pos + 1 + 2 * n].decode('utf-16-le')
    pos += 1 + 2 * n + 1  # name, status flags
    t = p[pos]
    pos += 1
    if t in (0x26, 0x68, 0x6d, 0x6f, 0x24, 0x6a, 0x6c, 0x6e):
        pos += 1 + (2 if t in (0x6a, 0x6c) else 0)
        n = p[pos]
        data = p[pos + 1:pos + 1 + n] if n else None
        pos += 1 + n
    elif t in (0xe7, 0xef, 0xa7, 0xaf, 0xa5, 0xad):
        maxlen = struct.unpack_from('<H', p, pos)[0]
        pos += 2 + (5 if t in (0xe7, 0xef, 0xa7, 0xaf) else 0)
        if maxlen == 0xFFFF:
            total = struct.unpack_from('<Q', p, pos)[0]
            pos += 8
            data = None if total == 0xFFFFFFFFFFFFFFFF else b''
            while data is not None:
                n = struct.unpack_from('<I', p, pos)[0]
                pos += 4
                if n == 0:
                    break
                data += p[pos:pos + n]
                pos += n
        else:
            n = struct.unpack_from('<H', p, pos)[0]
            data = None if n == 0xFFFF else p[pos + 2:pos + 2 + n]
            pos += 2 + (0 if n == 0xFFFF else n)
    elif t in (0x22, 0x23, 0x63):
        pos += 4 + (5 if t != 0x22 else 0)
        n = struct.unpack_from('<I', p, pos)[0]
        data = None if n == 0xFFFFFFFF else p[pos + 4:pos + 4 + n]
        pos += 4 + (0 if data is None else n)
    else:
        raise SqlError('Parameter type 0x%02x is not supported by the stand-in' % t)
    return name, decode_value(t, data), pos


def decode_value(t, data):
    if data is None:
        return None
    if t in (0xe7, 0xef, 0x63):
        return data.decode('utf-16-le')
    if t in (0xa7, 0xaf, 0x23):
        return data.decode('cp1252')
    if t in (0x26, 0x68):
        return int.from_bytes(data, 'little', signed=t == 0x26)
    if t == 0x6d:
        return struct.unpack('<d' if len(data) == 8 else '<f', data)[0]
    if t == 0x24:
        return str(uuid.UUID(bytes_le=bytes(data))).upper()
    if t == 0x6f:
        days, ticks = struct.unpack('<iI', data)
        return to_datetime_text(EPOCH + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3)))
    if t in (0x6a, 0x6c, 0x6e):
        raise SqlError('Decimal and money parameters are not supported by the stand-in')
    return bytes(data)


def skip_headers(p):
    return struct.unpack_from('<I', p, 0)[0] if len(p) >= 4 else 0


# ---------------------------------------------------------------- T-SQL to SQLite

TOKEN = re.compile(r"(?P<s>[Nn]?'(?:[^']|'')*')|(?P<b>\[[^\]]*\])|(?P<w>@@\w+|@?\w+)|(?P<sp>\s+)"
                   r"|(?P<c>--[^\n]*|/\*.*?\*/)|(?P<o>.)", re.S)
STARTERS = {'insert', 'update', 'delete', 'create', 'drop', 'alter', 'print', 'use', 'select',
            'begin', 'commit', 'rollback', 'set', 'declare'}
TEXT_TYPES = {'nvarchar', 'varchar', 'nchar', 'char', 'ntext', 'text', 'uniqueidentifier'}


def tokens(sql):
    out = []
    for m in TOKEN.finditer(sql):
        kind = m.lastgroup
        text = m.group()
        if kind == 'c':
            kind, text = 'sp', ' '
        elif kind == 's' and text[0] in 'Nn':
            text = text[1:]
        out.append((kind, text))
    return out


def statements(sql):
    """Splits a batch on ';' and on lines that begin a new statement, outside parentheses."""
    result, current, depth, newline = [], [], 0, True
    for kind, text in tokens(sql):
        if kind == 'o' and text == ';' and depth == 0:
            result.append(current)
            current = []
            continue
        if kind == 'w' and depth == 0 and newline and text.lower() in STARTERS and words(current):
            first = words(current)[0]
            if not (text.lower() == 'select' and first in ('insert', 'create')):
                result.append(current)
                current = []
        depth += (text == '(') - (text == ')') if kind == 'o' else 0
        if kind == 'sp':
            newline = '\n' in text or (newline and not current)
        else:
            newline = False
        current.append((kind, text))
    result.append(current)
    return [s for s in result if words(s)]


def words(toks):
    return [t.lower() for k, t in toks if k == 'w']


def next_index(toks, i):
    i += 1
    while i < len(toks) and toks[i][0] == 'sp':
        i += 1
    return i


def closing(toks, i):
    depth = 0
    for j in range(i, len(toks)):
        if toks[j] == ('o', '('):
            depth += 1
        elif toks[j] == ('o', ')'):
            depth -= 1
            if depth == 0:
                return j
    raise SqlError('Incorrect syntax: missing )')


def translate(toks, ddl=False):
    out, i = [], 0
    while i < len(toks):
        kind, text = toks[i]
        low = text.lower()
        j = next_index(toks, i)
        if kind == 'w' and low == '@@version':
            out.append("'" + VERSION_TEXT + "'")
        elif kind == 'w' and low == 'convert' and j < len(toks) and toks[j] == ('o', '('):
            end = closing(toks, j)
            depth, comma = 0, end
            for k in range(j, end):
                depth += (toks[k] == ('o', '(')) - (toks[k] == ('o', ')'))
                if depth == 1 and toks[k] == ('o', ','):
                    comma = k
                    break
            target = words(toks[j + 1:comma])[0]
            affinity = 'TEXT' if target in TEXT_TYPES else 'INTEGER' if 'int' in target or target == 'bit' else 'REAL'
            out.append('CAST(' + translate(toks[comma + 1:end]) + ' AS ' + affinity + ')')
            i = end
        elif kind == 'o' and text == '+' and (prev_kind(out) == 's' or (j < len(toks) and (
                toks[j][0] == 's' or toks[j][1].lower() in ('convert', 'cast')))):
            out.append('||')
        elif ddl and kind == 'w' and low in TEXT_TYPES:
            if j < len(toks) and toks[j] == ('o', '('):
                end = closing(toks, j)
                size = ''.join(t for k, t in toks[j:end + 1] if k != 'sp')
                text += '' if size.lower() == '(max)' else size
                i = end
            out.append(text + ' COLLATE NOCASE')
        else:
            out.append(text)
        i += 1
    return ''.join(out)


def prev_kind(out):
    for text in reversed(out):
        if text.strip():
            return 's' if text.endswith("'") else 'x'
    return 'x'


# ---------------------------------------------------------------- databases

class Server:
    def __init__(self, data, user, password):
        self.data, self.user, self.password = data, user, password
        os.makedirs(data, exist_ok=True)
        master = self.open('master')
        master.execute('CREATE TABLE IF NOT EXISTS sysdatabases (name nvarchar(128) COLLATE NOCASE PRIMARY KEY, '
                       'crdate datetime)')
        master.execute("INSERT OR IGNORE INTO sysdatabases VALUES ('master', ?)", (to_datetime_text(datetime.datetime.now()),))
        master.close()

    def path(self, name):
        return os.path.join(self.data, re.sub(r'[^\w.-]', '_', name.lower()) + '.sqlite')

    def exists(self, name):
        return os.path.exists(self.path(name))

    def open(self, name):
        db = sqlite3.connect(self.path(name), timeout=60, detect_types=sqlite3.PARSE_DECLTYPES,
                             isolation_level=None, check_same_thread=False)
        db.execute('PRAGMA journal_mode=WAL')
        db.create_function('NEWID', 0, lambda: str(uuid.uuid4()).upper())
        db.create_function('GETDATE', 0, lambda: to_datetime_text(datetime.datetime.now()))
        db.create_function('OBJECT_ID', 1, lambda n: n.strip('[]').lower() if n else None)
        db.execute('CREATE TEMP VIEW syscolumns AS SELECT lower(m.name) AS id, p.name COLLATE NOCASE AS name '
                   "FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table'")
        return db


class Session(socketserver.BaseRequestHandler):
    server_state = None

    def setup(self):
        self.size, self.db, self.dbname, self.login_db, self.tran = 4096, None, None, None, 0
        self.state = type(self).server_state

    # packets
    def recv(self, n):
        buf = b''
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                raise EOFError
            buf += chunk
        return buf

    def read_message(self):
        payload, first = b'', None
        while True:
            typ, status, length = struct.unpack('>BBH', self.recv(8)[:4])
            first = status if first is None else first
            payload += self.recv(length - 8)
            if status & 1:
                return typ, first, payload

    def send(self, payload, typ=4):
        chunk, n, pid = self.size - 8, 0, 1
        while True:
            part = payload[n:n + chunk]
            n += chunk
            last = n >= len(payload)
            self.request.sendall(struct.pack('>BBHHBB', typ, 1 if last else 0, len(part) + 8, 0, pid % 256, 0) + part)
            pid += 1
            if last:
                return

    def handle(self):
        try:
            typ, _, p = self.read_message()
            if typ == 18:
                self.send(self.prelogin())
                typ, _, p = self.read_message()
            if typ != 16 or not self.login(p):
                return
            while True:
                typ, status, p = self.read_message()
                out = self.reset() if status & 0x18 else b''
                if typ == 1:
                    out += self.batch(p[skip_headers(p):].decode('utf-16-le'), {})
                elif typ == 3:
                    out += self.rpc(p[skip_headers(p):])
                elif typ == 14:
                    out += self.transaction(p[skip_headers(p):])
                elif typ == 6:
                    out = done(0x20)
                else:
                    out += message(0xAA, 50000, 16, 'Request type %d is not supported' % typ) + done(2)
                self.send(out)
        except (EOFError, ConnectionError):
            pass
        finally:
            if self.db:
                self.db.close()

    # login
    def prelogin(self):
        options = [(0, bytes([16, 0, 0, 0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
        head, data, offset = b'', b'', 5 * len(options) + 1
        for token, value in options:
            head += struct.pack('>BHH', token, offset + len(data), len(value))
            data += value
        return head + b'\xff' + data

    def login(self, p):
        def field(i):
            off, n = struct.unpack_from('<HH', p, 36 + 4 * i)
            return p[off:off + 2 * n]
        self.size = max(512, min(32767, struct.unpack_from('<I', p, 8)[0]))
        user = field(1).decode('utf-16-le')
        password = bytes((((b ^ 0xA5) << 4) & 0xF0) | ((b ^ 0xA5) >> 4) for b in field(2)).decode('utf-16-le')
        database = field(8).decode('utf-16-le') or 'master'
        if p[25] & 0x80 or user.lower() != self.state.user.lower() or password != self.state.password:
            self.size = 4096
            self.send(message(0xAA, 18456, 14, "Login failed for user '%s'." % user) + done(2))
            return False
        if not self.state.exists(database):
            self.size = 4096
            self.send(message(0xAA, 4060, 11, 'Cannot open database "%s" requested by the login. The login failed.' % database) + done(2))
            return False
        self.login_db = database
        ack = b'\x01\x74\x00\x00\x04' + b_varchar('Microsoft SQL Server') + bytes([16, 0, 0, 0])
        out = self.use(database) + envchange(7, b'\x05' + COLLATION) + b'\xad' + struct.pack('<H', len(ack)) + ack
        out += envchange(4, b_varchar(str(self.size)), b_varchar('4096')) + done()
        self.send(out)
        return True

    def use(self, name):
        if not self.state.exists(name):
            raise SqlError("Database '%s' does not exist. Make sure that the name is entered correctly." % name, 911)
        old = self.dbname or ''
        if self.db:
            self.db.close()
        self.db, self.dbname = self.state.open(name), name
        return envchange(1, b_varchar(name), b_varchar(old)) + message(0xAB, 5701, 0, "Changed database context to '%s'." % name)

    def reset(self):
        if self.db.in_transaction:
            self.db.execute('ROLLBACK')
        out = self.use(self.login_db) if self.dbname.lower() != self.login_db.lower() else b''
        return out + envchange(18)

    # requests
    def rpc(self, p):
        n = struct.unpack_from('<H', p, 0)[0]
        if n != 0xFFFF or struct.unpack_from('<H', p, 2)[0] != 10:
            return message(0xAA, 2812, 16, 'Only sp_executesql is supported by the stand-in') + done(2, token=0xFE)
        pos, params = 6, []
        while pos < len(p):
            name, value, pos = read_param(p, pos)
            params.append((name, value))
        values = {name[1:]: value for name, value in params[2:]}
        return self.batch(params[0][1], values, 0xFF) + done(token=0xFE)

    def transaction(self, p):
        kind = struct.unpack_from('<H', p, 0)[0]
        if kind == 5:
            self.db.execute('BEGIN')
            self.tran += 1
            return envchange(8, b'\x08' + struct.pack('<Q', self.tran)) + done()
        if kind in (7, 8):
            old = struct.pack('<Q', self.tran)
            if self.db.in_transaction:
                self.db.execute('COMMIT' if kind == 7 else 'ROLLBACK')
            return envchange(9 if kind == 7 else 10, b'\x00', b'\x08' + old) + done()
        return message(0xAA, 50000, 16, 'Transaction request %d is not supported' % kind) + done(2)

    def batch(self, sql, params, token=0xFD):
        out = b''
        try:
            parts = statements(sql)
        except SqlError as e:
            return message(0xAA, e.number, e.cls, str(e)) + done(2, token=token)
        for n, toks in enumerate(parts):
            more = 1 if n < len(parts) - 1 else 0
            try:
                out += self.statement(toks, params, more, token)
            except (sqlite3.Error, SqlError, ValueError) as e:
                number, cls = (e.number, e.cls) if isinstance(e, SqlError) else (50000, 16)
                return out + message(0xAA, number, cls, str(e)) + done(2, token=token)
        return out or done(token=token)

    def master(self, sql, *args):
        db = self.state.open('master')
        db.execute(sql, args)
        db.close()

    def statement(self, toks, params, more, token):
        w = words(toks)
        names = [t.strip('[]') for k, t in toks if k in ('w', 'b')]
        if w[:2] == ['create', 'database']:
            if self.state.exists(names[2]):
                raise SqlError("Database '%s' already exists. Choose a different database name." % names[2], 1801)
            self.state.open(names[2]).close()
            self.master('INSERT INTO sysdatabases VALUES (?, ?)', names[2], to_datetime_text(datetime.datetime.now()))
            return done(more, token=token)
        if w[:2] == ['drop', 'database']:
            if not self.state.exists(names[2]):
                raise SqlError("Cannot drop the database '%s', because it does not exist." % names[2], 3701)
            for suffix in ('', '-wal', '-shm'):
                if os.path.exists(self.state.path(names[2]) + suffix):
                    os.remove(self.state.path(names[2]) + suffix)
            self.master('DELETE FROM sysdatabases WHERE name = ?', names[2])
            return done(more, token=token)
        if w[0] == 'use':
            return self.use(names[1]) + done(more, token=token)
        if w[0] == 'set':
            return done(more, token=token)
        if w[0] in ('begin', 'commit', 'rollback'):
            self.db.execute({'begin': 'BEGIN', 'commit': 'COMMIT', 'rollback': 'ROLLBACK'}[w[0]])
            return done(more, token=token)
        start = next(i for i, t in enumerate(toks) if t[0] == 'w')
        if w[0] == 'print':
            value = self.db.execute('SELECT ' + translate(toks[start + 1:]), params).fetchone()[0]
            return message(0xAB, 0, 0, str(value)) + (b'' if more else done(token=token))
        sql = translate(toks, ddl=w[0] in ('create', 'alter'))
        cur = self.db.execute(sql, params)
        if cur.description:
            rows = cur.fetchall()
            return result_set([d[0] for d in cur.description], rows) + done(more | 0x10, len(rows), token)
        count = cur.rowcount
        return done(more | (0x10 if count >= 0 and w[0] in ('insert', 'update', 'delete') else 0), max(count, 0), token)


def main():
    ap = argparse.ArgumentParser(description='SQL Server stand-in on SQLite')
    ap.add_argument('--port', type=int, default=1433)
    ap.add_argument('--data', required=True)
    ap.add_argument('--user', default='sa')
    ap.add_argument('--password', required=True)
    a = ap.parse_args()
    Session.server_state = Server(a.data, a.user, a.password)
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    with socketserver.ThreadingTCPServer(('127.0.0.1', a.port), Session) as srv:
        print('listening on 127.0.0.1:%d' % a.port, flush=True)
        srv.serve_forever()


if __name__ == '__main__':
    main()
