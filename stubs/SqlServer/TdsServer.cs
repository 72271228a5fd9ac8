// Stand-in for Microsoft SQL Server (it is not SQL Server): the TDS 7.4 front end that System.Data.SqlClient talks to.
// It answers PRELOGIN (no encryption) and LOGIN7, turns SQLBatch and RPC requests into ISqlSession calls and
// sends their ExecResults back as tokens (COLMETADATA/ROW, DONE*, RETURNSTATUS, RETURNVALUE, ENVCHANGE, ERROR).
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using static SqlServerStandIn.SqlType;

namespace SqlServerStandIn;

/// <summary>Listens on 127.0.0.1 and serves each connection, on its own thread, with its own ISqlSession.</summary>
public sealed class StandInServer : IDisposable
{
    readonly ISqlEngine engine;
    readonly Socket listener = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
    readonly HashSet<Socket> clients = new();

    public StandInServer(ISqlEngine engine, int port = 0)
    {
        this.engine = engine;
        listener.Bind(new IPEndPoint(IPAddress.Loopback, port));
        Port = ((IPEndPoint)listener.LocalEndPoint!).Port;
    }

    public int Port { get; }

    public void Start()
    {
        listener.Listen(64);
        Task.Run(async () =>
        {
            while (true)
            {
                Socket c;
                try { c = await listener.AcceptAsync(); } catch { return; }
                lock (clients) clients.Add(c);
                new Thread(() =>
                {
                    try { new TdsConnection(engine, c).Run(); } catch { }
                    lock (clients) clients.Remove(c);
                    c.Dispose();
                }) { IsBackground = true }.Start();
            }
        });
    }

    public void Dispose()
    {
        listener.Dispose();
        lock (clients) foreach (var c in clients) c.Dispose();
    }
}

sealed class TdsConnection
{
    static readonly Encoding Ansi, Ucs2 = Encoding.Unicode;
    static readonly byte[] Collation = { 0x01, 0x04, 0xD0, 0x00, 0x00 }; // Arabic_CI_AS: LCID 0x0401 (code page 1256), CI, KI, WI
    static int lastSpid = 50;
    const ushort More = 1, Error = 2, Count = 0x10, Attention = 0x20;

