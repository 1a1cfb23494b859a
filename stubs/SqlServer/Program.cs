// Stand-in for SQL Server, in this project's stubs (stubs/SqlServer). SQL Server cannot be had on
// the project's machines, so this small server speaks the part of TDS 7.4 that Mono's SqlClient
// uses (PRELOGIN without encryption, LOGIN7, SQL batches, RPC, transaction manager requests, MARS,
// attention) on 127.0.0.1, and hands the work to PostgreSQL: one PostgreSQL connection per client
// connection, T-SQL rewritten into PostgreSQL's dialect (Translator.cs) and run by Engine.cs.
// Usage: SqlServer [[127.0.0.1:]port] [PostgreSQL connection string]
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;

namespace SqlServerStandIn;

static class Program
{
    const string DefaultPg = "Host=127.0.0.1;Port=5432;Username=zentara;Password=zentara;Database=zentara";

    // What T-SQL needs and PostgreSQL lacks, created at start (idempotent).
    const string Setup = """
        create table if not exists _sqlserver_procs(name text primary key, params text, body text);
        create or replace function len(s text) returns int language sql immutable as $$ select length(rtrim(s)) $$;
        create or replace function charindex(s text, t text, st int default 1) returns int language sql immutable as $$
          select case when strpos(substr(t, greatest(st, 1)), s) = 0 then 0 else strpos(substr(t, greatest(st, 1)), s) + greatest(st, 1) - 1 end $$;
        create or replace function getdate() returns timestamp language sql stable as $$ select localtimestamp(3) $$;
        create or replace function scope_identity() returns bigint language plpgsql as $$
          begin return lastval(); exception when others then return null; end $$;
        create or replace function object_id(n text, t text default null) returns int language sql stable as $$
          select coalesce(to_regclass(quote_ident(x))::oid::int, (select 1 from _sqlserver_procs where name = x))
          from (select regexp_replace(lower(replace(replace(n, '[', ''), ']', '')), '^.*\.', '') as x) q $$;
        create or replace function _tsum(s int, v int2) returns int language sql immutable as $$ select case when v is null then s else coalesce(s, 0) + v end $$;
        create or replace aggregate tsum(int2) (sfunc = _tsum, stype = int);
        create or replace aggregate tsum(int) (sfunc = int4pl, stype = int);
        create or replace aggregate tsum(bigint) (sfunc = int8pl, stype = bigint);
        create or replace aggregate tsum(numeric) (sfunc = numeric_add, stype = numeric);
        create or replace aggregate tsum(real) (sfunc = float4pl, stype = real);
        create or replace aggregate tsum(double precision) (sfunc = float8pl, stype = double precision);
        do $$ begin create operator + (leftarg = text, rightarg = text, function = textcat);
          exception when duplicate_function then null; end $$;
        update pg_cast set castcontext = 'i' where castsource = 'int4'::regtype and casttarget = 'bool'::regtype;
        """;

