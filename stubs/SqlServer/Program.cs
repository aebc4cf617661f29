// SQL Server stand-in: NOT the real server. It speaks the part of TDS 7.4 that the site's
// System.Data.SqlClient and Entity Framework 6 send, keeps each SQL Server database as one
// SQLite file (created from <schema dir>/<database>.sql, else Customer.sql, on first use) and
// hands each statement, lightly rewritten from T-SQL, to SQLite.
// Usage: SqlServer <port> <data dir> <schema dir>
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

static class Program
{
    static string dataDir, schemaDir;
    static readonly object createLock = new object();

    static void Main(string[] args)
    {
        dataDir = Path.GetFullPath(args[1]);
        schemaDir = Path.GetFullPath(args[2]);
        Directory.CreateDirectory(dataDir);
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }

    public static string DbFile(string db)
    {
        string file = Path.Combine(dataDir, db + ".db");
        lock (createLock)
        {
            // A database named at sign-in that has no file is created from a schema script in this
            // stub, whereas SQL Server refuses a login to a database that does not exist.
            if (!File.Exists(file))
            {
                string script = Path.Combine(schemaDir, db + ".sql");
                if (!File.Exists(script)) script = Path.Combine(schemaDir, "Customer.sql");
                using var c = new SqliteConnection("Data Source=" + file + ".tmp");
                c.Open();
                using var cmd = c.CreateCommand();
                cmd.CommandText = "PRAGMA journal_mode=DELETE;" + Sql.Rewrite(File.ReadAllText(script), db, null, null);
                cmd.ExecuteNonQuery();
                c.Close();
                SqliteConnection.ClearAllPools();
                File.Move(file + ".tmp", file);
            }
        }
        return file;
    }
}

// T-SQL to SQLite rewrites.
static class Sql
{
    static readonly Regex token = new Regex(@"'(?:[^']|'')*'|\[[^\]]*\]|@\w+|[A-Za-z_][\w$#]*|\d+(?:\.\d+)?|\s+|--[^\n]*|.", RegexOptions.Singleline);

    static string Name(string t) => t.StartsWith("[") ? t.Substring(1, t.Length - 2) : t;

    public static string Rewrite(string sql, string db, Dictionary<string, object> ps, Action<string> attach)
    {
        var t = token.Matches(sql).Select(m => m.Value).ToList();
        int Next(int i) { for (i++; i < t.Count && t[i].Trim().Length == 0; i++) ; return i; }
        int Prev(int i) { for (i--; i >= 0 && t[i].Trim().Length == 0; i--) ; return i; }
        bool IsText(int i) => i >= 0 && i < t.Count && (t[i].StartsWith("'") || (t[i].StartsWith("@") && ps != null && ps.TryGetValue(t[i], out var v) && v is string));
        string limit = null;
        for (int i = 0; i < t.Count; i++)
        {
            string u = t[i].ToUpperInvariant();
            if (t[i] == "N" && i + 1 < t.Count && t[i + 1].StartsWith("'")) t[i] = "";
            else if (Name(u) == "DBO" && i + 1 < t.Count && t[i + 1] == ".")
            {
                int p = i - 1;
                if (p >= 1 && t[p] == ".")
                {
                    string other = Name(t[p - 1]);
                    if (other.Equals(db, StringComparison.OrdinalIgnoreCase)) t[p - 1] = "";
                    else { attach?.Invoke(other); t[p - 1] = "[" + other + "]"; t[p] = "."; t[i] = ""; t[i + 1] = ""; continue; }
                    t[p] = "";
                }
                t[i] = ""; t[i + 1] = "";
            }
            else if (u == "+" && (IsText(Prev(i)) || IsText(Next(i)))) t[i] = "||";
            else if (u == "SCOPE_IDENTITY") t[i] = "last_insert_rowid";
            else if (u == "ISNULL") t[i] = "ifnull";
            else if (u == "TOP" && limit == null)
            {
                int n = Next(i);
                int end = t[n] == "(" ? Next(Next(n)) : n;
                limit = t[n] == "(" ? t[Next(n)] : t[n];
                for (int k = i; k <= end; k++) t[k] = "";
                t[i] = " ";
            }
        }
        string s = string.Concat(t);
        s = Regex.Replace(s, @"(WITH\s*)?\(\s*nolock\s*\)", "", RegexOptions.IgnoreCase);
        s = Regex.Replace(s, @"OFFSET\s+(\S+)\s+ROWS\s+FETCH\s+(?:NEXT|FIRST)\s+(\S+)\s+ROWS\s+ONLY", "LIMIT $2 OFFSET $1", RegexOptions.IgnoreCase);
        s = Regex.Replace(s, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s*(NOT\s+NULL\s+)?PRIMARY\s+KEY", "INTEGER PRIMARY KEY", RegexOptions.IgnoreCase);
        s = Regex.Replace(s, @"\(\s*max\s*\)", "(-1)", RegexOptions.IgnoreCase);
        // The limit from the first TOP anywhere in the text is appended to the end of the whole
        // statement. A TOP inside a subquery therefore limits the outer result here, whereas in
        // SQL Server it applies only to its own SELECT.
        if (limit != null) s = s.TrimEnd().TrimEnd(';') + " LIMIT " + limit;
        return s;
    }
}

class Session
{
    readonly TcpClient client;
    NetworkStream ns;
    SqliteConnection db;
    string dbName;
    long txId;
    readonly HashSet<string> attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    readonly MemoryStream outBuf = new MemoryStream();
    readonly BinaryWriter w;

