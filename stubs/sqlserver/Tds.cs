// A stand-in for SQL Server used locally: it speaks TDS to SqlClient and hands the work to PostgreSQL.
// This file is the server side of TDS 7.4 (MS-TDS), one thread per connection: PRELOGIN (no encryption), LOGIN7,
// SQL batches, RPC sp_executesql, local transactions and attention; results go back as COLMETADATA/ROW/DONE, failures
// as ERROR.
using System.Buffers.Binary;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Npgsql;

sealed class Tds(TcpClient client, int spid)
{
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // SQL_Latin1_General_CP1_CI_AS
    static readonly DateTime Epoch1900 = new(1900, 1, 1);
    readonly NetworkStream ns = client.GetStream();
    int size = 4096;
    byte seq;
    NpgsqlDataSource ds; // a PostgreSQL connection is taken from its pool for each request
    NpgsqlConnection tx; // ... but held from BEGIN TRANSACTION to its COMMIT or ROLLBACK
    Schema schema;

    public void Run()
    {
        try
        {
            while (Receive() is var (type, data) && data != null) Handle(type, data);
        }
        catch (Exception e) when (e is IOException or SocketException or EndOfStreamException or ObjectDisposedException) { }
        catch (Exception e) { Log(e.ToString()); }
        finally { tx?.Dispose(); client.Dispose(); }
    }

    static void Log(string s) { try { Console.Error.WriteLine("sqlserver stand-in: " + s); } catch (IOException) { } }

    (byte, byte[]) Receive()
    {
        var ms = new MemoryStream();
        var h = new byte[8];
        while (true)
        {
            if (ns.ReadAtLeast(h, 8, false) < 8) return (0, null);
            if ((h[1] & 0x18) == 0x08) EndTransaction(false); // the pool resets the connection: drop what is pending
            var b = new byte[(h[2] << 8 | h[3]) - 8];
            if (ns.ReadAtLeast(b, b.Length, false) < b.Length) return (0, null);
            ms.Write(b);
            if ((h[1] & 1) != 0) return (h[0], ms.ToArray());
        }
    }