    static int Main(string[] args)
    {
        string ep = args.Length > 0 ? args[0] : "14330", pgConn = args.Length > 1 ? args[1] : DefaultPg;
        int port = int.Parse(ep[(ep.LastIndexOf(':') + 1)..]);
        using (var pg = new NpgsqlConnection(pgConn))
        {
            pg.Open();
            using var c = new NpgsqlCommand(Setup, pg);
            c.ExecuteNonQuery();
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, PostgreSQL: {pgConn}");
        for (int id = 51; ; id++)
        {
            var client = listener.AcceptTcpClient();
            int spid = id;
            new Thread(() => new Session(client, pgConn, spid).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>One client connection: TDS packets in and out, requests handed to an Engine.</summary>
sealed class Session(TcpClient tcp, string pgConn, int spid)
{
    readonly NetworkStream net = tcp.GetStream();
    readonly Tds w = new();
    NpgsqlConnection pg;
    Engine engine;
    int packetSize = 4096;
    // MARS: after login every TDS packet travels in an SMP DATA packet of one session (sid); the
    // requests are answered in turn, each on the session it came on, with an open window.
    bool marsAsked, mars;
    int sid;
    readonly Dictionary<int, uint> seqs = [];

    public void Run()
    {
        try
        {
            while (Read(out byte type, out byte status) is { } msg)
            {
                w.Clear();
                switch (type)
                {
                    case 0x12: PreLogin(msg); break;
                    case 0x10: Login(msg); break;
                    case 0x01: Request(status, false, () => engine.Batch(Encoding.Unicode.GetString(msg, Headers(msg), msg.Length - Headers(msg)))); break;
                    case 0x03: Request(status, true, () => Rpc(msg)); break;
                    case 0x0E: Request(status, false, () => Transaction(msg)); break;
                    // An attention is only acknowledged. Each request runs to completion before
                    // the next packet is read, so unlike SQL Server nothing is cancelled.
                    case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                    default: w.Error(new TsqlError($"TDS packet type {type} is not supported by the SQL Server stand-in.")); w.Done(0xFD, 2, 0, 0); break;
                }
                Send();
                mars |= type == 0x10 && marsAsked && engine != null;
            }
        }
        catch (Exception x) when (x is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception x) { Console.Error.WriteLine($"[{spid}] {x}"); }
        finally
        {
            pg?.Dispose();
            tcp.Dispose();
        }
    }

    byte[] Read(out byte type, out byte status)
    {
        var body = new MemoryStream();
        (type, status) = (0, 0);
        for (bool first = true; ; first = false)
        {
            if (Packet() is not { } p) return null;
            body.Write(p, 8, p.Length - 8);
            if (first) (type, status) = (p[0], p[1]);
            if ((p[1] & 1) != 0) return body.ToArray();
        }
    }

    /// <summary>The next TDS packet; with MARS out of the next SMP DATA packet (SYN, ACK and FIN
    /// need no answer), acknowledged unless the answer follows.</summary>
    byte[] Packet()
    {
        for (var h = new byte[mars ? 16 : 8]; Fill(h);)
        {
            var p = new byte[(mars ? BitConverter.ToInt32(h, 4) : (h[2] << 8) | h[3]) - h.Length];
            if (!Fill(p)) break;
            if (!mars) return [.. h, .. p];
            if (h[1] != 8) continue;
            sid = BitConverter.ToUInt16(h, 2);
            if ((p[1] & 1) == 0) net.Write(Smp(2, []));
            return p;
        }
        return null;
    }

    byte[] Smp(byte flags, byte[] data)
    {
        seqs.TryGetValue(sid, out uint n);
        if (flags == 8) seqs[sid] = ++n;
        return [0x53, flags, .. BitConverter.GetBytes((ushort)sid), .. BitConverter.GetBytes(16 + data.Length),
            .. BitConverter.GetBytes(n), .. BitConverter.GetBytes(int.MaxValue), .. data];
    }

    bool Fill(byte[] b)
    {
        for (int o = 0, n; o < b.Length; o += n)
            if ((n = net.Read(b, o, b.Length - o)) <= 0) return false;
        return true;
    }

    void Send()
    {
        var data = w.ToArray();
        var o = new MemoryStream();
        byte id = 1;
        int off = 0;
        do
        {
            int n = Math.Min(packetSize - 8, data.Length - off);
            bool last = off + n >= data.Length;
            byte[] p = [4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), (byte)(spid >> 8), (byte)spid, id++, 0, .. data.AsSpan(off, n)];
            o.Write(mars ? Smp(8, p) : p);
            off += n;
        } while (off < data.Length);
        net.Write(o.GetBuffer(), 0, (int)o.Length);
    }

    static int Headers(byte[] m) => BitConverter.ToInt32(m, 0);

    void PreLogin(byte[] m)
    {
        for (int i = 0; m[i] != 0xFF; i += 5)
            if (m[i] == 4) marsAsked = m[(m[i + 1] << 8) | m[i + 2]] == 1;
        // VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS (as the client asks)
        (int Token, byte[] Data)[] opts = [(0, [12, 0, 0x07, 0xD0, 0, 0]), (1, [2]), (2, [0]), (3, [0, 0, 0, 0]), (4, [(byte)(marsAsked ? 1 : 0)])];
        int off = opts.Length * 5 + 1;
        foreach (var (token, data) in opts)
        {
            w.Bytes([(byte)token, (byte)(off >> 8), (byte)off, 0, (byte)data.Length]);
            off += data.Length;
        }
        w.B(0xFF);
        foreach (var o in opts) w.Bytes(o.Data);
    }

    void Login(byte[] m)
    {
        packetSize = Math.Clamp(BitConverter.ToInt32(m, 8), 512, 32767);
        int dbOff = BitConverter.ToUInt16(m, 68), dbLen = BitConverter.ToUInt16(m, 70);
        // The database named at login is only echoed back, and every session uses the database of
        // the PostgreSQL connection string. SQL Server would open the named database or fail the
        // login.
        string db = dbLen > 0 ? Encoding.Unicode.GetString(m, dbOff, dbLen * 2) : "zentara";
        try
        {
            // The login's user name and password are never read, so any credentials are accepted;
            // SQL Server authenticates them.
            pg = new NpgsqlConnection(pgConn);
            pg.Open();
        }
        catch (Exception x)
        {
            w.Error(new TsqlError("Login failed: PostgreSQL: " + x.Message, 18456), 14);
            w.Done(0xFD, 2, 0, 0);
            return;
        }
        engine = new Engine(pg, w);
        w.EnvChange(1, Tds.Str(db), Tds.Str("master"));
        w.EnvChange(7, Col.Collation, []);
        var prog = Encoding.Unicode.GetBytes("Microsoft SQL Server");
        w.B(0xAD);
        w.U16(1 + 4 + 1 + prog.Length + 4);
        w.Bytes([1, 0x74, 0, 0, 4, (byte)(prog.Length / 2)]);
        w.Bytes(prog);
        w.Bytes([12, 0, 0x07, 0xD0]);
        if ((m[27] & 0x10) != 0) w.Bytes([0xAE, 0xFF]);
        w.EnvChange(4, Tds.Str(packetSize.ToString()), Tds.Str("4096"));
        w.Done(0xFD, 0, 0, 0);
    }

    /// <summary>A batch, RPC or transaction request: reset flag, work, errors, final DONE.</summary>
    void Request(byte status, bool rpc, Action work)
    {
        try
        {
            if ((status & 0x18) != 0)
            {
                engine.Reset((status & 0x10) != 0);
                w.EnvChange(18, [], []);
            }
            work();
            if (!rpc) w.Done(0xFD, 0, 0, 0);
        }
        catch (Exception x)
        {
            Console.Error.WriteLine($"[{spid}] {x.Message}\n    {engine?.LastSql}");
            w.Error(x);
            w.Done(rpc ? 0xFE : 0xFD, 2, 0, 0);
        }
    }

    void Rpc(byte[] m)
    {
        int p = Headers(m);
        while (p < m.Length)
        {
            int nameLen = BitConverter.ToUInt16(m, p);
            p += 2;
            string name;
            if (nameLen == 0xFFFF)
            {
                int id = BitConverter.ToUInt16(m, p);
                p += 2;
                // Only procedure id 10 is served; SQL Server also accepts the ids of its other
                // well-known procedures, such as sp_prepare and sp_execute.
                name = id == 10 ? "sp_executesql" : throw new TsqlError($"RPC procedure id {id} is not supported by the SQL Server stand-in.");
            }
            else
            {
                name = Syntax.ObjectName(Encoding.Unicode.GetString(m, p, nameLen * 2));
                p += nameLen * 2;
            }
            p += 2;
            var args = new List<Arg>();
            while (p < m.Length && m[p] < 0x80)
            {
                string pn = Encoding.Unicode.GetString(m, p + 1, m[p] * 2).TrimStart('@');
                p += 1 + m[p] * 2;
                byte flags = m[p++];
                object v = Tds.ReadValue(m, ref p);
                if ((flags & 2) == 0) args.Add(new Arg(pn, v, (flags & 1) != 0));
            }
            if (p < m.Length) p++;
            engine.Rpc(name, args, p >= m.Length);
        }
    }

    void Transaction(byte[] m)
    {
        int p = Headers(m), req = BitConverter.ToUInt16(m, p);
        p += 2;
        string Name() { string s = Encoding.Unicode.GetString(m, p + 1, m[p] * 2); p += 1 + m[p] * 2; return s; }
        switch (req)
        {
            case 5:
                engine.Begin(m[p]);
                break;
            case 7 or 8:
            {
                string name = Name();
                if (req == 7) engine.Commit(); else engine.Rollback(name);
                if (p < m.Length && (m[p++] & 1) != 0) engine.Begin(m[p]);
                break;
            }
            case 9:
                engine.Save(Name());
                break;
            default:
                throw new TsqlError($"Transaction request {req} is not supported by the SQL Server stand-in.");
        }
    }
}

/// <summary>A TDS token stream being written (little-endian).</summary>
sealed class Tds
{
    readonly MemoryStream m = new();

    public void Clear() => m.SetLength(0);
    public byte[] ToArray() => m.ToArray();
    public void B(int v) => m.WriteByte((byte)v);
    public void U16(int v) { B(v); B(v >> 8); }
    public void I32(int v) { U16(v); U16(v >> 16); }
    public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
    public void Le(long v, int n) { for (int i = 0; i < n; i++) B((int)(v >> (8 * i))); }
    public void Bytes(byte[] b) => m.Write(b);
    public static byte[] Str(string s) => Encoding.Unicode.GetBytes(s);

    void BStr(string s) { B(s.Length); Bytes(Str(s)); }

    public void Done(int token, int status, int cmd, long count)
    {
        B(token);
        U16(status);
        U16(cmd);
        I64(count);
    }

    /// <summary>ENVCHANGE with B_VARCHAR (strings) or B_VARBYTE values.</summary>
    public void EnvChange(int type, byte[] now, byte[] old)
    {
        bool text = type is 1 or 2 or 4;
        int l(byte[] b) => text ? b.Length / 2 : b.Length;
        B(0xE3);
        U16(3 + now.Length + old.Length);
        B(type);
        B(l(now));
        Bytes(now);
        B(l(old));
        Bytes(old);
    }

    public void EnvTran(int type, long id, bool begin)
    {
        var d = BitConverter.GetBytes(id);
        EnvChange(type, begin ? d : [], begin ? [] : d);
    }

    public void Error(Exception x, int cls = 16)
    {
        var (number, text) = x switch
        {
            TsqlError t => (t.Number, t.Message),
            PostgresException p => (p.SqlState switch
            {
                "23505" => 2627, "42P01" => 208, "42703" => 207, "23502" => 515, "23503" => 547, "40P01" => 1205, _ => 50000,
            }, p.MessageText),
            _ => (50000, x.Message),
        };
        if (text.Length > 4000) text = text[..4000];
        var msg = Str(text);
        B(0xAA);
        U16(4 + 1 + 1 + 2 + msg.Length + 1 + 14 + 1 + 4);
        I32(number);
        B(1);
        B(cls);
        U16(text.Length);
        Bytes(msg);
        BStr("standin");
        B(0);
        I32(1);
    }

    public void ReturnStatus(int v) { B(0x79); I32(v); }

    public void ReturnValue(int ordinal, string name, object v)
    {
        var c = Col.For(name, v?.GetType() ?? typeof(string), "", [v]);
        B(0xAC);
        U16(ordinal);
        BStr(name);
        B(1);
        I32(0);
        U16(1);
        c.TypeInfo(this);
        c.Write(this, v);
    }

    public void Columns(Col[] cols)
    {
        B(0x81);
        U16(cols.Length);
        foreach (var c in cols)
        {
            I32(0);
            U16(1);
            c.TypeInfo(this);
            BStr(c.Name.Length > 128 ? c.Name[..128] : c.Name);
        }
    }

    public void Row(Col[] cols, object[] row)
    {
        B(0xD1);
        for (int i = 0; i < cols.Length; i++) cols[i].Write(this, row[i]);
    }

    /// <summary>Reads one RPC parameter's TYPE_INFO and value.</summary>
    public static object ReadValue(byte[] m, ref int p)
    {
        byte t = m[p++];
        int at = p;
        byte[] Take(int n) { var b = m[at..(at + n)]; at += n; return b; }
        try
        {
            switch (t)
            {
                case 0x1F: return null;
                case 0x30: return (short)Take(1)[0];
                case 0x32: return Take(1)[0] != 0;
                case 0x34: return BitConverter.ToInt16(Take(2));
                case 0x38: return BitConverter.ToInt32(Take(4));
                case 0x7F: return BitConverter.ToInt64(Take(8));
                case 0x3B: return BitConverter.ToSingle(Take(4));
                case 0x3E: return BitConverter.ToDouble(Take(8));
                case 0x3A or 0x7A: return Fixed(t, Take(4));
                case 0x3C or 0x3D: return Fixed(t, Take(8));
                case 0x26 or 0x68 or 0x6D or 0x6E or 0x6F or 0x24:
                {
                    at++;
                    int n = m[at++];
                    return n == 0 ? null : Fixed(t, Take(n));
                }
                case 0x6A or 0x6C:
                {
                    int scale = m[at + 2], n = m[at + 3];
                    at += 4;
                    if (n == 0) return null;
                    var b = Take(n);
                    var mag = new BigInteger(b.AsSpan(1), isUnsigned: true);
                    var bits = new byte[16];
                    mag.TryWriteBytes(bits, out _, isUnsigned: true);
                    return new decimal(BitConverter.ToInt32(bits, 0), BitConverter.ToInt32(bits, 4), BitConverter.ToInt32(bits, 8), b[0] == 0, (byte)scale);
                }
                case 0x28:
                {
                    int n = m[at++];
                    return n == 0 ? null : DateTime.MinValue.AddDays(U24(Take(3), 0));
                }
                case 0x29 or 0x2A or 0x2B:
                {
                    int scale = m[at++], n = m[at++];
                    if (n == 0) return null;
                    var b = Take(n);
                    int tl = n - (t == 0x29 ? 0 : 3) - (t == 0x2B ? 2 : 0);
                    long ticks = 0;
                    for (int i = tl - 1; i >= 0; i--) ticks = (ticks << 8) | b[i];
                    ticks *= (long)Math.Pow(10, 7 - scale);
                    if (t == 0x29) return new TimeSpan(ticks);
                    var d = DateTime.MinValue.AddDays(U24(b, tl)).AddTicks(ticks);
                    return t == 0x2A ? d : DateTime.SpecifyKind(d, DateTimeKind.Utc);
                }
                case 0xA7 or 0xAF or 0xE7 or 0xEF or 0xA5 or 0xAD:
                {
                    int max = BitConverter.ToUInt16(m, at);
                    at += t is 0xA5 or 0xAD ? 2 : 7;
                    byte[] b;
                    if (max == 0xFFFF)
                    {
                        long total = BitConverter.ToInt64(m, at);
                        at += 8;
                        if (total == -1) return null;
                        var s = new MemoryStream();
                        for (int c; (c = BitConverter.ToInt32(m, at)) != 0;) { at += 4; s.Write(Take(c)); }
                        at += 4;
                        b = s.ToArray();
                    }
                    else
                    {
                        int n = BitConverter.ToUInt16(m, at);
                        at += 2;
                        if (n == 0xFFFF) return null;
                        b = Take(n);
                    }
                    return Chars(t, b);
                }
                case 0x23 or 0x63 or 0x22:
                {
                    at += t == 0x22 ? 4 : 9;
                    int n = BitConverter.ToInt32(m, at);
                    at += 4;
                    return n == -1 ? null : Chars(t, Take(n));
                }
                default:
                    throw new TsqlError($"TDS type 0x{t:X2} is not supported by the SQL Server stand-in.");
            }
        }
        finally { p = at; }
    }

    static int U24(byte[] b, int o) => b[o] | (b[o + 1] << 8) | (b[o + 2] << 16);

    /// <summary>
    /// Single-byte text is decoded as Latin-1 whatever collation the client sent with it, while SQL
    /// Server uses that collation's code page.
    /// </summary>
    static object Chars(byte t, byte[] b) => t switch
    {
        0xE7 or 0xEF or 0x63 => Encoding.Unicode.GetString(b),
        0xA7 or 0xAF or 0x23 => Encoding.Latin1.GetString(b),
        _ => b,
    };

    static object Fixed(byte t, byte[] b) => (t, b.Length) switch
    {
        (0x26, 1) => (short)b[0],
        (0x26, 2) => BitConverter.ToInt16(b),
        (0x26, 4) => BitConverter.ToInt32(b),
        (0x26, 8) => BitConverter.ToInt64(b),
        (0x68, _) => b[0] != 0,
        (0x6D, 4) => BitConverter.ToSingle(b),
        (0x6D, _) => BitConverter.ToDouble(b),
        (0x6E or 0x3C or 0x7A, 4) => BitConverter.ToInt32(b) / 10000m,
        (0x6E or 0x3C, _) => (((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m,
        (0x6F or 0x3A, 4) => new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2)),
        (0x6F or 0x3D, _) => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddTicks(BitConverter.ToUInt32(b, 4) * 100000L / 3),
        (0x24, _) => new Guid(b),
        _ => throw new TsqlError($"TDS type 0x{t:X2} of length {b.Length} is not supported by the SQL Server stand-in."),
    };
}

/// <summary>A result column: the TDS type chosen from the PostgreSQL column and its values.</summary>
sealed class Col
{
    /// <summary>
    /// This one collation is announced at login and attached to every nvarchar column, whatever the
    /// data's collation in PostgreSQL; SQL Server reports each column's own collation.
    /// </summary>
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    public string Name;
    byte type, size, prec, scale;
    bool plp;

    /// <summary>
    /// The TDS type follows the .NET type of the values, not the declared SQL type. Text of every
    /// kind becomes nvarchar, and becomes nvarchar(max) only when one of its values exceeds 4000
    /// characters, whereas SQL Server describes each column by its declared type.
    /// </summary>
    public static Col For(string name, Type t, string pg, IReadOnlyList<object> values)
    {
        var c = new Col { Name = name };
        int ty, sz;
        (ty, sz) = t switch
        {
            _ when t == typeof(bool) => (0x68, 1),
            _ when t == typeof(short) => (0x26, 2),
            _ when t == typeof(int) => (0x26, 4),
            _ when t == typeof(long) => (0x26, 8),
            _ when t == typeof(float) => (0x6D, 4),
            _ when t == typeof(double) => (0x6D, 8),
            _ when t == typeof(decimal) => (0x6A, 17),
            _ when t == typeof(DateTime) || t == typeof(DateOnly) || t == typeof(DateTimeOffset) => (pg == "date" ? 0x28 : 0x2A, 0),
            _ when t == typeof(TimeSpan) && pg.StartsWith("time") => (0x29, 0),
            _ when t == typeof(Guid) => (0x24, 16),
            _ when t == typeof(byte[]) => (0xA5, 0),
            _ => (0xE7, 0),
        };
        (c.type, c.size) = ((byte)ty, (byte)sz);
        if (c.type == 0x6A)
        {
            var f = pg.Split('(', ',', ')');
            // When the PostgreSQL type name carries no precision, the column is sent as
            // decimal(38, s), with s the largest scale among its values: values 1.5 and 2.125 give
            // decimal(38, 3). SQL Server reports the declared precision and scale.
            if (f.Length >= 3 && byte.TryParse(f[1], out c.prec) && byte.TryParse(f[2], out c.scale) && c.prec <= 38) { }
            else (c.prec, c.scale) = (38, (byte)values.OfType<decimal>().Select(d => (decimal.GetBits(d)[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max());
            c.size = (byte)(c.prec <= 9 ? 5 : c.prec <= 19 ? 9 : c.prec <= 28 ? 13 : 17);
        }
        c.plp = c.type == 0xA5 ? values.Any(v => v is byte[] { Length: > 8000 })
            : c.type == 0xE7 && values.Any(v => v != null && Text(v).Length > 4000);
        return c;
    }

    static string Text(object v) => v as string ?? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);

    public void TypeInfo(Tds w)
    {
        w.B(type);
        switch (type)
        {
            case 0x68 or 0x26 or 0x6D or 0x24: w.B(size); break;
            case 0x6A: w.Bytes([size, prec, scale]); break;
            // Time and datetime2 columns always declare scale 7, where SQL Server sends the
            // declared fractional precision.
            case 0x2A or 0x29: w.B(7); break;
            case 0xE7: w.U16(plp ? 0xFFFF : 8000); w.Bytes(Collation); break;
            case 0xA5: w.U16(plp ? 0xFFFF : 8000); break;
        }
    }

    public void Write(Tds w, object v)
    {
        if (v == null)
        {
            if (plp) w.I64(-1);
            else if (type is 0xA5 or 0xE7) w.U16(0xFFFF);
            else w.B(0);
            return;
        }
        switch (type)
        {
            case 0x68: w.B(1); w.B((bool)v ? 1 : 0); break;
            case 0x26: w.B(size); w.Le(Convert.ToInt64(v), size); break;
            case 0x6D when size == 4: w.B(4); w.Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); break;
            case 0x6D: w.B(8); w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); break;
            case 0x6A:
            {
                var d = Math.Round(Convert.ToDecimal(v), scale);
                var bits = decimal.GetBits(d);
                var mag = (new BigInteger((uint)bits[2]) << 64 | new BigInteger((uint)bits[1]) << 32 | (uint)bits[0])
                    * BigInteger.Pow(10, scale - ((bits[3] >> 16) & 0xFF));
                w.B(size);
                w.B(d < 0 ? 0 : 1);
                var b = mag.ToByteArray();
                for (int i = 0; i < size - 1; i++) w.B(i < b.Length ? b[i] : 0);
                break;
            }
            case 0x28: w.B(3); w.Le(Date(v).Ticks / TimeSpan.TicksPerDay, 3); break;
            case 0x2A:
            {
                var d = Date(v);
                w.B(8);
                w.Le(d.TimeOfDay.Ticks, 5);
                w.Le(d.Ticks / TimeSpan.TicksPerDay, 3);
                break;
            }
            case 0x29: w.B(5); w.Le(((TimeSpan)v).Ticks, 5); break;
            case 0x24: w.B(16); w.Bytes(((Guid)v).ToByteArray()); break;
            default:
            {
                var b = type == 0xA5 ? (byte[])v : Tds.Str(Text(v));
                if (!plp) { w.U16(b.Length); w.Bytes(b); break; }
                w.I64(b.Length);
                if (b.Length > 0) { w.I32(b.Length); w.Bytes(b); }
                w.I32(0);
                break;
            }
        }
    }

    static DateTime Date(object v) => v switch
    {
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        DateTimeOffset o => o.UtcDateTime,
        _ => (DateTime)v,
    };
}