    public Session(TcpClient c) { client = c; w = new BinaryWriter(outBuf, Encoding.Unicode); }

    public void Run()
    {
        try
        {
            using (client)
            {
                ns = client.GetStream();
                while (true)
                {
                    var (type, msg) = Read();
                    if (msg == null) return;
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: Login(msg); break;
                        case 0x01: Execute(Encoding.Unicode.GetString(msg).Substring(Headers(msg) / 2), new Dictionary<string, object>(), false); break;
                        case 0x03: Rpc(msg); break;
                        case 0x0E: Transaction(msg); break;
                        case 0x06: Done(0xFD, 0x20, 0); break;
                    }
                    Flush();
                }
            }
        }
        catch (Exception e) { Console.Error.WriteLine("session ended: " + e); }
        finally { db?.Dispose(); }
    }

    (byte, byte[]) Read()
    {
        var ms = new MemoryStream();
        while (true)
        {
            byte[] h = ReadExact(8);
            if (h == null) return (0, null);
            int len = (h[2] << 8) | h[3];
            ms.Write(ReadExact(len - 8));
            if ((h[1] & 1) != 0) return (h[0], ms.ToArray());
        }
    }

    byte[] ReadExact(int n)
    {
        var b = new byte[n];
        for (int got = 0; got < n;)
        {
            int r = ns.Read(b, got, n - got);
            if (r <= 0) return null;
            got += r;
        }
        return b;
    }

