// SQL Server stand-in. SQL Server can't be had on these machines, so this small TDS 7.4 front end,
// written from the public MS-TDS specification, accepts SqlClient's connections on 127.0.0.1 and hands
// every request to MariaDB through MySqlConnector. It speaks the part of TDS that the site's SqlClient
// and LINQ to SQL use: PRELOGIN (no TLS), LOGIN7, SQL batches, RPC by procedure name and sp_executesql,
// transaction-manager requests and the reset-connection bit.
// A procedure [schema].[name] runs as CALL `schema`.`name`(...) in MariaDB ("dbo" or no schema: the
// login's database), its parameters matched by name without '@'. A procedure whose last result set is one
// row with one column named RETURN_VALUE has that value sent as its return status.
// Usage: SqlServerStandIn <MariaDB socket> [database, default VellevanX] [port, default 1433]

using System.Data.Common;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

string socketPath = args[0];
string defaultDatabase = args.Length > 1 ? args[1] : "VellevanX";
int port = args.Length > 2 ? int.Parse(args[2]) : 1433;
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}, MariaDB at {socketPath}");
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client, socketPath, defaultDatabase).RunAsync());
}

sealed class TdsSession(TcpClient client, string socketPath, string database)
{
    const byte SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
    const ushort DoneMore = 0x0001, DoneError = 0x0002, DoneCount = 0x0010, DoneAttention = 0x0020;
    const ushort CommandSelect = 0xC1, CommandUpdate = 0xC5;
    const int SpExecuteSql = 10;

    readonly NetworkStream stream = client.GetStream();
    MySqlConnection db;
    MySqlTransaction transaction;
    long transactionId;
    int packetSize = 4096;

    public async Task RunAsync()
    {
        try
        {
            while (true)
            {
                var (type, status, payload) = await ReadMessageAsync();
                if (payload == null)
                    break;
                if ((status & 0x18) != 0 && db != null)
                    await ResetAsync();
                var w = new TdsWriter();
                switch (type)
                {
                    case PreLogin: w.PreLoginResponse(); break;
                    case Login7: await LoginAsync(payload, w); break;
                    case SqlBatch: await BatchAsync(payload, w); break;
                    case Rpc: await RpcAsync(payload, w); break;
                    case TransactionManager: await TransactionAsync(payload, w); break;
                    case Attention: w.Done(DoneAttention, 0, 0); break;
                    default: throw new NotSupportedException($"TDS message type 0x{type:X2}");
                }
                await SendAsync(w.ToArray());
            }
        }
        catch (Exception ex) when (ex is IOException || ex is SocketException || ex is EndOfStreamException) { }
        catch (Exception ex) { Console.Error.WriteLine(ex); }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    async Task<(byte, byte, byte[])> ReadMessageAsync()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        byte type = 0, status = 0;
        do
        {
            await stream.ReadExactlyAsync(header);
            if (body.Length == 0)
            {
                type = header[0];
                status = header[1];
            }
            var data = new byte[(header[2] << 8 | header[3]) - 8];
            await stream.ReadExactlyAsync(data);
            body.Write(data);
        } while ((header[1] & 0x01) == 0);
        return (type, status, body.ToArray());
    }