    void Send(TdsWriter w)
    {
        var d = w.M.ToArray();
        int off = 0;
        do
        {
            int n = Math.Min(size - 8, d.Length - off);
            var p = new byte[n + 8];
            p[0] = 4;
            p[1] = (byte)(off + n >= d.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(2), (ushort)(n + 8));
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(4), (ushort)spid);
            p[6] = seq++;
            Array.Copy(d, off, p, 8, n);
            ns.Write(p);
            off += n;
        } while (off < d.Length);
    }

    void Handle(byte type, byte[] d)
    {
        var w = new TdsWriter();
        switch (type)
        {
            case 18: PreLogin(w); break;
            case 16:
                if (!Login(d, w)) { Send(w); throw new EndOfStreamException(); }
                break;
            case 1:
                int h = BitConverter.ToInt32(d, 0); // ALL_HEADERS
                Exec(Encoding.Unicode.GetString(d, h, d.Length - h), new(StringComparer.OrdinalIgnoreCase), false, w);
                break;
            case 3: Rpc(d, w); break;
            // Requests run one at a time on this thread, so an attention is read only after the
            // request it was sent to cancel has finished and its results have gone out; SQL Server
            // stops the running request instead.
            case 6: w.Done(0xFD, 0x20, 0, 0); break; // attention: acknowledge
            case 14: Transaction(BitConverter.ToUInt16(d, BitConverter.ToInt32(d, 0)), w); break;
            default: w.Done(0xFD, 0, 0, 0); break;
        }
        Send(w);
    }

    static void PreLogin(TdsWriter w)
    {
        // VERSION, ENCRYPTION (2 = not supported: no TLS), INSTOPT, THREADID, MARS
        byte[][] opts = [[16, 0, 0x07, 0xD0, 0, 0], [2], [0], [], [0]];
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++)
        {
            w.B(i); w.B(off >> 8); w.B(off); w.B(0); w.B(opts[i].Length);
            off += opts[i].Length;
        }
        w.B(0xFF);
        foreach (var o in opts) w.Bytes(o);
    }

    bool Login(byte[] d, TdsWriter w)
    {
        int ps = BitConverter.ToInt32(d, 8);
        string Field(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
        // Only the database name and the packet size are read from LOGIN7, and the user name and
        // password are never checked, unlike SQL Server. A login that names no database fails with
        // 4060, where SQL Server would open the login's default database.
        string db = Field(68);
        if (!Program.Dbs.TryGetValue(db, out var e))
        {
            w.Error(4060, $"Cannot open database \"{db}\" requested by the login. The login failed.", 11);
            w.Done(0xFD, 2, 0, 0);
            return false;
        }
        (ds, schema) = e;
        int old = size;
        size = ps is >= 512 and <= 32767 ? ps : 4096;
        w.Env(1, db, "master");
        var c = new TdsWriter();
        c.B(7); c.B(Collation.Length); c.Bytes(Collation); c.B(0);
        w.Tok(0xE3, c);
        w.Env(2, "us_english", "");
        var a = new TdsWriter();
        a.B(1); a.Bytes([0x74, 0, 0, 4]); a.BVar("Microsoft SQL Server"); a.Bytes([16, 0, 0x07, 0xD0]);
        w.Tok(0xAD, a);
        w.Env(4, size.ToString(CultureInfo.InvariantCulture), old.ToString(CultureInfo.InvariantCulture));
        w.Done(0xFD, 0, 0, 0);
        return true;
    }

    void Rpc(byte[] d, TdsWriter w)
    {
        var r = new TdsReader(d, BitConverter.ToInt32(d, 0));
        int nl = r.U16();
        string proc = nl == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "#proc") : r.Str(nl);
        r.U16(); // option flags
        var args = new List<(string Name, object Value)>();
        string missing = null;
        while (r.P < d.Length && d[r.P] is not (0xFF or 0x80 or 0xFE))
        {
            string name = r.Str(r.U8());
            if ((r.U8() & 2) != 0) missing ??= name; // status flags: 2 is a default value, which a query's parameter has not
            args.Add((name, r.Value()));
        }
        if (missing != null)
        {
            w.Error(8178, $"The parameterized query expects the parameter '{missing}', which was not supplied.", 16);
            w.Done(0xFE, 2, 0, 0);
            return;
        }
        // A call of any procedure other than sp_executesql is refused with 2812, even where SQL
        // Server has that procedure built in.
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || args.Count == 0)
        {
            w.Error(2812, $"Could not find stored procedure '{proc}'.", 16);
            w.Done(0xFE, 2, 0, 0);
            return;
        }
        var prm = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        // The second argument, the parameter declarations, is skipped: each value keeps the type
        // it was sent with and is not converted to its declared type as SQL Server does.
        foreach (var (name, value) in args.Skip(2)) prm[name.StartsWith('@') ? name : "@" + name] = value;
        Exec(args[0].Value as string ?? "", prm, true, w);
    }

    // Transaction manager request: 5 begin, 7 commit, 8 rollback; the descriptor goes back in an ENVCHANGE.
    void Transaction(int request, TdsWriter w)
    {
        var b = new TdsWriter();
        byte[] id = BitConverter.GetBytes((long)spid);
        if (request == 5)
        {
            EndTransaction(false);
            tx = ds.OpenConnection();
            new NpgsqlCommand("begin", tx).ExecuteNonQuery();
            b.B(8); b.B(8); b.Bytes(id); b.B(0);
        }
        else
        {
            EndTransaction(request == 7);
            b.B(request == 7 ? 9 : 10); b.B(0); b.B(8); b.Bytes(id);
        }
        w.Tok(0xE3, b);
        w.Done(0xFD, 0, 0, 0);
    }

    void EndTransaction(bool commit)
    {
        if (tx == null) return;
        try { new NpgsqlCommand(commit ? "commit" : "rollback", tx).ExecuteNonQuery(); }
        finally { tx.Dispose(); tx = null; }
    }

    void Exec(string sql, Dictionary<string, object> prm, bool rpc, TdsWriter w)
    {
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        int last = -1;
        string q = null;
        bool savepoint = false;
        try
        {
            using var own = tx == null ? ds.OpenConnection() : null;
            var pg = own ?? tx;
            // in a transaction a failed request undoes only itself, as under SQL Server
            if (tx != null) { new NpgsqlCommand("savepoint st", tx).ExecuteNonQuery(); savepoint = true; }
            foreach (var st in Lexer.Split(Lexer.Lex(sql)))
            {
                string first = st.First(x => x.K != TokenKind.Ws).T.ToLowerInvariant();
                var tr = new Translator(schema, prm);
                q = tr.Run(st);
                int cur = first switch { "select" => 0xC1, "insert" => 0xC3, "delete" => 0xC4, "update" => 0xC5, _ => 0 };
                using var cmd = new NpgsqlCommand(q, pg);
                using var rd = cmd.ExecuteReader();
                if (rd.FieldCount > 0) last = w.Done(done, 0x11, 0xC1, Rows(rd, tr, w));
                else last = w.Done(done, cur != 0 ? 0x11 : 1, cur, Math.Max(rd.RecordsAffected, 0));
            }
            if (savepoint) new NpgsqlCommand("release savepoint st", tx).ExecuteNonQuery();
            if (rpc) { w.B(0x79); w.I32(0); w.Done(0xFE, 0, 0xE0, 0); }
            else if (last < 0) w.Done(0xFD, 0, 0, 0);
            else w.M.GetBuffer()[last] &= 0xFE; // the last DONE of a batch is final
        }
        catch (Exception e) when (e is not IOException and not SocketException)
        {
            if (savepoint) new NpgsqlCommand("rollback to savepoint st", tx).ExecuteNonQuery();
            // Failures raised by PostgreSQL reach the client as number 50000 with PostgreSQL's
            // text, not as SQL Server's own numbers such as 245 for a failed conversion.
            var (num, msg) = e switch
            {
                SqlError s => (s.Number, s.Message),
                PostgresException p => (50000, p.MessageText),
                _ => (50000, e.Message),
            };
            Log($"error {num}: {msg}\n  T-SQL: {sql}\n  PG: {q}");
            w.Error(num, msg, 16);
            w.Done(rpc ? (byte)0xFE : (byte)0xFD, 2, 0, 0);
        }
    }

    // One result set: int, float and datetime keep their TDS types; the rest is nvarchar.
    static long Rows(NpgsqlDataReader rd, Translator tr, TdsWriter w)
    {
        int n = rd.FieldCount;
        var kind = new char[n];
        for (int i = 0; i < n; i++)
        {
            var t = rd.GetFieldType(i);
            // Table columns are stored as citext or timestamp (see Schema.Parse), so a column the
            // schema declares as int still comes back as an nvarchar string, unlike SQL Server;
            // only computed values such as COUNT keep int.
            kind[i] = t == typeof(int) ? 'i' : t == typeof(double) ? 'd' : t == typeof(DateTime) ? 't' : 'S';
        }
        var rows = new List<object[]>();
        var plp = new bool[n];
        while (rd.Read())
        {
            var v = new object[n];
            for (int i = 0; i < n; i++)
            {
                if (rd.IsDBNull(i)) continue;
                v[i] = kind[i] != 'S' ? rd.GetValue(i) : rd.GetValue(i).ToString();
                if (v[i] is string { Length: > 4000 }) plp[i] = true;
            }
            rows.Add(v);
        }
        w.B(0x81); w.U16(n);
        for (int i = 0; i < n; i++)
        {
            w.I32(0); w.U16(1); // user type, flags: nullable
            switch (kind[i])
            {
                case 'i': w.B(0x26); w.B(4); break;
                case 'd': w.B(0x6D); w.B(8); break;
                case 't': w.B(0x6F); w.B(8); break;
                // Each text column is declared nvarchar(4000), or nvarchar(max) when a value in
                // this result is longer than 4000 characters, whatever the table declares; SQL
                // Server sends the column's declared length.
                default: w.B(0xE7); w.U16(plp[i] ? 0xFFFF : 8000); w.Bytes(Collation); break;
            }
            w.BVar(tr.ColName(rd.GetName(i)));
        }
        foreach (var v in rows)
        {
            w.B(0xD1);
            for (int i = 0; i < n; i++)
            {
                var x = v[i];
                if (x == null) { if (kind[i] != 'S') w.B(0); else if (plp[i]) w.I64(-1); else w.U16(0xFFFF); continue; }
                switch (kind[i])
                {
                    case 'i': w.B(4); w.I32((int)x); break;
                    case 'd': w.B(8); w.I64(BitConverter.DoubleToInt64Bits((double)x)); break;
                    case 't':
                        var dt = (DateTime)x;
                        int days = (dt.Date - Epoch1900).Days;
                        long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 3e-5);
                        if (ticks >= 25920000) { days++; ticks -= 25920000; }
                        w.B(8); w.I32(days); w.I32((int)ticks);
                        break;
                    default:
                        var b = Encoding.Unicode.GetBytes((string)x);
                        if (!plp[i]) { w.U16(b.Length); w.Bytes(b); break; }
                        w.I64(b.Length);
                        if (b.Length > 0) { w.I32(b.Length); w.Bytes(b); }
                        w.I32(0);
                        break;
                }
            }
        }
        return rows.Count;
    }
}

