#!/usr/bin/env python3
"""Stand-in for the store's SQL Server: a TCP proxy between psqlODBC and PostgreSQL.

OdbcDAL's SQL is T-SQL and stays as written. With UseServerSidePrepare=0 psqlODBC sends every
command as a simple query ('Q' message); this proxy rewrites the T-SQL forms that SQL uses into
PostgreSQL's and passes everything else through unchanged:
  select top 1 ... / select top(n) ...  ->  select ... limit n   (at the end of that statement)
  isnull(a, b)                          ->  coalesce(a, b)
  delete t from u where ...             ->  delete from t using u where ...
Usage: tsql_proxy.py LISTEN_PORT POSTGRES_PORT
"""
import asyncio, re, struct, sys

LITERAL = re.compile(r"'(?:[^']|'')*'")
TOP = re.compile(r"\btop\s*\(\s*(\d+)\s*\)\s*|\btop\s+(\d+)\s+", re.I)
ISNULL = re.compile(r"\bisnull\s*\(", re.I)
DELETE_FROM = re.compile(r"^(\s*)delete\s+(\w+)\s+from\s+(\w+)\s+where\b", re.I)


def rewrite_statement(stmt):
    m = TOP.search(stmt)
    if m:
        body = stmt[:m.start()] + stmt[m.end():]
        stripped = body.rstrip()
        stmt = stripped + " limit " + (m.group(1) or m.group(2)) + body[len(stripped):]
    stmt = ISNULL.sub("coalesce(", stmt)
    return DELETE_FROM.sub(r"\1delete from \2 using \3 where", stmt)


def rewrite(sql):
    literals = []
    def keep(m):
        literals.append(m.group(0))
        return "\x00%d\x00" % (len(literals) - 1)
    masked = LITERAL.sub(keep, sql)
    masked = ";".join(rewrite_statement(s) for s in masked.split(";"))
    return re.sub("\x00(\\d+)\x00", lambda m: literals[int(m.group(1))], masked)


async def pipe(reader, writer):
    try:
        while data := await reader.read(65536):
            writer.write(data)
            await writer.drain()
    finally:
        writer.close()


async def client_to_server(reader, writer):
    try:
        while True:  # startup phase: untyped messages (SSL/GSS requests are answered by the server)
            head = await reader.readexactly(8)
            length, code = struct.unpack("!ii", head)
            writer.write(head + await reader.readexactly(length - 8))
            if code not in (80877103, 80877104):
                break
        while True:
            kind = await reader.readexactly(1)
            length = struct.unpack("!i", await reader.readexactly(4))[0]
            body = await reader.readexactly(length - 4)
            if kind == b"Q":
                text = body[:-1].decode("utf-8")
                new = rewrite(text)
                if new != text:
                    body = new.encode("utf-8") + b"\x00"
            writer.write(kind + struct.pack("!i", len(body) + 4) + body)
            await writer.drain()
    except (asyncio.IncompleteReadError, ConnectionError):
        pass
    finally:
        writer.close()


async def serve(listen_port, pg_port):
    async def handle(client_reader, client_writer):
        try:
            server_reader, server_writer = await asyncio.open_connection("127.0.0.1", pg_port)
        except OSError:
            client_writer.close()
            return
        await asyncio.gather(client_to_server(client_reader, server_writer), pipe(server_reader, client_writer), return_exceptions=True)
    server = await asyncio.start_server(handle, "127.0.0.1", listen_port)
    async with server:
        await server.serve_forever()


if __name__ == "__main__":
    asyncio.run(serve(int(sys.argv[1]), int(sys.argv[2])))