    async Task SendAsync(byte[] data)
    {
        int offset = 0;
        byte packetId = 1;
        do
        {
            int n = Math.Min(packetSize - 8, data.Length - offset);
            var packet = new byte[n + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(offset + n >= data.Length ? 1 : 0);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[5] = 0x33;
            packet[6] = packetId++;
            Array.Copy(data, offset, packet, 8, n);
            await stream.WriteAsync(packet);
            offset += n;
        } while (offset < data.Length);
    }

    async Task LoginAsync(byte[] p, TdsWriter w)
    {
        int requested = BitConverter.ToInt32(p, 8);
        if (requested > 0)
            packetSize = Math.Clamp(requested, 512, 32767);
        int databaseOffset = BitConverter.ToUInt16(p, 68), databaseLength = BitConverter.ToUInt16(p, 70);
        if (databaseLength > 0)
            database = Encoding.Unicode.GetString(p, databaseOffset, databaseLength * 2);

        // Unlike SQL Server, the login's user name and password are never checked; every session
        // runs on MariaDB as root.
        var builder = new MySqlConnectionStringBuilder
        {
            Server = socketPath,
            ConnectionProtocol = MySqlConnectionProtocol.UnixSocket,
            UserID = "root",
            Database = database,
            AllowUserVariables = true,
            GuidFormat = MySqlGuidFormat.None,
        };
        db = new MySqlConnection(builder.ConnectionString);
        await db.OpenAsync();
        await SetSqlModeAsync();

        w.EnvChange(1, database, "master");
        w.EnvChange(7, TdsWriter.Collation, []);
        w.EnvChange(2, "us_english", "");
        w.EnvChange(4, packetSize.ToString(), "4096");
        w.LoginAck();
        w.Done(0, 0, 0);
    }

    async Task SetSqlModeAsync()
    {
        using var command = new MySqlCommand("SET SESSION sql_mode = 'MSSQL'", db);
        await command.ExecuteNonQueryAsync();
    }

    async Task ResetAsync()
    {
        transaction?.Dispose();
        transaction = null;
        await db.ResetConnectionAsync();
        await SetSqlModeAsync();
    }

    static int SkipAllHeaders(byte[] p) => BitConverter.ToInt32(p, 0);

    // SQL Server's "SELECT TOP (n) ..." becomes MariaDB's "SELECT ... LIMIT n".
    static string Translate(string sql) =>
        Regex.Replace(sql, @"^(\s*SELECT\s+)TOP\s*\(\s*(@?\w+)\s*\)(.*)$", "$1$3 LIMIT $2",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

    async Task BatchAsync(byte[] p, TdsWriter w)
    {
        int start = SkipAllHeaders(p);
        string sql = Encoding.Unicode.GetString(p, start, p.Length - start);
        await ExecuteAsync(Translate(sql), [], w, inProcedure: false);
    }

    async Task RpcAsync(byte[] p, TdsWriter w)
    {
        var r = new TdsReader(p, SkipAllHeaders(p));
        while (r.Remaining > 0)
        {
            ushort nameLength = r.U16();
            int procId = nameLength == 0xFFFF ? r.U16() : 0;
            string procedure = nameLength == 0xFFFF ? null : r.UString(nameLength);
            r.U16();
            var parameters = new List<(string Name, object Value)>();
            while (r.Remaining > 0 && r.Peek() != 0xFF && r.Peek() != 0x80)
            {
                string name = r.UString(r.U8());
                // The parameter's status flags are skipped, so output parameters are never sent
                // back. SQL Server returns their values after the call.
                r.U8();
                parameters.Add((name, r.TypedValue()));
            }
            if (r.Remaining > 0)
                r.U8();

            if (procId == SpExecuteSql)
                await ExecuteAsync(Translate((string)parameters[0].Value), parameters.Skip(2).ToList(), w, inProcedure: true);
            else if (procedure != null)
                await CallAsync(procedure, parameters, w);
            else
                Fail(w, 2812, $"Procedure id {procId} is not supported here.", inProcedure: true);
        }
    }

    async Task CallAsync(string name, List<(string Name, object Value)> parameters, TdsWriter w)
    {
        string[] parts = name.Replace("[", "").Replace("]", "").Split('.');
        string procedure = parts[^1];
        string schema = parts.Length > 1 && !parts[^2].Equals("dbo", StringComparison.OrdinalIgnoreCase) ? parts[^2] : database;

        var declared = new List<string>();
        bool found = false;
        using (var command = new MySqlCommand(
            "SELECT p.PARAMETER_NAME FROM information_schema.ROUTINES r LEFT JOIN information_schema.PARAMETERS p " +
            "ON p.SPECIFIC_SCHEMA = r.ROUTINE_SCHEMA AND p.SPECIFIC_NAME = r.ROUTINE_NAME " +
            "WHERE r.ROUTINE_SCHEMA = @schema AND r.ROUTINE_NAME = @name AND r.ROUTINE_TYPE = 'PROCEDURE' ORDER BY p.ORDINAL_POSITION",
            db, transaction))
        {
            command.Parameters.AddWithValue("@schema", schema);
            command.Parameters.AddWithValue("@name", procedure);
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                found = true;
                if (!reader.IsDBNull(0))
                    declared.Add(reader.GetString(0));
            }
        }
        if (!found)
        {
            Fail(w, 2812, $"Could not find stored procedure '{name}'.", inProcedure: true);
            return;
        }

        var supplied = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var (parameterName, value) in parameters)
            supplied[parameterName.TrimStart('@')] = value;
        string unknown = supplied.Keys.FirstOrDefault(k => !declared.Contains(k, StringComparer.OrdinalIgnoreCase));
        if (unknown != null)
        {
            Fail(w, 8145, $"@{unknown} is not a parameter for procedure {procedure}.", inProcedure: true);
            return;
        }
        // A declared parameter left out is passed as NULL. SQL Server would use its default, or
        // raise an error when it has none.
        var arguments = declared.Select(d => ("@" + d, supplied.GetValueOrDefault(d))).ToList();
        string sql = $"CALL `{schema}`.`{procedure}`({string.Join(", ", arguments.Select(a => a.Item1))})";
        await ExecuteAsync(sql, arguments, w, inProcedure: true);
    }