// Writes TDS tokens (little-endian).
sealed class TdsWriter
{
    public readonly MemoryStream M = new();
    public void B(int v) => M.WriteByte((byte)v);
    public void U16(int v) { B(v); B(v >> 8); }
    public void I32(int v) { U16(v); U16(v >> 16); }
    public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
    public void Bytes(byte[] b) => M.Write(b);
    public void BVar(string s) { B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void Tok(int t, TdsWriter body) { B(t); U16((int)body.M.Length); Bytes(body.M.ToArray()); }
    public void Env(int type, string nv, string ov) { var b = new TdsWriter(); b.B(type); b.BVar(nv); b.BVar(ov); Tok(0xE3, b); }

    public int Done(byte tok, int status, int cur, long count)
    {
        B(tok);
        int at = (int)M.Position;
        U16(status); U16(cur); I64(count);
        return at;
    }

    public void Error(int num, string msg, int cls)
    {
        var b = new TdsWriter();
        b.I32(num); b.B(1); b.B(cls);
        b.U16(msg.Length); b.Bytes(Encoding.Unicode.GetBytes(msg));
        b.BVar("sqlserver-stand-in"); b.BVar(""); b.I32(1);
        Tok(0xAA, b);
    }
}

// Reads RPC parameters (TYPE_INFO and value) of the types SqlClient sends here: nvarchar, int, bigint and datetime.
sealed class TdsReader(byte[] d, int p)
{
    public int P = p;
    public int U8() => d[P++];
    public int U16() { P += 2; return BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(P - 2)); }
    int I32() { P += 4; return BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(P - 4)); }
    long I64() { P += 8; return BinaryPrimitives.ReadInt64LittleEndian(d.AsSpan(P - 8)); }
    public string Str(int chars) { P += chars * 2; return Encoding.Unicode.GetString(d, P - chars * 2, chars * 2); }

    public object Value()
    {
        int t = U8();
        if (t == 0xE7) // nvarchar: max length, collation, length
        {
            P += 7;
            int n = U16();
            return n == 0xFFFF ? null : Str(n / 2);
        }
        // Parameters of other types, such as bit, decimal or float, are refused with 8016, though
        // SQL Server accepts them.
        if (t is not (0x26 or 0x6F)) throw new SqlError(8016, $"Parameter of TDS type 0x{t:X2} is not supported.");
        P++; // max length
        int len = U8();
        if (len == 0) return null;
        if (t == 0x26) return len == 4 ? I32() : I64();
        int days = I32();
        return new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round((uint)I32() * 1e7 / 300));
    }
}
