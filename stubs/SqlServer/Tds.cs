// Stands in for Microsoft SQL Server: the TDS 7.4 wire format that System.Data.SqlClient speaks
// (packets, PRELOGIN, LOGIN7, SQL batch, RPC, transaction manager requests, result tokens).
using System.Buffers.Binary;
using System.Numerics;
using System.Text;
using NpgsqlTypes;

namespace SqlServerStub;

/// <summary>A typed value as the client sent it (RPC parameter) or as a variable holds it.</summary>
sealed class Value
{
    public string Name = "";
    public object? Data;
    public NpgsqlDbType Type = NpgsqlDbType.Text;
    public bool Output;
    public Value() { }
    public Value(object? data, NpgsqlDbType type) { Data = data; Type = type; }
}

/// <summary>Reads whole TDS messages from the client and writes responses in packets.</summary>
sealed class TdsStream(Stream s)
{
    public int PacketSize = 4096;
    byte packetId;

    public (byte type, byte status, byte[] data)? Read()
    {
        var ms = new MemoryStream();
        byte type = 0, status = 0, first = 0;
        var header = new byte[8];
        do
        {
            if (!Fill(header)) return null;
            type = header[0];
            status = header[1];
            if (ms.Length == 0) first = status;
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!Fill(body)) return null;
            ms.Write(body);
        } while ((status & 1) == 0);
        return (type, first, ms.ToArray());
    }

    bool Fill(byte[] b)
    {
        for (int n = 0; n < b.Length;)
        {
            int r = s.Read(b, n, b.Length - n);
            if (r <= 0) return false;
            n += r;
        }
        return true;
    }

    public void Write(byte type, byte[] data)
    {
        int max = PacketSize - 8, pos = 0;
        do
        {
            int n = Math.Min(max, data.Length - pos);
            var p = new byte[n + 8];
            p[0] = type;
            p[1] = (byte)(pos + n >= data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(2), (ushort)(n + 8));
            // Only type, status, length and packet id are filled in; the SPID and window bytes
            // stay zero, whereas SQL Server puts the session's process id into each packet it
            // sends.
            p[6] = ++packetId;
            Array.Copy(data, pos, p, 8, n);
            s.Write(p);
            pos += n;
        } while (pos < data.Length);
        s.Flush();
    }
}