    async Task ExecuteAsync(string sql, List<(string Name, object Value)> parameters, TdsWriter w, bool inProcedure)
    {
        var sets = new List<(TdsColumn[] Columns, List<object[]> Rows)>();
        int affected;
        try
        {
            using var command = new MySqlCommand(sql, db, transaction);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            using var reader = await command.ExecuteReaderAsync();
            do
            {
                if (reader.FieldCount == 0)
                    continue;
                var columns = reader.GetColumnSchema().Select(TdsColumn.From).ToArray();
                var rows = new List<object[]>();
                while (await reader.ReadAsync())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                sets.Add((columns, rows));
            } while (await reader.NextResultAsync());
            affected = reader.RecordsAffected;
        }
        catch (MySqlException ex)
        {
            // The number is MariaDB's error code, not a SQL Server error number, so callers
            // matching on SQL Server numbers will not recognise it.
            Fail(w, ex.Number, ex.Message, inProcedure);
            return;
        }

        int returnStatus = 0;
        if (inProcedure && sets.Count > 0 && sets[^1].Columns.Length == 1 && sets[^1].Rows.Count == 1
            && sets[^1].Columns[0].Name.Equals("RETURN_VALUE", StringComparison.OrdinalIgnoreCase))
        {
            returnStatus = Convert.ToInt32(sets[^1].Rows[0][0]);
            sets.RemoveAt(sets.Count - 1);
        }

        byte doneToken = inProcedure ? TdsWriter.DoneInProcToken : TdsWriter.DoneToken;
        foreach (var (columns, rows) in sets)
        {
            w.ColumnMetadata(columns);
            foreach (object[] row in rows)
                w.Row(columns, row);
            w.Done(DoneMore | DoneCount, CommandSelect, rows.Count, doneToken);
        }
        if (sets.Count == 0 && affected >= 0)
            w.Done(DoneMore | DoneCount, CommandUpdate, affected, doneToken);
        if (inProcedure)
        {
            w.ReturnStatus(returnStatus);
            w.Done(0, 0, 0, TdsWriter.DoneProcToken);
        }
        else
        {
            w.Done(0, 0, 0);
        }
    }

    static void Fail(TdsWriter w, int number, string message, bool inProcedure)
    {
        w.Error(number, message);
        w.Done(DoneError, 0, 0, inProcedure ? TdsWriter.DoneProcToken : TdsWriter.DoneToken);
    }

    async Task TransactionAsync(byte[] p, TdsWriter w)
    {
        var r = new TdsReader(p, SkipAllHeaders(p));
        byte[] descriptor = BitConverter.GetBytes(transactionId);
        switch (r.U16())
        {
            case 5:
                // The isolation level carried in the begin request is ignored, unlike SQL Server;
                // MariaDB's session default applies.
                transaction = await db.BeginTransactionAsync();
                descriptor = BitConverter.GetBytes(++transactionId);
                w.EnvChange(8, descriptor, []);
                break;
            case 7:
                await transaction.CommitAsync();
                transaction = null;
                w.EnvChange(9, [], descriptor);
                break;
            case 8:
                if (transaction != null)
                    await transaction.RollbackAsync();
                transaction = null;
                w.EnvChange(10, [], descriptor);
                break;
            default:
                Fail(w, 8509, "This transaction-manager request is not supported here.", inProcedure: false);
                return;
        }
        w.Done(0, 0, 0);
    }
}