    void Flush()
    {
        byte[] data = outBuf.ToArray();
        outBuf.SetLength(0);
        int off = 0;
        do
        {
            int n = Math.Min(8000 - 8, data.Length - off);
            bool last = off + n >= data.Length;
            ns.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)((n + 8) & 0xFF), 0, 0, 1, 0 });
            ns.Write(data, off, n);
            off += n;
        } while (off < data.Length);
    }

    static int Headers(byte[] m) => BitConverter.ToInt32(m, 0);

    void BVarChar(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    // curCmd 0xC1 (SELECT) for a result set; SqlClient counts rows affected only for other commands
    void Done(byte token, ushort status, long count, ushort curCmd = 0)
    {
        w.Write(token); w.Write(status); w.Write(curCmd); w.Write(count);
    }

    void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3); w.Write((ushort)(3 + newValue.Length + oldValue.Length)); w.Write(type);
        w.Write((byte)newValue.Length); w.Write(newValue); w.Write((byte)oldValue.Length); w.Write(oldValue);
    }

    void EnvChange(byte type, string newValue, string oldValue)
    {
        w.Write((byte)0xE3); w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length))); w.Write(type);
        BVarChar(newValue); BVarChar(oldValue);
    }

    void PreLogin()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
        byte[][] data = { new byte[] { 13, 0, 0x0F, 0xA1, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int off = data.Length * 5 + 1;
        for (int i = 0; i < data.Length; i++)
        {
            w.Write((byte)i); w.Write((byte)(off >> 8)); w.Write((byte)off); w.Write((byte)0); w.Write((byte)data[i].Length);
            off += data[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (var d in data) w.Write(d);
    }

    void Login(byte[] m)
    {
        int ib = BitConverter.ToUInt16(m, 68), cch = BitConverter.ToUInt16(m, 70);
        // Only the database name is read from the login packet. The user name and password are
        // ignored, so any credentials are accepted, unlike SQL Server, which authenticates them.
        Open(Encoding.Unicode.GetString(m, ib, cch * 2));
        EnvChange(1, dbName, "master");
        EnvChange(7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }, new byte[0]);
        string prog = "Microsoft SQL Server";
        w.Write((byte)0xAD); w.Write((ushort)(10 + 2 * prog.Length)); w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar(prog); w.Write(new byte[] { 13, 0, 0x0F, 0xA1 });
        EnvChange(4, "8000", "4096");
        Done(0xFD, 0, 0);
    }

    void Open(string name)
    {
        dbName = name;
        db = new SqliteConnection("Data Source=" + Program.DbFile(name) + ";Default Timeout=30");
        db.Open();
        db.CreateFunction("LEN", (string s) => s == null ? (int?)null : s.TrimEnd().Length);
        // Returns 3 for whatever property name is asked, whereas SQL Server returns the value of
        // the named property.
        db.CreateFunction("serverproperty", (string p) => 3);
        // Returns text to whole seconds, while SQL Server's GETDATE returns a datetime with
        // fractional seconds.
        db.CreateFunction("GETDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        Run("PRAGMA foreign_keys=ON");
    }

    void Run(string sql)
    {
        using var c = db.CreateCommand();
        c.CommandText = sql;
        c.ExecuteNonQuery();
    }

    void Attach(string other)
    {
        if (attached.Add(other)) Run("ATTACH DATABASE '" + Program.DbFile(other).Replace("'", "''") + "' AS [" + other + "]");
    }

    void Transaction(byte[] m)
    {
        int p = Headers(m);
        int req = BitConverter.ToUInt16(m, p);
        var id = BitConverter.GetBytes(req == 5 ? ++txId : txId);
        // A failed BEGIN, COMMIT or ROLLBACK is swallowed and still reported as done, whereas SQL
        // Server returns an error, for example when committing with no open transaction.
        try { Run(req == 5 ? "BEGIN" : req == 7 ? "COMMIT" : "ROLLBACK"); } catch (SqliteException) { }
        if (req == 5) EnvChange(8, id, new byte[0]);
        else EnvChange((byte)(req == 7 ? 9 : 10), new byte[0], id);
        Done(0xFD, 0, 0);
    }

    void Rpc(byte[] m)
    {
        int p = Headers(m);
        int nameLen = BitConverter.ToUInt16(m, p); p += 2;
        int procId = -1;
        if (nameLen == 0xFFFF) { procId = BitConverter.ToUInt16(m, p); p += 2; } else p += nameLen * 2;
        p += 2;
        var values = new List<(string, object)>();
        while (p < m.Length && m[p] != 0xFF && m[p] != 0xFE)
        {
            int nl = m[p++];
            string name = Encoding.Unicode.GetString(m, p, nl * 2); p += nl * 2 + 1;
            values.Add((name, Value(m, ref p)));
        }
        // Calls to any other stored procedure get an error in this stub, whereas SQL Server would
        // run them.
        if (procId != 10) { Error("Only sp_executesql is supported by the stand-in.", true); return; }
        var ps = new Dictionary<string, object>();
        foreach (var (name, value) in values.Skip(2)) ps[name] = value;
        Execute((string)values[0].Item2, ps, true);
    }

    static object Value(byte[] m, ref int p)
    {
        byte t = m[p++];
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F:
                {
                    p++;
                    int len = m[p++];
                    int at = p; p += len;
                    if (len == 0) return null;
                    if (t == 0x68) return m[at] != 0;
                    if (t == 0x6D) return len == 4 ? BitConverter.ToSingle(m, at) : BitConverter.ToDouble(m, at);
                    if (t == 0x6F) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, at)).AddMilliseconds(BitConverter.ToUInt32(m, at + 4) * 10 / 3.0).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    return len == 1 ? m[at] : len == 2 ? BitConverter.ToInt16(m, at) : len == 4 ? BitConverter.ToInt32(m, at) : BitConverter.ToInt64(m, at);
                }
            case 0x6C: case 0x6A:
                {
                    p += 2;
                    int scale = m[p++], len = m[p++];
                    int at = p; p += len;
                    if (len == 0) return null;
                    var mag = new BigInteger(m.AsSpan(at + 1, len - 1), isUnsigned: true);
                    decimal d = (decimal)mag / (decimal)BigInteger.Pow(10, scale);
                    return m[at] == 1 ? d : -d;
                }
            case 0x24:
                {
                    p++;
                    int len = m[p++]; p += len;
                    return len == 0 ? null : new Guid(m.AsSpan(p - len, len)).ToString();
                }
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
                {
                    int max = BitConverter.ToUInt16(m, p); p += 2;
                    bool text = t != 0xA5 && t != 0xAD;
                    if (text) p += 5;
                    byte[] b;
                    if (max == 0xFFFF) b = Plp(m, ref p);
                    else
                    {
                        int len = BitConverter.ToUInt16(m, p); p += 2;
                        if (len == 0xFFFF) return null;
                        b = m.AsSpan(p, len).ToArray(); p += len;
                    }
                    if (b == null) return null;
                    return !text ? b : (t == 0xE7 || t == 0xEF) ? Encoding.Unicode.GetString(b) : Encoding.UTF8.GetString(b);
                }
            case 0x63: case 0x23: case 0x22:
                {
                    p += 4;
                    if (t != 0x22) p += 5;
                    int len = BitConverter.ToInt32(m, p); p += 4;
                    if (len == -1) return null;
                    byte[] b = m.AsSpan(p, len).ToArray(); p += len;
                    return t == 0x63 ? Encoding.Unicode.GetString(b) : t == 0x23 ? Encoding.UTF8.GetString(b) : b;
                }
            default: throw new NotSupportedException("TDS type 0x" + t.ToString("X2"));
        }
    }

    static byte[] Plp(byte[] m, ref int p)
    {
        ulong total = BitConverter.ToUInt64(m, p); p += 8;
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int len; (len = BitConverter.ToInt32(m, p)) != 0; p += len) { p += 4; ms.Write(m, p, len); }
        p += 4;
        return ms.ToArray();
    }

    void Error(string message, bool rpc)
    {
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * 6 + 1 + 4));
        w.Write(50000); w.Write((byte)1); w.Write((byte)16);
        w.Write((ushort)message.Length); w.Write(Encoding.Unicode.GetBytes(message));
        BVarChar("sqlsrv"); w.Write((byte)0); w.Write(1);
        if (rpc) { Done(0xFF, 0x02, 0); w.Write((byte)0x79); w.Write(0); Done(0xFE, 0, 0); }
        else Done(0xFD, 0x02, 0);
    }

    void Execute(string sql, Dictionary<string, object> ps, bool rpc)
    {
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        using var cmd = db.CreateCommand();
        try
        {
            cmd.CommandText = Sql.Rewrite(sql, dbName, ps, Attach);
            foreach (var kv in ps)
                if (Regex.IsMatch(cmd.CommandText, Regex.Escape(kv.Key) + @"\b")) cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
            using (var r = cmd.ExecuteReader())
            {
                do { if (r.FieldCount > 0) Result(r, done); } while (r.NextResult());
                Done(done, (ushort)(r.RecordsAffected >= 0 ? 0x10 : 0), Math.Max(0, r.RecordsAffected));
            }
            if (rpc) { w.Write((byte)0x79); w.Write(0); Done(0xFE, 0, 0); }
        }
        catch (SqliteException e)
        {
            outBuf.SetLength(0);
            string message = e.SqliteErrorCode == 19 && e.Message.Contains("FOREIGN KEY") && sql.TrimStart().StartsWith("DELETE", StringComparison.OrdinalIgnoreCase)
                ? ReferenceConflict(cmd) : e.Message;
            Error(message, rpc);
        }
        catch (Exception e) when (!(e is IOException))
        {
            outBuf.SetLength(0);
            Error(e.Message, rpc);
        }
    }

    // SQL Server's own message for a DELETE that breaks a foreign key; SQLite names no table.
    string ReferenceConflict(SqliteCommand cmd)
    {
        string child = "?", parent = "?", column = "?";
        Run("SAVEPOINT fk; PRAGMA defer_foreign_keys=ON");
        try
        {
            cmd.ExecuteNonQuery();
            using (var c = db.CreateCommand())
            {
                c.CommandText = "PRAGMA foreign_key_check";
                using var r = c.ExecuteReader();
                if (r.Read()) { child = r.GetString(0); parent = r.GetString(2); column = r.GetInt64(3).ToString(); }
            }
            using (var c = db.CreateCommand())
            {
                c.CommandText = "SELECT \"from\" FROM pragma_foreign_key_list(@t) WHERE id = @id";
                c.Parameters.AddWithValue("@t", child); c.Parameters.AddWithValue("@id", column);
                column = Convert.ToString(c.ExecuteScalar());
            }
        }
        finally { Run("ROLLBACK TO fk; RELEASE fk"); }
        // The constraint name is built from the two table names, so the text matches SQL Server's
        // only where the real constraint follows that naming. If the check finds no row, "?"
        // stands in for the child table, the parent table and the column.
        return string.Format("The DELETE statement conflicted with the REFERENCE constraint \"FK_{0}_{1}\". The conflict occurred in database \"{2}\", table \"dbo.{0}\", column '{3}'.", child, parent, dbName, column);
    }

    enum Kind { I4, I8, Bit, Dec, Flt, Dt, Bin, Str, Plp }

    void Result(SqliteDataReader r, byte done)
    {
        var rows = new List<object[]>();
        while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); rows.Add(row); }
        var kinds = new Kind[r.FieldCount];
        var scales = new int[r.FieldCount];
        w.Write((byte)0x81); w.Write((ushort)r.FieldCount);
        for (int i = 0; i < r.FieldCount; i++)
        {
            string d;
            try { d = r.GetDataTypeName(i).ToLowerInvariant(); } catch (Exception) { d = ""; }
            var vals = rows.Select(x => x[i]).Where(v => v != null && v != DBNull.Value).ToList();
            // Where the declared type is absent or generic, the column's type is taken from its
            // first non-null value, and an all-null column becomes text. SQL Server instead
            // reports the declared or computed type.
            if (d == "" || d == "integer" || d == "real" || d == "text" || d == "blob")
                d = vals.Count == 0 ? (d == "integer" ? "int" : "text") : vals[0] is long ? "int" : vals[0] is double ? "float" : vals[0] is byte[] ? "blob" : "text";
            Kind k = d.Contains("bigint") ? Kind.I8 : d.Contains("int") ? Kind.I4 : d == "bit" ? Kind.Bit
                : d.StartsWith("decimal") || d.StartsWith("numeric") || d.Contains("money") ? Kind.Dec
                : d.Contains("float") || d.Contains("real") || d.Contains("double") ? Kind.Flt
                : d.StartsWith("date") || d == "smalldatetime" ? Kind.Dt
                : d.Contains("binary") || d == "image" || d == "blob" ? Kind.Bin : Kind.Str;
            if (k == Kind.I4 && vals.Any(v => v is long l && (l > int.MaxValue || l < int.MinValue))) k = Kind.I8;
            if (k == Kind.Str && vals.Any(v => Convert.ToString(v, CultureInfo.InvariantCulture).Length > 4000)) k = Kind.Plp;
            if (k == Kind.Dec) scales[i] = vals.Select(v => (decimal.GetBits(Convert.ToDecimal(v, CultureInfo.InvariantCulture) / 1.0000000000m)[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max();
            kinds[i] = k;
            w.Write(0); w.Write((ushort)0x0009);
            switch (k)
            {
                case Kind.I4: w.Write((byte)0x26); w.Write((byte)4); break;
                case Kind.I8: w.Write((byte)0x26); w.Write((byte)8); break;
                case Kind.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                case Kind.Flt: w.Write((byte)0x6D); w.Write((byte)8); break;
                case Kind.Dt: w.Write((byte)0x6F); w.Write((byte)8); break;
                case Kind.Dec: w.Write((byte)0x6A); w.Write((byte)17); w.Write((byte)38); w.Write((byte)scales[i]); break;
                case Kind.Bin: w.Write((byte)0xA5); w.Write((ushort)0xFFFF); break;
                default: w.Write((byte)0xE7); w.Write((ushort)(k == Kind.Plp ? 0xFFFF : 8000)); w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
            }
            BVarChar(r.GetName(i));
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < row.Length; i++) Cell(kinds[i], scales[i], row[i] == DBNull.Value ? null : row[i]);
        }
        Done(done, 0x11, rows.Count, 0xC1);
    }

    void Cell(Kind k, int scale, object v)
    {
        var inv = CultureInfo.InvariantCulture;
        if (v == null)
        {
            if (k == Kind.Str) w.Write((ushort)0xFFFF);
            else if (k == Kind.Plp || k == Kind.Bin) w.Write(ulong.MaxValue);
            else w.Write((byte)0);
            return;
        }
        switch (k)
        {
            case Kind.I4: w.Write((byte)4); w.Write(Convert.ToInt32(v, inv)); break;
            case Kind.I8: w.Write((byte)8); w.Write(Convert.ToInt64(v, inv)); break;
            case Kind.Bit: w.Write((byte)1); w.Write((byte)(v is string s ? (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0) : Convert.ToInt64(v, inv) != 0 ? 1 : 0)); break;
            case Kind.Flt: w.Write((byte)8); w.Write(Convert.ToDouble(v, inv)); break;
            case Kind.Dt:
                {
                    var d = v is string ds ? DateTime.Parse(ds, inv) : Convert.ToDateTime(v, inv);
                    w.Write((byte)8); w.Write((int)(d.Date - new DateTime(1900, 1, 1)).TotalDays); w.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                }
            case Kind.Dec:
                {
                    decimal d = Convert.ToDecimal(v, inv);
                    var mag = new BigInteger(Math.Round(Math.Abs(d) * (decimal)Math.Pow(10, scale)));
                    var b = new byte[16];
                    mag.TryWriteBytes(b, out _, isUnsigned: true);
                    w.Write((byte)17); w.Write((byte)(d < 0 ? 0 : 1)); w.Write(b);
                    break;
                }
            case Kind.Bin: PlpValue(v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, inv))); break;
            case Kind.Plp: PlpValue(Encoding.Unicode.GetBytes(Convert.ToString(v, inv))); break;
            default:
                {
                    byte[] b = Encoding.Unicode.GetBytes(Convert.ToString(v, inv));
                    w.Write((ushort)b.Length); w.Write(b);
                    break;
                }
        }
    }

    void PlpValue(byte[] b)
    {
        w.Write((ulong)b.Length);
        if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
        w.Write(0);
    }
}