    static TdsConnection()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Ansi = Encoding.GetEncoding(1256);
    }

    readonly ISqlEngine engine;
    readonly Socket socket;
    readonly NetworkStream net;
    readonly MemoryStream o = new();
    readonly BinaryWriter w;
    readonly ushort spid = (ushort)Interlocked.Increment(ref lastSpid);
    int packetSize = 4096;
    ISqlSession? session;

    public TdsConnection(ISqlEngine engine, Socket socket)
    {
        this.engine = engine;
        this.socket = socket;
        net = new NetworkStream(socket);
        w = new BinaryWriter(o);
    }

    public void Run()
    {
        socket.NoDelay = true;
        while (true)
        {
            var (type, status, data) = ReadMessage();
            o.SetLength(0);
            switch (type)
            {
                case 18: // PRELOGIN: VERSION 16.0.1000, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT 0, MARS off
                    // The reply is fixed and the client's PRELOGIN options in data are never read,
                    // unlike SQL Server, which weighs the client's options against its own
                    // settings and may offer or require TLS.
                    w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 16, 0, 3, 0xE8, 0, 0, 2, 0, 0 });
                    break;
                case 16: Login(data); break;
                case 1: case 3: Request(type, status, data); break;
                case 6: Done(0xFD, Attention, 0, 0); break;
                // Message types other than PRELOGIN, LOGIN7, SQLBatch, RPC and Attention get an
                // error here, such as the transaction manager requests that
                // SqlConnection.BeginTransaction sends or bulk load. SQL Server serves these.
                default:
                    ErrorToken(new ErrorResult(50000, 16, 1, $"The stand-in does not support TDS message type {type}.", 1));
                    Done(0xFD, Error, 0, 0);
                    break;
            }
            Send();
        }
    }

    (byte Type, byte Status, byte[] Data) ReadMessage()
    {
        var head = new byte[8];
        var body = new MemoryStream();
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            net.ReadExactly(head);
            var part = new byte[BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(2)) - 8];
            net.ReadExactly(part);
            body.Write(part);
            if (first) (type, status) = (head[0], head[1]);
            if ((head[1] & 1) != 0) return (type, status, body.ToArray());
        }
    }

    /// <summary>Sends what the writer holds as one tabular-result message, split into packets of the negotiated size.</summary>
    void Send()
    {
        var data = o.ToArray();
        var packets = new MemoryStream();
        byte id = 1;
        for (int off = 0, max = packetSize - 8; ; off += max)
        {
            int n = Math.Min(max, data.Length - off);
            bool last = off + n >= data.Length;
            var head = new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), (byte)(spid >> 8), (byte)spid, id++, 0 };
            packets.Write(head);
            packets.Write(data, off, n);
            if (last) break;
        }
        net.Write(packets.GetBuffer(), 0, (int)packets.Length);
    }

    /// <summary>
    /// Only the packet size and the database name are read. The user name and password are ignored
    /// and any login is accepted, unlike SQL Server, which authenticates the login and rejects a
    /// failed one with error 18456.
    /// </summary>
    void Login(byte[] d)
    {
        int size = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(8));
        string database = Ucs2.GetString(d, BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(68)), BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(70)) * 2);
        try { lock (engine) session = engine.OpenSession(database); }
        catch (Exception e)
        {
            ErrorToken(new ErrorResult(4060, 11, 1, $"Cannot open database \"{database}\" requested by the login. The login failed. {e.Message}", 1));
            Done(0xFD, Error, 0, 0);
            return;
        }
        EnvChange(1, session.Database, "master");
        WithLength(0xE3, () => { w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0); });
        WithLength(0xAD, () => { w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar("SQL Server stand-in"); w.Write(new byte[] { 16, 0, 3, 0xE8 }); });
        packetSize = size == 0 ? 4096 : Math.Clamp(size, 512, 32767);
        EnvChange(4, packetSize.ToString(), "4096");
        Done(0xFD, 0, 0, 0);
    }

    void Request(byte type, byte status, byte[] data)
    {
        try
        {
            if (session == null) throw new InvalidOperationException("Login first.");
            if ((status & 0x18) != 0) lock (engine) session.Reset();
            var r = new Reader(data);
            // The ALL_HEADERS block is skipped unread, so the transaction descriptor and the other
            // headers have no effect here. SQL Server uses the descriptor to bind the request to a
            // transaction.
            r.P = r.I32(); // ALL_HEADERS
            if (type == 1) { Emit(Run(() => session.Execute(Ucs2.GetString(data, r.P, data.Length - r.P), Array.Empty<SqlParameterValue>())), false, true); return; }
            var calls = new List<(string Name, List<SqlParameterValue> Parameters)>();
            while (r.More)
            {
                int nameLength = r.U16();
                // Only procedure id 10 gets a name. Every other well-known id becomes "sp_procid"
                // plus the number and goes to ExecuteProcedure, while SQL Server maps ids such as
                // those of sp_prepare and sp_execute to its system procedures.
                string name = nameLength != 0xFFFF ? r.Str(nameLength) : r.U16() is var id && id == 10 ? "sp_executesql" : "sp_procid" + id;
                r.U16(); // option flags
                var ps = new List<SqlParameterValue>();
                while (r.More && r.Peek is not (0x80 or 0xFE or 0xFF)) ps.Add(ReadParameter(r));
                if (r.More) r.U8(); // batch flag
                calls.Add((name, ps));
            }
            for (int i = 0; i < calls.Count; i++)
            {
                var (name, ps) = calls[i];
                bool executeSql = name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase);
                // For sp_executesql the second parameter, the parameter declaration string, is
                // skipped and the remaining values are passed as they arrived. SQL Server parses
                // that declaration to type and match the parameters.
                Emit(Run(() => executeSql ? session.Execute((string)ps[0].Value!, ps.Skip(2).ToList()) : session.ExecuteProcedure(name, ps)), true, i == calls.Count - 1);
            }
        }
        catch (Exception e)
        {
            o.SetLength(0);
            ErrorToken(new ErrorResult(50000, 16, 1, e.Message, 1));
            Done(0xFD, Error, 0, 0);
        }
    }

    /// <summary>Runs a statement or procedure to the end (or its first error) under the engine's lock.</summary>
    List<ExecResult> Run(Func<IEnumerable<ExecResult>> run)
    {
        var list = new List<ExecResult>();
        // One lock on the engine serves all connections, so only one request runs at a time across
        // every session, whereas SQL Server runs sessions concurrently.
        lock (engine)
            try { foreach (var r in run()) { list.Add(r); if (r is ErrorResult) break; } }
            catch (Exception e) { list.Add(new ErrorResult(50000, 16, 1, e.Message, 1)); }
        return list;
    }

    /// <summary>Writes the results of a batch (DONE) or of one RPC (DONEINPROC ..., RETURNSTATUS, DONEPROC).</summary>
    void Emit(List<ExecResult> results, bool rpc, bool last)
    {
        byte token = rpc ? (byte)0xFF : (byte)0xFD;
        (ushort Status, ushort Cmd, long Rows)? pending = null;
        bool error = false, returned = false;
        foreach (var result in results)
        {
            if (pending is var (s, c, n)) Done(token, (ushort)(s | More), c, n);
            pending = null;
            long mark = o.Position;
            try
            {
                switch (result)
                {
                    case ResultSet rs:
                        ColMetadata(rs.Columns);
                        foreach (var row in rs.Rows)
                        {
                            w.Write((byte)0xD1);
                            for (int i = 0; i < rs.Columns.Count; i++) Value(rs.Columns[i], i < row.Length ? row[i] : null);
                        }
                        pending = (Count, 0xC1, rs.Rows.Count);
                        break;
                    case RowsAffected ra: pending = (ra.Count == null ? (ushort)0 : Count, 0xC3, ra.Count ?? 0); break;
                    case ReturnStatus st: w.Write((byte)0x79); w.Write(st.Value); returned = true; break;
                    case OutputValue ov: ReturnValue(ov.Parameter); break;
                    case DatabaseChanged dc: EnvChange(1, dc.NewName, dc.OldName); break;
                    case ErrorResult er: ErrorToken(er); pending = (Error, 0, 0); error = true; break;
                }
            }
            catch (Exception e)
            {
                o.SetLength(mark);
                ErrorToken(new ErrorResult(50000, 16, 1, e.Message, 1));
                pending = (Error, 0, 0);
                error = true;
                break;
            }
        }
        if (!rpc)
        {
            var (s, c, n) = pending ?? (0, 0, 0);
            Done(0xFD, (ushort)(s | (error ? Error : 0)), c, n);
            return;
        }
        if (pending is var (ps, pc, pn)) Done(token, (ushort)(ps | More), pc, pn);
        if (!returned) { w.Write((byte)0x79); w.Write(0); }
        Done(0xFE, (ushort)((error ? Error : 0) | (last ? 0 : More)), 0, 0);
    }

    void Done(byte token, ushort status, ushort cmd, long rows) { w.Write(token); w.Write(status); w.Write(cmd); w.Write(rows); }

    void BVarChar(string s) { w.Write((byte)s.Length); w.Write(Ucs2.GetBytes(s)); }

    void WithLength(byte token, Action body)
    {
        w.Write(token);
        long at = o.Position;
        w.Write((ushort)0);
        body();
        long end = o.Position;
        o.Position = at;
        w.Write((ushort)(end - at - 2));
        o.Position = end;
    }

    void EnvChange(byte type, string newValue, string oldValue) => WithLength(0xE3, () => { w.Write(type); BVarChar(newValue); BVarChar(oldValue); });

    void ErrorToken(ErrorResult e) => WithLength(0xAA, () =>
    {
        // Every message goes out as an ERROR token with its severity forced into 11 to 19 and an
        // empty procedure name. SQL Server keeps the real severity and sends messages of severity
        // 10 or lower as INFO tokens.
        w.Write(e.Number); w.Write(e.State); w.Write(Math.Clamp(e.Severity, (byte)11, (byte)19));
        w.Write((ushort)e.Message.Length); w.Write(Ucs2.GetBytes(e.Message));
        BVarChar("127.0.0.1"); BVarChar(""); w.Write(e.LineNumber);
    });

    void ColMetadata(IReadOnlyList<ColumnInfo> columns)
    {
        w.Write((byte)0x81);
        w.Write((ushort)columns.Count);
        foreach (var c in columns)
        {
            w.Write(0u); // user type
            w.Write((ushort)(c.Nullable ? 1 : 0));
            TypeInfo(c);
            if (c.Type is Text or NText or Image) w.Write((byte)0); // table name: no parts
            BVarChar(c.Name);
        }
    }

    void ReturnValue(SqlParameterValue p)
    {
        var c = new ColumnInfo(p.Name, p.Type, p.Length, p.Precision, p.Scale);
        w.Write((byte)0xAC); w.Write((ushort)0); BVarChar(p.Name); w.Write((byte)1); w.Write(0u); w.Write((ushort)1);
        TypeInfo(c);
        Value(c, p.Value);
    }

    static bool Unicode(SqlType t) => t is NChar or NVarChar or NText;
    static bool Plp(ColumnInfo c) => c.Type is SqlType.Char or VarChar or NChar or NVarChar or Binary or VarBinary && (c.Length < 0 || c.Length > (Unicode(c.Type) ? 4000 : 8000));
    static byte Precision(ColumnInfo c) => c.Precision == 0 ? (byte)38 : c.Precision;
    static byte TimeScale(byte scale) => scale == 0 ? (byte)7 : scale; // 0 = not given: time and datetime2 default to 7

    void TypeInfo(ColumnInfo c)
    {
        (int token, int size) = c.Type switch
        {
            Bit => (0x68, 1), TinyInt => (0x26, 1), SmallInt => (0x26, 2), Int => (0x26, 4), BigInt => (0x26, 8),
            Money => (0x6E, 8), Float => (0x6D, 8), Real => (0x6D, 4), SqlType.DateTime => (0x6F, 8), SmallDateTime => (0x6F, 4),
            UniqueIdentifier => (0x24, 16), _ => (0, 0)
        };
        if (token != 0) { w.Write((byte)token); w.Write((byte)size); return; }
        switch (c.Type)
        {
            case SqlType.Decimal: w.Write((byte)0x6A); w.Write((byte)17); w.Write(Precision(c)); w.Write(c.Scale); break;
            case Date: w.Write((byte)0x28); break;
            case Time: w.Write((byte)0x29); w.Write(TimeScale(c.Scale)); break;
            case DateTime2: w.Write((byte)0x2A); w.Write(TimeScale(c.Scale)); break;
            case Text: w.Write((byte)0x23); w.Write(int.MaxValue); w.Write(Collation); break;
            case NText: w.Write((byte)0x63); w.Write(int.MaxValue - 1); w.Write(Collation); break;
            case Image: w.Write((byte)0x22); w.Write(int.MaxValue); break;
            default:
                bool plp = Plp(c);
                w.Write((byte)(c.Type switch
                {
                    SqlType.Char => plp ? 0xA7 : 0xAF, VarChar => 0xA7, NChar => plp ? 0xE7 : 0xEF, NVarChar => 0xE7,
                    Binary => plp ? 0xA5 : 0xAD, _ => 0xA5
                }));
                w.Write((ushort)(plp ? 0xFFFF : c.Length == 0 ? 8000 : Unicode(c.Type) ? c.Length * 2 : c.Length));
                if (c.Type is not (Binary or VarBinary)) w.Write(Collation);
                break;
        }
    }

    void Value(ColumnInfo c, object? v)
    {
        var b = v is null or DBNull ? null : Encode(c, v);
        if (Plp(c))
        {
            if (b == null) { w.Write(ulong.MaxValue); return; }
            w.Write((ulong)b.Length);
            if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
            w.Write(0);
        }
        else if (c.Type is Text or NText or Image)
        {
            if (b == null) { w.Write((byte)0); return; }
            w.Write((byte)16); w.Write(new byte[24]); // text pointer, timestamp
            w.Write(b.Length); w.Write(b);
        }
        else if (c.Type is SqlType.Char or VarChar or NChar or NVarChar or Binary or VarBinary)
        {
            w.Write((ushort)(b == null ? 0xFFFF : b.Length));
            if (b != null) w.Write(b);
        }
        else
        {
            w.Write((byte)(b?.Length ?? 0));
            if (b != null) w.Write(b);
        }
    }

    static readonly System.DateTime Base1900 = new(1900, 1, 1);

    static byte[] Encode(ColumnInfo c, object v)
    {
        var inv = CultureInfo.InvariantCulture;
        switch (c.Type)
        {
            case Bit: return new[] { (byte)(Convert.ToBoolean(v, inv) ? 1 : 0) };
            case TinyInt: return new[] { Convert.ToByte(v, inv) };
            case SmallInt: return BitConverter.GetBytes(Convert.ToInt16(v, inv));
            case Int: return BitConverter.GetBytes(Convert.ToInt32(v, inv));
            case BigInt: return BitConverter.GetBytes(Convert.ToInt64(v, inv));
            case Float: return BitConverter.GetBytes(Convert.ToDouble(v, inv));
            case Real: return BitConverter.GetBytes(Convert.ToSingle(v, inv));
            case Money:
                long m = (long)Math.Round(Convert.ToDecimal(v, inv) * 10000m);
                return [.. BitConverter.GetBytes((int)(m >> 32)), .. BitConverter.GetBytes((int)m)];
            case SqlType.Decimal: return EncodeDecimal(Convert.ToDecimal(v, inv), c.Scale);
            case SqlType.DateTime:
            {
                var d = ToDateTime(v);
                int days = (d.Date - Base1900).Days;
                long t = (long)Math.Round(d.TimeOfDay.Ticks * 3 / 100000.0); // 1/300 seconds
                if (t >= 25920000) { days++; t -= 25920000; }
                return [.. BitConverter.GetBytes(days), .. BitConverter.GetBytes((int)t)];
            }
            case SmallDateTime:
            {
                var d = ToDateTime(v);
                int days = (d.Date - Base1900).Days, minutes = (int)Math.Round(d.TimeOfDay.TotalMinutes);
                if (minutes >= 1440) { days++; minutes -= 1440; }
                return [.. BitConverter.GetBytes((ushort)days), .. BitConverter.GetBytes((ushort)minutes)];
            }
            case Date: return BitConverter.GetBytes((int)(ToDateTime(v).Ticks / TimeSpan.TicksPerDay))[..3];
            case Time: return EncodeTime(v is TimeSpan ts ? ts : ToDateTime(v).TimeOfDay, TimeScale(c.Scale));
            case DateTime2:
            {
                var d = ToDateTime(v);
                return [.. EncodeTime(d.TimeOfDay, TimeScale(c.Scale)), .. BitConverter.GetBytes((int)(d.Ticks / TimeSpan.TicksPerDay))[..3]];
            }
            case UniqueIdentifier: return (v is Guid g ? g : Guid.Parse(Convert.ToString(v, inv)!)).ToByteArray();
            case Binary or VarBinary or Image: return (byte[])v;
            default: return (Unicode(c.Type) ? Ucs2 : Ansi).GetBytes(v as string ?? Convert.ToString(v, inv) ?? "");
        }
    }

    static System.DateTime ToDateTime(object v) => v is System.DateTime d ? d : Convert.ToDateTime(v, CultureInfo.InvariantCulture);

    static byte[] EncodeTime(TimeSpan t, byte scale) =>
        BitConverter.GetBytes(t.Ticks / (long)Math.Pow(10, 7 - scale))[..(scale <= 2 ? 3 : scale <= 4 ? 4 : 5)];

    static byte[] EncodeDecimal(decimal d, byte scale)
    {
        int[] bits = decimal.GetBits(d);
        var m = new BigInteger(Mantissa(bits), isUnsigned: true);
        int s = (bits[3] >> 16) & 0xFF;
        if (s < scale) m *= BigInteger.Pow(10, scale - s);
        else if (s > scale) m = (m + BigInteger.Pow(10, s - scale) / 2) / BigInteger.Pow(10, s - scale);
        var r = new byte[17];
        r[0] = (byte)(d < 0 && !m.IsZero ? 0 : 1);
        m.TryWriteBytes(r.AsSpan(1), out _, isUnsigned: true);
        return r;
    }

    static byte[] Mantissa(int[] bits) => [.. BitConverter.GetBytes(bits[0]), .. BitConverter.GetBytes(bits[1]), .. BitConverter.GetBytes(bits[2])];

    SqlParameterValue ReadParameter(Reader r)
    {
        var p = new SqlParameterValue { Name = r.Str(r.U8()), IsOutput = (r.U8() & 1) != 0 };
        byte t = r.U8();
        int kind = 1; // how the value's length is sent: 1 byte, 2 bytes, 4 bytes (text) or 8 (PLP)
        switch (t)
        {
            case 0x26: p.Type = r.U8() switch { 1 => TinyInt, 2 => SmallInt, 4 => Int, _ => BigInt }; break;
            case 0x68: r.U8(); p.Type = Bit; break;
            case 0x6D: p.Type = r.U8() == 4 ? Real : Float; break;
            case 0x6E: r.U8(); p.Type = Money; break;
            case 0x6F: p.Type = r.U8() == 4 ? SmallDateTime : SqlType.DateTime; break;
            case 0x6A: case 0x6C: r.U8(); p.Precision = r.U8(); p.Scale = r.U8(); p.Type = SqlType.Decimal; break;
            case 0x24: r.U8(); p.Type = UniqueIdentifier; break;
            case 0x28: p.Type = Date; break;
            case 0x29: p.Scale = r.U8(); p.Type = Time; break;
            case 0x2A: p.Scale = r.U8(); p.Type = DateTime2; break;
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                p.Type = t switch { 0xA7 => VarChar, 0xAF => SqlType.Char, 0xE7 => NVarChar, 0xEF => NChar, 0xA5 => VarBinary, _ => Binary };
                int max = r.U16();
                if (t is not (0xA5 or 0xAD)) r.P += 5; // collation
                kind = max == 0xFFFF ? 8 : 2;
                p.Length = max == 0xFFFF ? -1 : Unicode(p.Type) ? max / 2 : max;
                break;
            case 0x23: case 0x63: case 0x22:
                p.Type = t == 0x23 ? Text : t == 0x63 ? NText : Image;
                r.I32();
                if (t != 0x22) r.P += 5;
                kind = 4; p.Length = -1;
                break;
            // Parameter types not listed above, such as datetimeoffset, xml or table-valued
            // parameters, make the whole request fail with this error, though SQL Server accepts
            // them.
            default: throw new NotSupportedException($"The stand-in does not support parameter type 0x{t:X2} ({p.Name}).");
        }
        byte[]? b;
        switch (kind)
        {
            case 1: int n1 = r.U8(); b = n1 == 0 ? null : r.Bytes(n1); break;
            case 2: int n2 = r.U16(); b = n2 == 0xFFFF ? null : r.Bytes(n2); break;
            case 4: int n4 = r.I32(); b = n4 == -1 ? null : r.Bytes(n4); break;
            default:
                if (r.U64() == ulong.MaxValue) { b = null; break; }
                var chunks = new MemoryStream();
                for (int n; (n = r.I32()) != 0;) chunks.Write(r.Bytes(n));
                b = chunks.ToArray();
                break;
        }
        p.Value = b == null ? null : Decode(p.Type, b, p.Scale);
        return p;
    }

    static object Decode(SqlType t, byte[] b, byte scale) => t switch
    {
        Bit => b[0] != 0,
        TinyInt => b[0],
        SmallInt => BitConverter.ToInt16(b),
        Int => BitConverter.ToInt32(b),
        BigInt => BitConverter.ToInt64(b),
        Real => BitConverter.ToSingle(b),
        Float => BitConverter.ToDouble(b),
        Money => (b.Length == 4 ? BitConverter.ToInt32(b) : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m,
        SqlType.Decimal => DecodeDecimal(b, scale),
        SqlType.DateTime => Base1900.AddDays(BitConverter.ToInt32(b, 0)).AddTicks((long)(BitConverter.ToUInt32(b, 4) / 0.3 + 0.5) * TimeSpan.TicksPerMillisecond),
        SmallDateTime => Base1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2)),
        Date => new System.DateTime(Unsigned(b, 0, 3) * TimeSpan.TicksPerDay),
        Time => new TimeSpan(Unsigned(b, 0, b.Length) * (long)Math.Pow(10, 7 - scale)),
        DateTime2 => new System.DateTime(Unsigned(b, b.Length - 3, 3) * TimeSpan.TicksPerDay + Unsigned(b, 0, b.Length - 3) * (long)Math.Pow(10, 7 - scale)),
        UniqueIdentifier => new Guid(b),
        Binary or VarBinary or Image => b,
        NChar or NVarChar or NText => Ucs2.GetString(b),
        _ => Ansi.GetString(b)
    };

    static long Unsigned(byte[] b, int at, int n)
    {
        long v = 0;
        for (int i = n - 1; i >= 0; i--) v = (v << 8) | b[at + i];
        return v;
    }

    static decimal DecodeDecimal(byte[] b, byte scale)
    {
        var m = new BigInteger(b.AsSpan(1), isUnsigned: true);
        if (m.GetBitLength() > 96 || scale > 28) return (decimal)((double)m / Math.Pow(10, scale)) * (b[0] == 0 ? -1 : 1);
        var x = m.ToByteArray(isUnsigned: true);
        Array.Resize(ref x, 12);
        return new decimal(BitConverter.ToInt32(x, 0), BitConverter.ToInt32(x, 4), BitConverter.ToInt32(x, 8), b[0] == 0, scale);
    }

    sealed class Reader(byte[] b)
    {
        public int P;
        public bool More => P < b.Length;
        public byte Peek => b[P];
        public byte U8() => b[P++];
        public ushort U16() { P += 2; return BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(P - 2)); }
        public int I32() { P += 4; return BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(P - 4)); }
        public ulong U64() { P += 8; return BinaryPrimitives.ReadUInt64LittleEndian(b.AsSpan(P - 8)); }
        public byte[] Bytes(int n) { P += n; return b[(P - n)..P]; }
        public string Str(int chars) => Ucs2.GetString(Bytes(chars * 2));
    }
}