/// <summary>A result column as TDS describes it: its type token, length, precision and scale.</summary>
sealed record TdsColumn(string Name, byte Type, int Length, byte Precision = 0, byte Scale = 0)
{
    public const byte IntN = 0x26, BitN = 0x68, FloatN = 0x6D, DecimalN = 0x6A, DateTimeN = 0x6F, Guid = 0x24, NVarChar = 0xE7, VarBinary = 0xA5;
    public const int Max = 0xFFFF;

    public bool IsPlp => (Type == NVarChar || Type == VarBinary) && Length == Max;

    public static TdsColumn From(DbColumn c)
    {
        Type t = c.DataType ?? typeof(string);
        string name = c.ColumnName;
        if (t == typeof(bool)) return new(name, BitN, 1);
        if (t == typeof(byte)) return new(name, IntN, 1);
        if (t == typeof(sbyte) || t == typeof(short)) return new(name, IntN, 2);
        // int, and also BIGINT: SqlClient's callers read COUNT(*) and LAST_INSERT_ID() as int.
        if (t == typeof(ushort) || t == typeof(int) || t == typeof(uint) || t == typeof(long) || t == typeof(ulong)) return new(name, IntN, 4);
        if (t == typeof(float)) return new(name, FloatN, 4);
        if (t == typeof(double)) return new(name, FloatN, 8);
        if (t == typeof(decimal))
        {
            byte precision = (byte)Math.Clamp(c.NumericPrecision ?? 18, 1, 38);
            byte scale = (byte)Math.Min(c.NumericScale ?? 0, precision);
            int length = precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17;
            return new(name, DecimalN, length, precision, scale);
        }
        if (t == typeof(DateTime)) return new(name, DateTimeN, 8);
        if (t == typeof(System.Guid)) return new(name, Guid, 16);
        if (t == typeof(byte[])) return new(name, VarBinary, c.ColumnSize is > 0 and <= 8000 ? 8000 : Max);
        return new(name, NVarChar, c.ColumnSize is > 0 and <= 4000 ? 8000 : Max);
    }
}