/// <summary>Cursor over a received message.</summary>
sealed class TdsReader(byte[] b, int pos = 0)
{
    public int Pos = pos;
    public byte[] Buffer => b;
    public bool More => Pos < b.Length;
    public byte Byte() => b[Pos++];
    public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(Pos)); Pos += 2; return v; }
    public int Int() { var v = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(Pos)); Pos += 4; return v; }
    public long Long() { var v = BinaryPrimitives.ReadInt64LittleEndian(b.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var v = b.AsSpan(Pos, n).ToArray(); Pos += n; return v; }
    public string Chars(int n) { var v = Encoding.Unicode.GetString(b, Pos, n * 2); Pos += n * 2; return v; }
    public string BVarChar() => Chars(Byte());
    public string UsVarChar() => Chars(UShort());

    /// <summary>Skips ALL_HEADERS and returns the transaction descriptor if one is present.</summary>
    public void SkipAllHeaders()
    {
        // The block is skipped by its leading total length and none of its headers is read, so a
        // transaction descriptor sent by the client is dropped, while SQL Server uses it to tie
        // the request to an open transaction.
        int start = Pos, total = Int();
        Pos = start + total;
    }

    byte[]? Plp()
    {
        ulong total = (ulong)Long();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int n; (n = Int()) != 0;) ms.Write(Bytes(n));
        return ms.ToArray();
    }

    /// <summary>Reads TYPE_INFO and the value that follows, as RPC parameters carry them.</summary>
    public Value TypedValue()
    {
        byte t = Byte();
        switch (t)
        {
            case 0x26: case 0x30: case 0x34: case 0x38: case 0x7F: // INTN and fixed integers
            {
                int len = t switch { 0x30 => 1, 0x34 => 2, 0x38 => 4, 0x7F => 8, _ => Byte() };
                int n = t == 0x26 ? Byte() : len;
                object? v = n switch { 0 => null, 1 => (int)Byte(), 2 => (int)(short)UShort(), 4 => Int(), _ => Long() };
                return new Value(v, len == 8 ? NpgsqlDbType.Bigint : NpgsqlDbType.Integer);
            }
            case 0x68: case 0x32: // BITN, BIT
            {
                if (t == 0x68) Byte();
                int n = t == 0x68 ? Byte() : 1;
                return new Value(n == 0 ? null : (short)Byte(), NpgsqlDbType.Smallint);
            }
            case 0x6A: case 0x6C: // DECIMALN, NUMERICN
            {
                Byte(); Byte(); byte scale = Byte();
                int n = Byte();
                if (n == 0) return new Value(null, NpgsqlDbType.Numeric);
                bool pos = Byte() == 1;
                var mag = new BigInteger(Bytes(n - 1), isUnsigned: true);
                var d = (decimal)mag / (decimal)BigInteger.Pow(10, scale);
                return new Value(pos ? d : -d, NpgsqlDbType.Numeric);
            }
            case 0x6D: case 0x3E: case 0x3B: // FLTN, FLOAT, REAL
            {
                int n = t == 0x6D ? Byte() : t == 0x3E ? 8 : 4;
                if (t == 0x6D) n = Byte();
                if (n == 0) return new Value(null, NpgsqlDbType.Double);
                return new Value(n == 4 ? BitConverter.Int32BitsToSingle(Int()) : BitConverter.Int64BitsToDouble(Long()), NpgsqlDbType.Double);
            }
            case 0x6E: case 0x3C: case 0x7A: // MONEYN, MONEY, SMALLMONEY
            {
                int n = t == 0x6E ? Byte() : t == 0x3C ? 8 : 4;
                if (t == 0x6E) n = Byte();
                if (n == 0) return new Value(null, NpgsqlDbType.Numeric);
                long raw = n == 4 ? Int() : ((long)Int() << 32) | (uint)Int();
                return new Value(raw / 10000m, NpgsqlDbType.Numeric);
            }
            case 0x6F: case 0x3D: case 0x3A: // DATETIMN, DATETIME, SMALLDATETIME
            {
                int n = t == 0x6F ? Byte() : t == 0x3D ? 8 : 4;
                if (t == 0x6F) n = Byte();
                if (n == 0) return new Value(null, NpgsqlDbType.Timestamp);
                var baseDate = new DateTime(1900, 1, 1);
                DateTime v = n == 4
                    ? baseDate.AddDays(UShort()).AddMinutes(UShort())
                    : baseDate.AddDays(Int()).AddTicks((long)Math.Round((uint)Int() * (TimeSpan.TicksPerSecond / 300.0)));
                return new Value(v, NpgsqlDbType.Timestamp);
            }
            case 0x28: // DATEN
            {
                int n = Byte();
                return new Value(n == 0 ? null : DateTime.MinValue.AddDays(Int24()), NpgsqlDbType.Date);
            }
            case 0x29: case 0x2A: case 0x2B: // TIMEN, DATETIME2N, DATETIMEOFFSETN
            {
                byte scale = Byte();
                int n = Byte();
                var type = t == 0x29 ? NpgsqlDbType.Time : t == 0x2A ? NpgsqlDbType.Timestamp : NpgsqlDbType.TimestampTz;
                if (n == 0) return new Value(null, type);
                int tl = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                var tb = new byte[8];
                Array.Copy(Bytes(tl), tb, tl);
                long ticks = BitConverter.ToInt64(tb) * (long)Math.Pow(10, 7 - scale);
                if (t == 0x29) return new Value(new TimeSpan(ticks), type);
                var v = DateTime.MinValue.AddDays(Int24()).AddTicks(ticks);
                if (t == 0x2B) { var off = (short)UShort(); return new Value(new DateTimeOffset(v, TimeSpan.Zero).ToOffset(TimeSpan.FromMinutes(off)), type); }
                return new Value(v, type);
            }
            case 0x24: // GUID
            {
                Byte();
                int n = Byte();
                return new Value(n == 0 ? null : new Guid(Bytes(16)), NpgsqlDbType.Uuid);
            }
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: // NVARCHAR, VARCHAR, NCHAR, CHAR
            {
                int max = UShort();
                Bytes(5);
                var enc = t is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1;
                byte[]? raw = max == 0xFFFF ? Plp() : Short();
                return new Value(raw == null ? null : enc.GetString(raw), NpgsqlDbType.Citext);
            }
            case 0xA5: case 0xAD: // BIGVARBINARY, BIGBINARY
            {
                int max = UShort();
                return new Value(max == 0xFFFF ? Plp() : Short(), NpgsqlDbType.Bytea);
            }
            case 0x63: case 0x23: case 0x22: // NTEXT, TEXT, IMAGE
            {
                Int();
                if (t != 0x22) Bytes(5);
                int n = Int();
                byte[]? raw = n == -1 ? null : Bytes(n);
                if (t == 0x22) return new Value(raw, NpgsqlDbType.Bytea);
                return new Value(raw == null ? null : (t == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(raw), NpgsqlDbType.Citext);
            }
            case 0xF1: // XML
            {
                if (Byte() != 0) { BVarChar(); BVarChar(); UsVarChar(); }
                var raw = Plp();
                return new Value(raw == null ? null : Encoding.Unicode.GetString(raw), NpgsqlDbType.Citext);
            }
            default:
                // Types not listed, such as sql_variant, UDT or table-valued parameters, end in
                // error 8016 here, while SQL Server accepts them as RPC parameters.
                throw new TdsError(8016, $"The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Type 0x{t:X2} is not supported.");
        }
    }

    byte[]? Short() { int n = UShort(); return n == 0xFFFF ? null : Bytes(n); }
    int Int24() { int v = b[Pos] | b[Pos + 1] << 8 | b[Pos + 2] << 16; Pos += 3; return v; }
}

