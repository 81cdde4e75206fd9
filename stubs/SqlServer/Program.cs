// Stand-in for SQL Server, which can't be had here. It listens on 127.0.0.1 (port 1433 unless --port gives
// another), speaks enough TDS 7.4 for the SqlClient that Mono carries (PRELOGIN without encryption, LOGIN7,
// SQL_BATCH, RPC sp_executesql, ATTENTION) and runs each statement on SQLite, one file per database name in
// the --data folder. It rewrites only the T-SQL forms the site sends: select top N, datediff(month, …),
// getdate() and identity columns. Every result column is answered as NVARCHAR; a failing statement answers
// an ERROR token, so the caller gets a SqlException.
//
//   dotnet SqlServer.dll [--port 1433] [--data data]
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

int port = 1433;
string data = "data";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    if (args[i] == "--data") data = args[i + 1];
}
Directory.CreateDirectory(data);
TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port + ", databases in " + Path.GetFullPath(data));
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Session(client, data).Run());
}

class Session
{
    const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly string dataDir;
    SqliteConnection db;
    string dbName = "master";
    byte packetId;

    public Session(TcpClient client, string dataDir)
    {
        this.client = client;
        this.dataDir = dataDir;
        stream = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                byte[] message = ReadMessage(out int type);
                if (message == null) break;
                switch (type)
                {
                    case 0x12: Send(PreloginAnswer()); break;
                    case 0x10: Send(Login(message)); break;
                    case 0x01: Send(Execute(Encoding.Unicode.GetString(message, HeadersLength(message), message.Length - HeadersLength(message)), null, false)); break;
                    case 0x03: Send(Rpc(message)); break;
                    // ATTENTION is only acknowledged: each statement runs to completion before the
                    // next message is read, so nothing is cancelled, whereas SQL Server stops the
                    // running batch.
                    case 0x06: Send(Done(DONE, 0x0020, 0)); break;
                    default: Send(Error("unsupported TDS message type " + type), Done(DONE, 0x0002, 0)); break;
                }
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    // A message is one or more packets; the last has status bit 0x01 (end of message).
    byte[] ReadMessage(out int type)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        while (true)
        {
            if (!ReadFull(header)) return null;
            type = header[0];
            byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadFull(body)) return null;
            message.Write(body);
            if ((header[1] & 0x01) != 0) return message.ToArray();
        }
    }

    bool ReadFull(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    // Answers go out as tabular-result packets (type 0x04) of at most 4096 bytes.
    void Send(params byte[][] parts)
    {
        byte[] payload = parts.SelectMany(p => p).ToArray();
        int offset = 0;
        do
        {
            int size = Math.Min(4096 - 8, payload.Length - offset);
            bool last = offset + size == payload.Length;
            byte[] packet = new byte[size + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((size + 8) >> 8);
            packet[3] = (byte)(size + 8);
            packet[6] = packetId++;
            Array.Copy(payload, offset, packet, 8, size);
            stream.Write(packet);
            offset += size;
        } while (offset < payload.Length);
    }

    static byte[] PreloginAnswer()
    {
        // Options VERSION, ENCRYPTION (0x02: not supported), INSTOPT, THREADID, MARS, then their data.
        byte[][] values = { new byte[] { 16, 0, 0x10, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        MemoryStream ms = new MemoryStream();
        int offset = values.Length * 5 + 1;
        for (int i = 0; i < values.Length; i++)
        {
            ms.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length });
            offset += values[i].Length;
        }
        ms.WriteByte(0xFF);
        foreach (byte[] v in values) ms.Write(v);
        return ms.ToArray();
    }

    byte[] Login(byte[] login)
    {
        int at = BitConverter.ToUInt16(login, 68), length = BitConverter.ToUInt16(login, 70);
        string name = Encoding.Unicode.GetString(login, at, length * 2);
        // Only the database name is read from LOGIN7; the user name and password are never
        // checked, where SQL Server refuses a wrong login.
        if (name != "") dbName = Path.GetFileName(name);
        // A database name with no file yet gets a new empty SQLite file, where SQL Server refuses
        // a login to a database that doesn't exist.
        db = new SqliteConnection("Data Source=" + Path.Combine(dataDir, dbName + ".db"));
        db.Open();
        db.CreateFunction("datediff", (string unit, string start, string end) => DateDiff(unit, start, end));

        MemoryStream ms = new MemoryStream();
        BinaryWriter w = new BinaryWriter(ms);
        byte[] envDb = Concat(new byte[] { 1 }, BVarChar(dbName), BVarChar("master"));
        w.Write((byte)0xE3); w.Write((ushort)envDb.Length); w.Write(envDb);
        byte[] envCollation = Concat(new byte[] { 7, 5 }, Collation, new byte[] { 0 });
        w.Write((byte)0xE3); w.Write((ushort)envCollation.Length); w.Write(envCollation);
        byte[] ack = Concat(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 }, BVarChar("SqlServer stand-in"), new byte[] { 16, 0, 0, 0 });
        w.Write((byte)0xAD); w.Write((ushort)ack.Length); w.Write(ack);
        w.Write(Done(DONE, 0, 0));
        return ms.ToArray();
    }

    // RPC: ALL_HEADERS, the procedure (sp_executesql, by id 10 or by name), option flags, then the
    // parameters: the statement, its declarations, and the values it names.
    byte[] Rpc(byte[] m)
    {
        int p = HeadersLength(m);
        int nameLength = BitConverter.ToUInt16(m, p);
        p += 2;
        string proc;
        if (nameLength == 0xFFFF)
        {
            proc = BitConverter.ToUInt16(m, p) == 10 ? "sp_executesql" : "procedure " + BitConverter.ToUInt16(m, p);
            p += 2;
        }
        else
        {
            proc = Encoding.Unicode.GetString(m, p, nameLength * 2);
            p += nameLength * 2;
        }
        p += 2;
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            return Concat(Error("unsupported procedure " + proc), Done(DONEPROC, 0x0002, 0));
        }
        List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();
        while (p < m.Length)
        {
            string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
            p += 1 + m[p] * 2 + 1;
            values.Add(new KeyValuePair<string, object>(name, ReadValue(m, ref p)));
        }
        // The declarations string, the second parameter, is skipped, so declared types never
        // convert the values as SQL Server would.
        return Execute((string)values[0].Value, values.Skip(2), true);
    }

    static object ReadValue(byte[] m, ref int p)
    {
        byte type = m[p++];
        switch (type)
        {
            case 0x26: // INTN
                {
                    int size = m[p + 1];
                    p += 2;
                    long value = size == 1 ? m[p] : size == 2 ? BitConverter.ToInt16(m, p) : size == 4 ? BitConverter.ToInt32(m, p) : size == 8 ? BitConverter.ToInt64(m, p) : 0;
                    p += size;
                    return size == 0 ? null : value;
                }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR, NCHAR, VARCHAR, CHAR
                {
                    bool unicode = type == 0xE7 || type == 0xEF;
                    int max = BitConverter.ToUInt16(m, p);
                    p += 2 + 5;
                    byte[] bytes;
                    if (max == 0xFFFF)
                    {
                        // Partially length-prefixed: total length, then chunks until one of length 0.
                        ulong total = BitConverter.ToUInt64(m, p);
                        p += 8;
                        if (total == ulong.MaxValue) return null;
                        MemoryStream ms = new MemoryStream();
                        for (int chunk; (chunk = BitConverter.ToInt32(m, p)) != 0; p += chunk) ms.Write(m, p += 4, chunk);
                        p += 4;
                        bytes = ms.ToArray();
                    }
                    else
                    {
                        int length = BitConverter.ToUInt16(m, p);
                        p += 2;
                        if (length == 0xFFFF) return null;
                        bytes = m.AsSpan(p, length).ToArray();
                        p += length;
                    }
                    return unicode ? Encoding.Unicode.GetString(bytes) : Encoding.UTF8.GetString(bytes);
                }
            default:
                throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
        }
    }

    static int HeadersLength(byte[] m)
    {
        return BitConverter.ToInt32(m, 0);
    }

    byte[] Execute(string sql, IEnumerable<KeyValuePair<string, object>> values, bool rpc)
    {
        MemoryStream ms = new MemoryStream();
        try
        {
            using SqliteCommand command = db.CreateCommand();
            command.CommandText = Rewrite(sql);
            foreach (var v in values ?? Enumerable.Empty<KeyValuePair<string, object>>())
            {
                command.Parameters.AddWithValue(v.Key, v.Value ?? DBNull.Value);
            }
            using SqliteDataReader reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                ms.Write(ColumnMetadata(reader));
                long rows = 0;
                while (reader.Read())
                {
                    ms.Write(Row(reader));
                    rows++;
                }
                ms.Write(Done(rpc ? DONEINPROC : DONE, 0x0011, rows));
            } while (reader.NextResult());
            int changed = reader.RecordsAffected;
            ms.Write(Done(rpc ? DONEPROC : DONE, (ushort)(changed >= 0 ? 0x0010 : 0), Math.Max(changed, 0)));
        }
        catch (Exception e) when (e is SqliteException || e is InvalidOperationException || e is NotSupportedException || e is FormatException)
        {
            ms = new MemoryStream();
            ms.Write(Error(e.Message));
            ms.Write(Done(rpc ? DONEPROC : DONE, 0x0002, 0));
        }
        return ms.ToArray();
    }

    // T-SQL forms the site sends, in SQLite's words.
    static string Rewrite(string sql)
    {
        Match top = Regex.Match(sql, @"\bselect\s+top\s+(\d+)\s+", RegexOptions.IgnoreCase);
        if (top.Success)
        {
            sql = sql.Remove(top.Index, top.Length).Insert(top.Index, "select ").TrimEnd(' ', ';', '\r', '\n', '\t') + " limit " + top.Groups[1].Value;
        }
        sql = Regex.Replace(sql, @"\bdatediff\s*\(\s*(\w+)\s*,", "datediff('$1',", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bgetdate\s*\(\s*\)", "(datetime('now','localtime'))", RegexOptions.IgnoreCase);
        return Regex.Replace(sql, @"\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)(\s+not\s+null)?\s+primary\s+key", "integer primary key autoincrement", RegexOptions.IgnoreCase);
    }

    // datediff(month, start, end): month boundaries crossed from start to end, as SQL Server counts them.
    static long? DateDiff(string unit, string start, string end)
    {
        if (!unit.Equals("month", StringComparison.OrdinalIgnoreCase)) throw new NotSupportedException("datediff " + unit);
        // A date that can't be parsed gives NULL here, where SQL Server raises a conversion error.
        if (ParseDate(start) is not DateTime a || ParseDate(end) is not DateTime b) return null;
        return (b.Year - a.Year) * 12 + b.Month - a.Month;
    }

    static DateTime? ParseDate(string text)
    {
        foreach (CultureInfo culture in new[] { CultureInfo.CurrentCulture, CultureInfo.InvariantCulture, CultureInfo.GetCultureInfo("zh-CN") })
        {
            if (DateTime.TryParse(text, culture, DateTimeStyles.None, out DateTime d)) return d;
        }
        return null;
    }

    static byte[] ColumnMetadata(SqliteDataReader reader)
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter w = new BinaryWriter(ms);
        w.Write((byte)0x81);
        w.Write((ushort)reader.FieldCount);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            string name = reader.GetName(i);
            w.Write(0u);                 // user type
            w.Write((ushort)0x0001);     // nullable
            w.Write((byte)0xE7);         // NVARCHAR(4000)
            w.Write((ushort)8000);
            w.Write(Collation);
            w.Write(BVarChar(name.Length > 128 ? name.Substring(0, 128) : name));
        }
        return ms.ToArray();
    }

    static byte[] Row(SqliteDataReader reader)
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter w = new BinaryWriter(ms);
        w.Write((byte)0xD1);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            object value = reader.GetValue(i);
            if (value is DBNull)
            {
                w.Write((ushort)0xFFFF);
                continue;
            }
            // Real numbers go out as round-trip text and blobs as Base64 text, where SQL Server
            // would send float and varbinary values.
            string text = value is double d ? d.ToString("R", CultureInfo.InvariantCulture)
                : value is byte[] b ? Convert.ToBase64String(b)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
            byte[] bytes = Encoding.Unicode.GetBytes(text.Length > 32000 ? text.Substring(0, 32000) : text);
            w.Write((ushort)bytes.Length);
            w.Write(bytes);
        }
        return ms.ToArray();
    }

    static byte[] Done(byte token, ushort status, long count)
    {
        return Concat(new[] { token }, BitConverter.GetBytes(status), BitConverter.GetBytes((ushort)0xC1), BitConverter.GetBytes(count));
    }

    byte[] Error(string message)
    {
        byte[] body = Concat(BitConverter.GetBytes(50000), new byte[] { 1, 16 }, BitConverter.GetBytes((ushort)message.Length),
            Encoding.Unicode.GetBytes(message), BVarChar("SqlServer stand-in"), BVarChar(""), BitConverter.GetBytes(1));
        return Concat(new byte[] { 0xAA }, BitConverter.GetBytes((ushort)body.Length), body);
    }

    static byte[] BVarChar(string s)
    {
        return Concat(new[] { (byte)s.Length }, Encoding.Unicode.GetBytes(s));
    }

    static byte[] Concat(params byte[][] parts)
    {
        return parts.SelectMany(p => p).ToArray();
    }
}