/// <summary>Reads the fields of a request payload.</summary>
sealed class TdsReader(byte[] data, int position)
{
    public int Remaining => data.Length - position;
    public byte Peek() => data[position];
    public byte U8() => data[position++];
    public ushort U16() { ushort v = BitConverter.ToUInt16(data, position); position += 2; return v; }
    public int I32() { int v = BitConverter.ToInt32(data, position); position += 4; return v; }
    public long I64() { long v = BitConverter.ToInt64(data, position); position += 8; return v; }
    public byte[] Bytes(int n) { byte[] v = data.AsSpan(position, n).ToArray(); position += n; return v; }
    public string UString(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

    /// <summary>A TYPE_INFO followed by its value, as an RPC parameter carries them.</summary>
    public object TypedValue()
    {
        byte type = U8();
        switch (type)
        {
            case 0x1F: return null;
            case 0x30: return U8();
            case 0x32: return U8() != 0;
            case 0x34: return (short)U16();
            case 0x38: return I32();
            case 0x7F: return I64();
            case 0x3B: return BitConverter.ToSingle(Bytes(4));
            case 0x3E: return BitConverter.ToDouble(Bytes(8));
            case 0x3D: return DateTimeValue(8);
            case 0x26: { U8(); int n = U8(); return n switch { 0 => null, 1 => U8(), 2 => (short)U16(), 4 => I32(), _ => I64() }; }
            case 0x68: { U8(); int n = U8(); return n == 0 ? null : U8() != 0; }
            case 0x6D: { U8(); int n = U8(); return n == 0 ? null : n == 4 ? BitConverter.ToSingle(Bytes(4)) : BitConverter.ToDouble(Bytes(8)); }
            case 0x6F: { U8(); int n = U8(); return n == 0 ? null : DateTimeValue(n); }
            case 0x24: { U8(); int n = U8(); return n == 0 ? null : new Guid(Bytes(16)).ToString(); }
            case 0x6A:
            case 0x6C:
                {
                    U8(); U8();
                    byte scale = U8();
                    int n = U8();
                    if (n == 0) return null;
                    bool positive = U8() == 1;
                    decimal value = (decimal)new BigInteger(Bytes(n - 1), isUnsigned: true) / (decimal)BigInteger.Pow(10, scale);
                    return positive ? value : -value;
                }
            case 0x28: { int n = U8(); return n == 0 ? null : DateValue(); }
            case 0x2A:
                {
                    byte scale = U8();
                    int n = U8();
                    if (n == 0) return null;
                    long time = 0;
                    byte[] bytes = Bytes(n - 3);
                    for (int i = bytes.Length - 1; i >= 0; i--) time = time << 8 | bytes[i];
                    return DateValue().AddTicks(time * (long)Math.Pow(10, 7 - scale));
                }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                {
                    ushort max = U16();
                    if (type != 0xA5 && type != 0xAD) Bytes(5);
                    byte[] raw = max == 0xFFFF ? Plp() : ShortLengthBytes();
                    if (raw == null) return null;
                    return type switch { 0xE7 or 0xEF => Encoding.Unicode.GetString(raw), 0xA7 or 0xAF => Encoding.Latin1.GetString(raw), _ => raw };
                }
            default: throw new NotSupportedException($"TDS type 0x{type:X2}");
        }
    }

    DateTime DateTimeValue(int n)
    {
        if (n == 4)
            return new DateTime(1900, 1, 1).AddDays(U16()).AddMinutes(U16());
        int days = I32();
        uint ticks300 = (uint)I32();
        return new DateTime(1900, 1, 1).AddDays(days).AddTicks(ticks300 * TimeSpan.TicksPerSecond / 300);
    }

    DateTime DateValue()
    {
        byte[] b = Bytes(3);
        return DateTime.MinValue.AddDays(b[0] | b[1] << 8 | b[2] << 16);
    }

    byte[] ShortLengthBytes()
    {
        ushort n = U16();
        return n == 0xFFFF ? null : Bytes(n);
    }

    byte[] Plp()
    {
        if ((ulong)I64() == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int chunk = I32(); chunk != 0; chunk = I32())
            ms.Write(Bytes(chunk));
        return ms.ToArray();
    }
}

/// <summary>Builds the tokens of a reply.</summary>
sealed class TdsWriter
{
    public const byte DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    readonly MemoryStream ms = new();

    public byte[] ToArray() => ms.ToArray();
    void U8(int v) => ms.WriteByte((byte)v);
    void U16(int v) { U8(v); U8(v >> 8); }
    void I32(int v) => ms.Write(BitConverter.GetBytes(v));
    void I64(long v) => ms.Write(BitConverter.GetBytes(v));
    void Bytes(byte[] v) => ms.Write(v);
    void BVarChar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    void BVarByte(byte[] v) { U8(v.Length); Bytes(v); }

    void Token(byte token, Action<TdsWriter> body)
    {
        var inner = new TdsWriter();
        body(inner);
        byte[] bytes = inner.ToArray();
        U8(token);
        U16(bytes.Length);
        Bytes(bytes);
    }

    public void PreLoginResponse()
    {
        // VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS, terminator; then their data from offset 26.
        (byte Option, int Offset, int Length)[] options = [(0, 26, 6), (1, 32, 1), (2, 33, 1), (3, 34, 4), (4, 38, 1)];
        foreach (var (option, offset, length) in options)
        {
            U8(option);
            U8(offset >> 8); U8(offset);
            U8(length >> 8); U8(length);
        }
        U8(0xFF);
        Bytes([10, 50, 0x06, 0x40, 0, 0, 0x02, 0x00, 0, 0, 0, 0, 0x00]);
    }