/// <summary>An error to send to the client with SQL Server's number.</summary>
sealed class TdsError(int number, string message, byte @class = 16, byte state = 1) : Exception(message)
{
    public int Number = number;
    public byte Class = @class;
    public byte State = state;
}

/// <summary>One column of a result set and how its values go on the wire.</summary>
sealed class Column
{
    public string Name = "";
    public byte Type;      // 0x26 INTN, 0x68 BITN, 0x6A DECIMALN, 0x6D FLTN, 0xE7 NVARCHAR, 0xA5 BIGVARBINARY, 0x28 DATEN, 0x2A DATETIME2N, 0x29 TIMEN, 0x24 GUID
    public byte Length;
    public byte Scale;
}

/// <summary>Builds the tokens of one response message.</summary>
sealed class TdsWriter
{
    public readonly MemoryStream Ms = new();
    static readonly byte[] Collation = [0x19, 0x04, 0xD0, 0x00, 0x00]; // Cyrillic_General_CI_AS

    public void Byte(int v) => Ms.WriteByte((byte)v);
    public void UShort(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); Ms.Write(b); }
    public void Int(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); Ms.Write(b); }
    public void Long(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); Ms.Write(b); }
    public void Bytes(byte[] v) => Ms.Write(v);
    public void BVarChar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// <summary>Writes a token whose 2-byte length is filled in after its body.</summary>
    public void Sized(byte token, Action body)
    {
        Byte(token);
        long at = Ms.Position;
        UShort(0);
        body();
        long end = Ms.Position;
        Ms.Position = at;
        UShort((int)(end - at - 2));
        Ms.Position = end;
    }

    public void EnvChange(int type, string newValue, string oldValue) =>
        Sized(0xE3, () => { Byte(type); BVarChar(newValue); BVarChar(oldValue); });

    public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue) =>
        Sized(0xE3, () => { Byte(type); Byte(newValue.Length); Bytes(newValue); Byte(oldValue.Length); Bytes(oldValue); });

    public void Message(bool error, int number, string text, byte @class, byte state = 1, string proc = "") =>
        Sized(error ? (byte)0xAA : (byte)0xAB, () =>
        {
            Int(number); Byte(state); Byte(@class);
            // The server name and the line number are fixed, whereas SQL Server sends its own
            // instance name and the batch line that raised the message.
            UsVarChar(text); BVarChar("VELSABEX"); BVarChar(proc); Int(1);
        });

    public void LoginAck(uint tdsVersion) => Sized(0xAD, () =>
    {
        Byte(1);
        Span<byte> v = stackalloc byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(v, tdsVersion);
        Ms.Write(v);
        BVarChar("Microsoft SQL Server");
        // The program version bytes are fixed, unlike SQL Server, which reports its own build
        // here.
        Byte(16); Byte(0); Byte(0x0F); Byte(0xA3);
    });

    public void Done(byte token, int status, int curCmd, long count)
    {
        Byte(token); UShort(status); UShort(curCmd); Long(count);
    }

    public void ReturnStatus(int v) { Byte(0x79); Int(v); }

    public void ColMetadata(List<Column> cols)
    {
        Byte(0x81);
        UShort(cols.Count);
        foreach (var c in cols)
        {
            // User type 0 and the same flags go out for each column, whereas SQL Server derives
            // them from each column's definition.
            Int(0);
            UShort(0x0009);
            TypeInfo(c);
            BVarChar(c.Name);
        }
    }

    void TypeInfo(Column c)
    {
        Byte(c.Type);
        switch (c.Type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x24: Byte(c.Length); break;
            // Precision is always 38 with a 17-byte value, whereas SQL Server sends the column's
            // own precision and the matching length.
            case 0x6A: Byte(17); Byte(38); Byte(c.Scale); break;
            // Each NVARCHAR column carries this one collation, whereas SQL Server sends the
            // collation of each column.
            case 0xE7: UShort(0xFFFF); Bytes(Collation); break;
            case 0xA5: UShort(0xFFFF); break;
            case 0x2A: case 0x29: Byte(7); break;
        }
    }

    public void Row(List<Column> cols, object?[] values)
    {
        Byte(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i], values[i]);
    }

    public void ReturnValue(int ordinal, string name, Column c, object? v)
    {
        Byte(0xAC); UShort(ordinal); BVarChar(name); Byte(1); Int(0); UShort(0x0009);
        TypeInfo(c);
        Value(c, v);
    }

    void Value(Column c, object? v)
    {
        bool plp = c.Type is 0xE7 or 0xA5;
        if (v == null || v is DBNull)
        {
            if (plp) Long(-1); else Byte(0);
            return;
        }
        switch (c.Type)
        {
            case 0x26:
                Byte(c.Length);
                if (c.Length == 8) Long(Convert.ToInt64(v)); else Int(Convert.ToInt32(v));
                break;
            case 0x68: Byte(1); Byte(v is bool b ? (b ? 1 : 0) : Convert.ToInt64(v) != 0 ? 1 : 0); break;
            case 0x6D: Byte(8); Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v))); break;
            case 0x24: Byte(16); Bytes(((Guid)v).ToByteArray()); break;
            case 0x6A:
            {
                var d = Convert.ToDecimal(v);
                var bits = decimal.GetBits(d);
                int scale = (bits[3] >> 16) & 0xFF;
                var mag = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                mag = scale <= c.Scale ? mag * BigInteger.Pow(10, c.Scale - scale) : mag / BigInteger.Pow(10, scale - c.Scale);
                var raw = new byte[16];
                mag.TryWriteBytes(raw, out _, isUnsigned: true);
                Byte(17); Byte(d < 0 ? 0 : 1); Bytes(raw);
                break;
            }
            case 0x28: Byte(3); Int24(((DateTime)v).Date.Subtract(DateTime.MinValue).Days); break;
            case 0x2A:
            {
                var dt = v is DateTimeOffset o ? o.LocalDateTime : (DateTime)v;
                Byte(8); Int40(dt.TimeOfDay.Ticks); Int24(dt.Date.Subtract(DateTime.MinValue).Days);
                break;
            }
            case 0x29: Byte(5); Int40(((TimeSpan)v).Ticks); break;
            default:
            {
                var raw = v as byte[] ?? Encoding.Unicode.GetBytes(v as string ?? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? "");
                Long(raw.Length);
                if (raw.Length > 0) { Int(raw.Length); Bytes(raw); }
                Int(0);
                break;
            }
        }
    }

    void Int24(int v) { Byte(v); Byte(v >> 8); Byte(v >> 16); }
    void Int40(long v) { for (int i = 0; i < 5; i++) Byte((int)(v >> (8 * i))); }

    /// <summary>The wire type for values of a .NET type read from PostgreSQL.</summary>
    public static Column ColumnFor(string name, Type t, string pgType)
    {
        var c = new Column { Name = name };
        if (t == typeof(bool) || t == typeof(short)) { c.Type = 0x68; c.Length = 1; }
        else if (t == typeof(int)) { c.Type = 0x26; c.Length = 4; }
        else if (t == typeof(long)) { c.Type = 0x26; c.Length = 8; }
        else if (t == typeof(decimal)) c.Type = 0x6A;
        else if (t == typeof(double) || t == typeof(float)) { c.Type = 0x6D; c.Length = 8; }
        else if (t == typeof(Guid)) { c.Type = 0x24; c.Length = 16; }
        else if (t == typeof(byte[])) c.Type = 0xA5;
        else if (t == typeof(DateTime) || t == typeof(DateTimeOffset)) c.Type = pgType == "date" ? (byte)0x28 : (byte)0x2A;
        else if (t == typeof(TimeSpan) && pgType.StartsWith("time")) c.Type = 0x29;
        else c.Type = 0xE7;
        return c;
    }
}