    public void EnvChange(byte type, string newValue, string oldValue) =>
        Token(0xE3, t => { t.U8(type); t.BVarChar(newValue); t.BVarChar(oldValue); });

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue) =>
        Token(0xE3, t => { t.U8(type); t.BVarByte(newValue); t.BVarByte(oldValue); });

    public void LoginAck() =>
        Token(0xAD, t => { t.U8(1); t.Bytes([0x74, 0x00, 0x00, 0x04]); t.BVarChar("Microsoft SQL Server"); t.Bytes([10, 50, 0x06, 0x40]); });

    public void Error(int number, string message) =>
        Token(0xAA, t =>
        {
            // Every error goes out with state 1 and severity 16 whatever its cause, while SQL
            // Server varies both.
            t.I32(number); t.U8(1); t.U8(16);
            t.U16(message.Length); t.Bytes(Encoding.Unicode.GetBytes(message));
            t.BVarChar("SqlServerStandIn"); t.BVarChar(""); t.I32(1);
        });

    public void Done(int status, int command, long rows, byte token = DoneToken)
    {
        U8(token); U16(status); U16(command); I64(rows);
    }

    public void ReturnStatus(int value)
    {
        U8(0x79); I32(value);
    }

    public void ColumnMetadata(TdsColumn[] columns)
    {
        U8(0x81);
        U16(columns.Length);
        foreach (TdsColumn c in columns)
        {
            I32(0);
            U16(0x0001);
            U8(c.Type);
            switch (c.Type)
            {
                case TdsColumn.NVarChar: U16(c.Length); Bytes(Collation); break;
                case TdsColumn.VarBinary: U16(c.Length); break;
                case TdsColumn.DecimalN: U8(c.Length); U8(c.Precision); U8(c.Scale); break;
                default: U8(c.Length); break;
            }
            BVarChar(c.Name);
        }
    }

    public void Row(TdsColumn[] columns, object[] values)
    {
        U8(0xD1);
        for (int i = 0; i < columns.Length; i++)
        {
            TdsColumn c = columns[i];
            object v = values[i];
            if (v == null || v is DBNull)
            {
                if (c.IsPlp) I64(-1);
                else if (c.Type == TdsColumn.NVarChar || c.Type == TdsColumn.VarBinary) U16(0xFFFF);
                else U8(0);
                continue;
            }
            switch (c.Type)
            {
                case TdsColumn.IntN:
                    U8(c.Length);
                    if (c.Length == 1) U8(Convert.ToByte(v));
                    else if (c.Length == 2) U16(Convert.ToInt16(v));
                    else I32(Convert.ToInt32(v));
                    break;
                case TdsColumn.BitN: U8(1); U8(Convert.ToBoolean(v) ? 1 : 0); break;
                case TdsColumn.FloatN:
                    U8(c.Length);
                    Bytes(c.Length == 4 ? BitConverter.GetBytes(Convert.ToSingle(v)) : BitConverter.GetBytes(Convert.ToDouble(v)));
                    break;
                case TdsColumn.DecimalN:
                    {
                        decimal d = Math.Round(Convert.ToDecimal(v), c.Scale);
                        var magnitude = new BigInteger(Math.Abs(d) * (decimal)BigInteger.Pow(10, c.Scale));
                        byte[] bytes = new byte[c.Length - 1];
                        magnitude.ToByteArray(isUnsigned: true).CopyTo(bytes, 0);
                        U8(c.Length); U8(d >= 0 ? 1 : 0); Bytes(bytes);
                        break;
                    }
                case TdsColumn.DateTimeN:
                    {
                        DateTime dt = Convert.ToDateTime(v);
                        U8(8);
                        I32((dt.Date - new DateTime(1900, 1, 1)).Days);
                        I32((int)Math.Min(25919999, Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond)));
                        break;
                    }
                case TdsColumn.Guid: U8(16); Bytes(((Guid)v).ToByteArray()); break;
                default:
                    {
                        byte[] bytes = v as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                        if (c.IsPlp)
                        {
                            I64(bytes.Length);
                            if (bytes.Length > 0) { I32(bytes.Length); Bytes(bytes); }
                            I32(0);
                        }
                        else
                        {
                            U16(bytes.Length);
                            Bytes(bytes);
                        }
                        break;
                    }
            }
        }
    }
}
