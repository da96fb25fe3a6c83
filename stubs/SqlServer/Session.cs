// Stands in for Microsoft SQL Server: one client connection. It answers the TDS requests, runs
// T-SQL statement by statement (control flow and procedures interpreted here, queries and DDL
// rewritten for PostgreSQL) and reports results and errors the way SQL Server does.
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStub;

/// <summary>Variables and the RETURN value of one batch, dynamic SQL or procedure call.</summary>
sealed class Ctx
{
    public readonly Dictionary<string, Value> Vars = new(StringComparer.OrdinalIgnoreCase);
    public int? Ret;
    public bool Break;
}

sealed class Procedure
{
    public string Name = "";
    public List<(string Name, string Type, List<Node>? Default)> Params = [];
    public List<Stmt> Body = [];
}

sealed partial class Session(TcpClient client)
{
    static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, string>> Names = new();
    static readonly object SetupLock = new();

    readonly TdsStream tds = new(client.GetStream());
    NpgsqlConnection pg = null!;
    ConcurrentDictionary<string, string> names = null!;
    TdsWriter w = new();
    string db = "", login = "";
    bool nocount;
    int tranCount;
    long tranId;
    byte doneToken = 0xFD;
    long rowCount;
    int depth;

    public void Run()
    {
        try
        {
            while (tds.Read() is { } msg)
            {
                w = new TdsWriter();
                var r = new TdsReader(msg.data);
                switch (msg.type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: if (!Login(r)) { Send(); return; } break;
                    case 0x01:
                        if ((msg.status & 0x08) != 0) Reset();
                        r.SkipAllHeaders();
                        Request(() => RunBatch(r.Chars((msg.data.Length - r.Pos) / 2), new Ctx()), 0xFD);
                        break;
                    case 0x03:
                        if ((msg.status & 0x08) != 0) Reset();
                        r.SkipAllHeaders();
                        Rpc(r);
                        break;
                    case 0x0E:
                        if ((msg.status & 0x08) != 0) Reset();
                        r.SkipAllHeaders();
                        Request(() => TranRequest(r), 0xFD);
                        break;
                    case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                    default: throw new IOException("unknown message");
                }
                Send();
                if (pg != null && pg.FullState.HasFlag(System.Data.ConnectionState.Broken)) break; // the client's pool drops this connection
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            pg?.Dispose();
            client.Dispose();
        }
    }

    void Send() => tds.Write(0x04, w.Ms.ToArray());

    void PreLogin()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then the option data.
        byte[] data = [16, 0, 0x0F, 0xA3, 0, 0, 2, 0, 0, 0, 0, 0, 0];
        (byte token, int len)[] opts = [(0, 6), (1, 1), (2, 1), (3, 4), (4, 1)];
        int off = opts.Length * 5 + 1, pos = 0;
        foreach (var (token, len) in opts)
        {
            w.Byte(token); w.Byte((off + pos) >> 8); w.Byte(off + pos); w.Byte(len >> 8); w.Byte(len);
            pos += len;
        }
        w.Byte(0xFF);
        w.Bytes(data);
    }

    bool Login(TdsReader r)
    {
        r.Int();
        uint version = (uint)r.Int();
        int packetSize = r.Int();
        string Field(int at, bool password = false)
        {
            var fr = new TdsReader(r.Buffer, at);
            int off = fr.UShort(), len = fr.UShort();
            fr.Pos = off;
            if (!password) return fr.Chars(len);
            var b = fr.Bytes(len * 2);
            for (int i = 0; i < b.Length; i++) b[i] = (byte)(((b[i] ^ 0xA5) << 4 | (b[i] ^ 0xA5) >> 4) & 0xFF);
            return Encoding.Unicode.GetString(b);
        }
        if (Program.Trace) Console.Error.WriteLine($"LOGIN7 TDS version 0x{version:X8}, packet size {packetSize}, flags3 0x{r.Buffer[27]:X2}");
        login = Field(40);
        var password = Field(44, true);
        db = Field(68);
        // A login that names no database gets one fixed database, not the login's default database
        // as in SQL Server.
        if (db == "") db = "velsabex";
        var cs = new NpgsqlConnectionStringBuilder(Program.PgConnection)
        {
            Username = login, Password = password, Database = db, SearchPath = "dbo,tsql,public", Enlist = false,
            Pooling = false, IncludeErrorDetail = true,
        };
        try
        {
            pg = new NpgsqlConnection(cs.ConnectionString);
            pg.Open();
            Setup();
        }
        catch (NpgsqlException ne)
        {
            pg = null!;
            var e = ne as PostgresException;
            if (e == null) Console.Error.WriteLine(ne.Message);
            bool disabled = e?.SqlState == "28000" && e.MessageText.Contains("not permitted");
            w.Message(true, disabled ? 18470 : e?.SqlState is "3D000" ? 4060 : 18456,
                disabled ? $"Login failed for user '{login}'. Reason: The account is disabled." :
                e?.SqlState == "3D000" ? $"Cannot open database \"{db}\" requested by the login. The login failed." : $"Login failed for user '{login}'.", 14);
            w.Done(0xFD, 0x02, 0, 0);
            return false;
        }
        tds.PacketSize = packetSize is >= 512 and <= 32767 ? packetSize : 4096;
        w.EnvChange(1, db, "master");
        w.EnvChangeBytes(7, [0x19, 0x04, 0xD0, 0x00, 0x00], []);
        w.EnvChange(2, "us_english", "");
        w.LoginAck(version is 0x74000004 or 0x730B0003 or 0x72090002 ? version : 0x74000004);
        w.EnvChange(4, tds.PacketSize.ToString(), tds.PacketSize.ToString());
        w.Done(0xFD, 0, 0, 0);
        return true;
    }

    /// <summary>Creates the helper schemas once per database and loads the spellings of names.</summary>
    void Setup()
    {
        lock (SetupLock)
        {
            using (var c = new NpgsqlCommand("select to_regclass('tsql.names') is not null", pg))
                if (!(bool)c.ExecuteScalar()!)
                {
                    using var s = typeof(Session).Assembly.GetManifestResourceStream("setup.sql")!;
                    using var c2 = new NpgsqlCommand(new StreamReader(s).ReadToEnd(), pg);
                    c2.ExecuteNonQuery();
                    pg.ReloadTypes();
                    Names[db] = new ConcurrentDictionary<string, string>();
                }
            names = Names.GetOrAdd(db, _ => new ConcurrentDictionary<string, string>());
            using var c3 = new NpgsqlCommand("select lname, name from tsql.names", pg);
            using var rd = c3.ExecuteReader();
            while (rd.Read()) names[rd.GetString(0)] = rd.GetString(1);
        }
    }

    /// <summary>What pooled connections ask for on reuse: a session as new.</summary>
    void Reset()
    {
        // Only the open transaction and NOCOUNT are reset; SQL Server's connection reset also
        // drops the session's temporary tables and restores its other SET options.
        if (tranCount > 0) { Pg("ROLLBACK"); tranCount = 0; w.EnvChangeBytes(10, [], BitConverter.GetBytes(tranId)); }
        nocount = false;
    }

    /// <summary>Runs one request, turning an error into SQL Server's error tokens, and closes it.</summary>
    void Request(Action run, byte token, byte final = 0xFD)
    {
        doneToken = token;
        try
        {
            run();
            w.Done(final, 0, 0, 0);
        }
        catch (Exception e)
        {
            Fail(e);
            w.Done(final, 0x02, 0, 0);
        }
    }

    void Fail(Exception e)
    {
        var err = e as TdsError ?? (e is PostgresException pe ? MapError(pe) : new TdsError(50000, e.Message));
        if (e is not TdsError && e is not PostgresException) Console.Error.WriteLine(e);
        w.Message(true, err.Number, err.Message, err.Class, err.State);
    }

    void TranRequest(TdsReader r)
    {
        int type = r.UShort();
        switch (type)
        {
            case 5:
                int iso = r.Byte();
                Begin(iso switch { 1 => "READ UNCOMMITTED", 3 => "REPEATABLE READ", 4 or 5 => "SERIALIZABLE", _ => "READ COMMITTED" });
                break;
            case 7: Commit(); break;
            case 8: Rollback(); break;
            case 9: Pg("SAVEPOINT " + TSql.Q(r.BVarChar())); break;
            default: throw new TdsError(3933, "Distributed transactions are not supported.");
        }
    }

    void Begin(string iso = "READ COMMITTED")
    {
        if (tranCount++ > 0) return;
        Pg("BEGIN ISOLATION LEVEL " + iso);
        w.EnvChangeBytes(8, BitConverter.GetBytes(++tranId), []);
    }

    void Commit()
    {
        if (tranCount == 0) throw new TdsError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--tranCount > 0) return;
        Pg("COMMIT");
        w.EnvChangeBytes(9, [], BitConverter.GetBytes(tranId));
    }

    void Rollback()
    {
        if (tranCount == 0) throw new TdsError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        tranCount = 0;
        Pg("ROLLBACK");
        w.EnvChangeBytes(10, [], BitConverter.GetBytes(tranId));
    }

    void Pg(string sql)
    {
        if (Program.Trace) Console.Error.WriteLine("PG: " + sql);
        using var c = new NpgsqlCommand(sql, pg);
        c.ExecuteNonQuery();
    }

    // ---------- RPC ----------

    void Rpc(TdsReader r)
    {
        int nameLen = r.UShort();
        string name = nameLen == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Chars(nameLen);
        r.UShort();
        var args = new List<Value>();
        while (r.More)
        {
            byte peek = r.Buffer[r.Pos];
            if (peek is 0x80 or 0xFF) break;
            var pname = r.BVarChar();
            byte status = r.Byte();
            var v = r.TypedValue();
            v.Name = pname;
            v.Output = (status & 1) != 0;
            args.Add(v);
        }
        int ret = 0;
        bool keepNocount = nocount; // SET options inside sp_executesql or a procedure end with it
        Request(() =>
        {
            var bare = name.Split('.').Last().Trim('[', ']');
            if (bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                var ctx = new Ctx();
                var types = args.Count > 1 && args[1].Name is "" or "@params" or "@parameters" ? Types.Declarations(args[1].Data as string ?? "") : [];
                foreach (var a in args.Skip(types.Count > 0 || args.Count > 1 && args[1].Name == "" ? 2 : 1))
                    ctx.Vars[a.Name] = a;
                RunBatch(args[0].Data as string ?? "", ctx);
            }
            else ret = CallProc(bare, args);
            w.ReturnStatus(ret);
        }, 0xFF, 0xFE);
        nocount = keepNocount;
    }

    // ---------- statements ----------

    static readonly ConcurrentDictionary<string, List<Stmt>> Parsed = new();

    void RunBatch(string text, Ctx ctx)
    {
        var stmts = Parsed.GetOrAdd(text, t => TSql.Parse(TSql.Tokenize(t)));
        if (Parsed.Count > 5000) Parsed.Clear();
        RunList(stmts, ctx);
    }

    void RunList(List<Stmt> list, Ctx ctx)
    {
        foreach (var s in list)
        {
            if (ctx.Ret != null || ctx.Break) return;
            Run(s, ctx);
        }
    }

    void Run(Stmt s, Ctx ctx)
    {
        var n = s.Nodes;
        switch (s.Verb)
        {
            case "NOOP": break;
            case "BLOCK": RunList(s.Body, ctx); break;
            case "IF":
                if (Cond(n, ctx)) Run(s.Then!, ctx);
                else if (s.Else != null) Run(s.Else, ctx);
                break;
            case "WHILE":
                for (int guard = 0; !ctx.Break && ctx.Ret == null && Cond(n, ctx); guard++)
                {
                    // This cap of 100000 passes has no counterpart in SQL Server, whose WHILE runs
                    // for as long as its condition holds.
                    if (guard > 100000) throw new TdsError(50000, "WHILE loop runs too long.");
                    Run(s.Then!, ctx);
                }
                ctx.Break = false;
                break;
            case "BREAK": ctx.Break = true; break;
            // CONTINUE does nothing, so the rest of the loop body still runs; in SQL Server it
            // jumps back to the condition.
            case "CONTINUE": break;
            case "RETURN":
                ctx.Ret = n.Count > 1 ? Convert.ToInt32(Scalar(n.Skip(1).ToList(), ctx).Data ?? 0) : 0;
                break;
            case "DECLARE": Declare(n, ctx); break;
            case "SET": Set(n, ctx); break;
            // PRINT sends nothing to the client, unlike SQL Server, which returns the text as an
            // informational message.
            case "PRINT": break;
            case "USE":
                // USE accepts only the current database and never switches to another, as SQL
                // Server's USE does.
                if (!n[1].Text.Equals(db, StringComparison.OrdinalIgnoreCase)) throw new TdsError(911, $"Database '{n[1].Text}' does not exist.");
                break;
            case "BEGIN": Begin(); break;
            case "COMMIT": Commit(); break;
            // ROLLBACK always undoes the whole transaction, even with a savepoint name, and SAVE
            // sets no savepoint; in SQL Server, ROLLBACK TRANSACTION with a savepoint name returns
            // only to that savepoint.
            case "ROLLBACK": Rollback(); break;
            case "SAVE": break;
            case "THROW":
            {
                var parts = Split(n.Skip(1).ToList());
                // THROW with no arguments, which in SQL Server rethrows the caught error, is
                // refused here.
                if (parts.Count < 3) throw new TdsError(50000, "THROW without arguments is not supported.");
                throw new TdsError(Convert.ToInt32(Scalar(parts[0], ctx).Data), Convert.ToString(Scalar(parts[1], ctx).Data) ?? "", 16, (byte)Convert.ToInt32(Scalar(parts[2], ctx).Data));
            }
            case "RAISERROR":
            {
                var parts = Split(n[1].Items);
                // Only the message and severity are read: the state is ignored, and further
                // arguments are not substituted into %d or %s placeholders as SQL Server does.
                var msg = Convert.ToString(Scalar(parts[0], ctx).Data) ?? "";
                int sev = Convert.ToInt32(Scalar(parts[1], ctx).Data);
                if (sev <= 10) { w.Message(false, 50000, msg, (byte)sev); break; }
                throw new TdsError(50000, msg, (byte)sev);
            }
            case "EXEC": Exec(n, ctx); break;
            case "SELECT" when n.Count > 2 && n[1].Kind == K.Var && n[2].IsOp("="): AssignSelect(n, ctx); break;
            case "SELECT": case "INSERT": case "UPDATE": case "DELETE": case "MERGE": case "WITH":
                Query(n, ctx, true);
                break;
            default: Ddl(s, ctx); break;
        }
    }

    static List<List<Node>> Split(List<Node> items)
    {
        var res = new List<List<Node>> { new() };
        foreach (var x in items)
            if (x.IsOp(",")) res.Add([]); else res[^1].Add(x);
        return res;
    }

    Rewriter NewRewriter(Ctx ctx, List<Value> args) => new()
    {
        ColumnType = (table, column) =>
        {
            using var c = new NpgsqlCommand("SELECT format_type(atttypid, atttypmod) FROM pg_attribute WHERE attrelid = to_regclass($1) AND attname = $2", pg);
            c.Parameters.Add(new NpgsqlParameter { Value = TSql.Q(table) });
            c.Parameters.Add(new NpgsqlParameter { Value = column.ToLowerInvariant() });
            return c.ExecuteScalar() as string;
        },
        Param = name =>
        {
            if (!ctx.Vars.TryGetValue(name, out var v))
            {
                if (name.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase)) v = new Value(rowCount, NpgsqlDbType.Bigint);
                else if (name.Equals("@@TRANCOUNT", StringComparison.OrdinalIgnoreCase)) v = new Value(tranCount, NpgsqlDbType.Integer);
                else if (name.Equals("@@ERROR", StringComparison.OrdinalIgnoreCase)) v = new Value(0, NpgsqlDbType.Integer);
                else throw new TdsError(137, $"Must declare the scalar variable \"{name}\".", 15);
            }
            if (v.Data == null && v.Type == NpgsqlDbType.Citext) return "NULL"; // an untyped null (SqlClient's default nvarchar) fits any column
            int i = args.IndexOf(v);
            if (i < 0) { args.Add(v); i = args.Count - 1; }
            return "$" + (i + 1) + (v.Type == NpgsqlDbType.Citext ? "::citext" : "");
        },
    };

    bool Cond(List<Node> cond, Ctx ctx)
    {
        var v = Eval($"SELECT CASE WHEN {{0}} THEN 1 ELSE 0 END", cond, ctx);
        return Convert.ToInt32(v.Data) == 1;
    }

    Value Scalar(List<Node> expr, Ctx ctx) => Eval("SELECT {0}", expr, ctx);

    Value Eval(string shape, List<Node> expr, Ctx ctx)
    {
        var args = new List<Value>();
        var rw = NewRewriter(ctx, args);
        var sql = shape.Replace("{0}", "(" + rw.Emit(expr) + ")");
        Value res = null!;
        Guard(() =>
        {
            using var c = Command(sql, args);
            using var rd = c.ExecuteReader();
            rd.Read();
            res = new Value(rd.IsDBNull(0) ? null : rd.GetValue(0), TypeOf(rd.GetDataTypeName(0)));
        });
        return res;
    }

    static NpgsqlDbType TypeOf(string pgType) => Types.Db(pgType switch
    {
        "text" or "character varying" or "citext" or "unknown" => "citext",
        "timestamp without time zone" => "timestamp",
        "timestamp with time zone" => "timestamptz",
        var t => t,
    });

    NpgsqlCommand Command(string sql, List<Value> args)
    {
        var c = new NpgsqlCommand(sql, pg) { CommandTimeout = 0 };
        foreach (var a in args)
        {
            var data = a.Data;
            if (a.Type == NpgsqlDbType.Smallint && data is bool b) data = (short)(b ? 1 : 0);
            if (data is DateTime dt && dt.Kind != DateTimeKind.Unspecified) data = DateTime.SpecifyKind(dt, DateTimeKind.Unspecified);
            c.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = a.Type, Value = data ?? DBNull.Value });
        }
        return c;
    }

    void Declare(List<Node> n, Ctx ctx)
    {
        foreach (var item in Split(n.Skip(1).ToList()))
        {
            int eq = item.FindIndex(x => x.IsOp("="));
            var typeNodes = item.GetRange(1, (eq < 0 ? item.Count : eq) - 1).Where(x => !x.Is("AS")).ToList();
            // Table variables are refused, though SQL Server supports DECLARE @t TABLE.
            if (typeNodes.Count > 0 && typeNodes[0].Is("TABLE")) throw new TdsError(50000, "Table variables are not supported.");
            var v = new Value(null, Types.Db(Types.Map(typeNodes, true)));
            ctx.Vars[item[0].Text] = v;
            if (eq > 0) Assign(v, Scalar(item.Skip(eq + 1).ToList(), ctx));
        }
    }

    static void Assign(Value target, Value v)
    {
        object? data = v.Data;
        try
        {
            if (data != null) data = target.Type switch
            {
                NpgsqlDbType.Integer => Convert.ToInt32(data),
                NpgsqlDbType.Bigint => Convert.ToInt64(data),
                NpgsqlDbType.Smallint => (short)(Convert.ToDecimal(data is bool b ? (b ? 1 : 0) : data) != 0 ? 1 : 0),
                NpgsqlDbType.Numeric => Convert.ToDecimal(data),
                NpgsqlDbType.Double => Convert.ToDouble(data),
                NpgsqlDbType.Citext => Convert.ToString(data, System.Globalization.CultureInfo.InvariantCulture),
                NpgsqlDbType.Date or NpgsqlDbType.Timestamp => data is string s ? DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture) : data,
                _ => data,
            };
        }
        catch (FormatException) { throw new TdsError(245, $"Conversion failed when converting the value '{data}' to the type of the variable."); }
        target.Data = data;
    }

    void Set(List<Node> n, Ctx ctx)
    {
        if (n.Count > 2 && n[1].Kind == K.Var)
        {
            if (!ctx.Vars.TryGetValue(n[1].Text, out var v)) throw new TdsError(137, $"Must declare the scalar variable \"{n[1].Text}\".", 15);
            var expr = n.Skip(3).ToList();
            if (n[2].Text is "+=" or "-=" or "*=" or "/=")
                expr = [n[1], new Node { Kind = K.Op, Text = n[2].Text[..1] }, new Node { Kind = K.Group, Items = expr }];
            Assign(v, Scalar(expr, ctx));
            return;
        }
        var opt = n[1].Up;
        // Every SET option other than NOCOUNT and IDENTITY_INSERT ... OFF is accepted and ignored,
        // XACT_ABORT among them, which in SQL Server changes how an error ends a transaction.
        if (opt == "NOCOUNT") nocount = n[2].Is("ON");
        else if (opt == "IDENTITY_INSERT" && n[^1].Is("OFF"))
        {
            int i = 2;
            var table = TSql.ObjName(TSql.Name(n, ref i));
            // Turning IDENTITY_INSERT OFF sets the sequence of the column named id so the next
            // generated value follows the largest id (a max of 7 gives 8; an empty table gives 1),
            // while SQL Server keeps its identity seed in step by itself. ON does nothing, as
            // these columns accept explicit values anyway.
            Pg($"SELECT setval(pg_get_serial_sequence('{table.Replace("'", "''")}', 'id'), greatest(coalesce((SELECT max(id) FROM {table}), 0), 1), (SELECT count(*) > 0 FROM {table}))");
        }
    }

    /// <summary>SELECT @a = expr, @b = expr FROM ...: runs the query and keeps the last row.</summary>
    void AssignSelect(List<Node> n, Ctx ctx)
    {
        var targets = new List<Value>();
        var q = new List<Node> { n[0] };
        int i = 1;
        while (i < n.Count)
        {
            if (!ctx.Vars.TryGetValue(n[i].Text, out var v)) throw new TdsError(137, $"Must declare the scalar variable \"{n[i].Text}\".", 15);
            targets.Add(v);
            i += 2;
            int depthCase = 0;
            for (; i < n.Count; i++)
            {
                if (n[i].Is("CASE")) depthCase++;
                if (n[i].Is("END")) depthCase--;
                if (depthCase == 0 && (n[i].IsOp(",") || n[i].Kind == K.Word && (n[i].Is("FROM") || n[i].Is("WHERE") || n[i].Is("ORDER") || n[i].Is("GROUP")))) break;
                q.Add(n[i]);
            }
            if (i < n.Count && n[i].IsOp(",")) { q.Add(n[i]); i++; continue; }
            break;
        }
        q.AddRange(n.Skip(i));
        var args = new List<Value>();
        var sql = NewRewriter(ctx, args).Emit(q);
        Guard(() =>
        {
            using var c = Command(sql, args);
            using var rd = c.ExecuteReader();
            rowCount = 0;
            while (rd.Read())
            {
                rowCount++;
                for (int k = 0; k < targets.Count; k++) Assign(targets[k], new Value(rd.IsDBNull(k) ? null : rd.GetValue(k), targets[k].Type));
            }
        });
    }

    /// <summary>Runs a query or DML statement and writes its results.</summary>
    void Query(List<Node> n, Ctx ctx, bool savepoint)
    {
        var args = new List<Value>();
        var rw = NewRewriter(ctx, args);
        var sql = rw.Emit(n, true);
        if (Program.Trace) Console.Error.WriteLine("PG: " + sql);
        if (n[0].Up is "SELECT" or "WITH" && !n.Any(x => x.Is("INSERT") || x.Is("UPDATE") || x.Is("DELETE") || x.Is("MERGE"))) AwaitWriters(n);
        bool sp = savepoint && tranCount > 0;
        if (sp) Pg("SAVEPOINT tsql_stmt");
        try
        {
            using (var c = Command(sql, args))
            using (var rd = c.ExecuteReader())
                WriteResults(rd, rw, n[0].Up);
            if (sp) Pg("RELEASE SAVEPOINT tsql_stmt");
        }
        catch (PostgresException e)
        {
            if (sp) Pg("ROLLBACK TO SAVEPOINT tsql_stmt");
            else if (tranCount > 0) tranCount = 0;
            throw MapError(e, n[0].Up == "WITH" ? n.FirstOrDefault(x => x.Is("INSERT") || x.Is("UPDATE") || x.Is("DELETE"))?.Up : n[0].Up);
        }
    }

    const string WritersSql = """
        WITH RECURSIVE r(oid) AS (
          SELECT to_regclass(x)::oid FROM unnest($1::text[]) x WHERE to_regclass(x) IS NOT NULL
          UNION
          SELECT d.refobjid FROM r JOIN pg_rewrite w ON w.ev_class = r.oid
            JOIN pg_depend d ON d.classid = 'pg_rewrite'::regclass AND d.objid = w.oid AND d.refclassid = 'pg_class'::regclass AND d.refobjid <> r.oid)
        SELECT EXISTS (SELECT 1 FROM pg_locks l JOIN r ON l.relation = r.oid
          WHERE l.mode = 'RowExclusiveLock' AND l.granted AND l.pid <> pg_backend_pid()
            AND l.database = (SELECT oid FROM pg_database WHERE datname = current_database()))
        """;

    /// <summary>SQL Server's READ COMMITTED read waits for rows another transaction has written and not
    /// yet committed; PostgreSQL reads the last committed version at once. So a read waits here (a few
    /// seconds at most) while another session holds uncommitted writes on a table it reads, directly or
    /// through a view.</summary>
    void AwaitWriters(List<Node> n)
    {
        var tables = new List<string>();
        Tables(n, tables);
        if (tables.Count == 0) return;
        // A read waits at most 3 seconds, in 50 ms steps, and then reads the committed data
        // anyway; SQL Server by default waits for the lock with no time limit.
        for (var until = DateTime.UtcNow.AddSeconds(3); DateTime.UtcNow < until; Thread.Sleep(50))
        {
            using var c = new NpgsqlCommand(WritersSql, pg);
            c.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Array | NpgsqlDbType.Text, Value = tables.ToArray() });
            if (!(bool)c.ExecuteScalar()!) return;
        }
    }

    /// <summary>The names after FROM and JOIN, in subqueries too.</summary>
    static void Tables(List<Node> n, List<string> tables)
    {
        for (int i = 0; i < n.Count; i++)
        {
            if (n[i].Kind == K.Group) Tables(n[i].Items, tables);
            else if ((n[i].Is("FROM") || n[i].Is("JOIN")) && i + 1 < n.Count && n[i + 1].IsName)
            {
                int j = i + 1;
                tables.Add(TSql.ObjName(TSql.Name(n, ref j)));
            }
        }
    }

    void WriteResults(NpgsqlDataReader rd, Rewriter rw, string verb)
    {
        do
        {
            if (rd.FieldCount > 0)
            {
                var cols = new List<Column>();
                for (int i = 0; i < rd.FieldCount; i++)
                    cols.Add(TdsWriter.ColumnFor(Spell(rd.GetName(i), rw), rd.GetFieldType(i), rd.GetDataTypeName(i)));
                var rows = new List<object?[]>();
                while (rd.Read())
                {
                    var row = new object?[rd.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        row[i] = rd.IsDBNull(i) ? null : rd.GetValue(i);
                        if (cols[i].Type == 0x6A && row[i] is decimal d) cols[i].Scale = (byte)Math.Max(cols[i].Scale, (decimal.GetBits(d)[3] >> 16) & 0xFF);
                    }
                    rows.Add(row);
                }
                w.ColMetadata(cols);
                foreach (var row in rows) w.Row(cols, row);
                rowCount = rows.Count;
                w.Done(doneToken, 0x01 | (nocount ? 0 : 0x10), 0xC1, rows.Count);
            }
            else
            {
                rowCount = Math.Max(rd.RecordsAffected, 0);
                int cmd = verb switch { "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, "MERGE" => 0x117, _ => 0xC1 };
                w.Done(doneToken, 0x01 | (nocount ? 0 : 0x10), cmd, rowCount);
            }
        } while (rd.NextResult());
    }

    string Spell(string pgName, Rewriter? rw = null)
    {
        if (pgName == "?column?") return "";
        if (rw != null && rw.Spelling.TryGetValue(pgName, out var s)) return s;
        return names.TryGetValue(pgName, out s) ? s : pgName;
    }

    // ---------- EXEC and procedures ----------

    void Exec(List<Node> n, Ctx ctx)
    {
        if (n.Count > 1 && n[1].Kind == K.Group)
        {
            var sql = Convert.ToString(Scalar(n[1].Items, ctx).Data) ?? "";
            Nested(() => RunBatch(sql, new Ctx()));
            return;
        }
        int i = 1;
        Value? retTarget = null;
        if (n.Count > 3 && n[1].Kind == K.Var && n[2].IsOp("="))
        {
            retTarget = ctx.Vars[n[1].Text];
            i = 3;
        }
        var name = TSql.Name(n, ref i).Last();
        var args = new List<Value>();
        foreach (var item in Split(n.Skip(i).ToList()).Where(x => x.Count > 0))
        {
            var it = item.Where(x => !x.Is("OUTPUT") && !x.Is("OUT")).ToList();
            string pname = "";
            if (it.Count > 2 && it[0].Kind == K.Var && it[1].IsOp("=")) { pname = it[0].Text; it = it.Skip(2).ToList(); }
            var v = it.Count == 1 && it[0].Kind == K.Word && !it[0].Is("NULL") && !it[0].Is("DEFAULT") ? new Value(it[0].Text, NpgsqlDbType.Citext) : Scalar(it, ctx);
            v.Name = pname;
            args.Add(v);
        }
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            var inner = new Ctx();
            // Parameter values are copied into the inner batch, so its OUTPUT parameters are not
            // passed back, unlike in SQL Server.
            foreach (var a in args.Skip(2)) inner.Vars[a.Name] = new Value(a.Data, a.Type);
            Nested(() => RunBatch(args[0].Data as string ?? "", inner));
            return;
        }
        int ret = 0;
        Nested(() => ret = CallProc(name, args));
        if (retTarget != null) Assign(retTarget, new Value(ret, NpgsqlDbType.Integer));
    }

    void Nested(Action a)
    {
        if (++depth > 32) throw new TdsError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
        bool keepNocount = nocount;
        try { a(); } finally { depth--; nocount = keepNocount; }
    }

    static readonly ConcurrentDictionary<string, Procedure> Procs = new();

    int CallProc(string name, List<Value> args)
    {
        if (name.Equals("sp_addrolemember", StringComparison.OrdinalIgnoreCase))
        {
            Pg($"GRANT {Role(args[0].Data as string)} TO {Role(args[1].Data as string)}");
            return 0;
        }
        if (name.Equals("sp_getapplock", StringComparison.OrdinalIgnoreCase) || name.Equals("sp_releaseapplock", StringComparison.OrdinalIgnoreCase))
            return AppLock(name.EndsWith("getapplock", StringComparison.OrdinalIgnoreCase), args);
        string body;
        using (var c = new NpgsqlCommand("SELECT body FROM tsql.procedures WHERE name = $1", pg))
        {
            c.Parameters.Add(new NpgsqlParameter { Value = name.ToLowerInvariant() });
            // Procedures are looked up by their bare, lowercased name, so two schemas cannot hold
            // procedures of the same name as they can in SQL Server.
            body = c.ExecuteScalar() as string ?? throw new TdsError(2812, $"Could not find stored procedure '{name}'.");
        }
        var proc = Procs.GetOrAdd(body, ParseProcedure);
        var ctx = new Ctx();
        for (int k = 0; k < proc.Params.Count; k++)
        {
            var (pn, type, def) = proc.Params[k];
            var arg = args.FirstOrDefault(a => a.Name.Equals(pn, StringComparison.OrdinalIgnoreCase)) ?? (k < args.Count && args[k].Name == "" ? args[k] : null);
            // The parameter gets a new Value, so assignments to an OUTPUT parameter never reach
            // the caller's argument; SQL Server passes them back.
            var v = new Value(null, Types.Db(type));
            if (arg != null) Assign(v, arg);
            else if (def != null) Assign(v, Scalar(def, ctx));
            else throw new TdsError(201, $"Procedure or function '{name}' expects parameter '{pn}', which was not supplied.");
            ctx.Vars[pn] = v;
        }
        RunList(proc.Body, ctx);
        return ctx.Ret ?? 0;
    }

    /// <summary>sp_getapplock / sp_releaseapplock (@Resource, @LockMode, @LockOwner, @LockTimeout) as PostgreSQL advisory
    /// locks on a hash of the resource: 0 granted, 1 granted after waiting, -1 timed out; release 0, or -999 if not held.</summary>
    int AppLock(bool get, List<Value> args)
    {
        string[] order = ["@Resource", "@LockMode", "@LockOwner", "@LockTimeout"];
        object? Arg(string p)
        {
            int k = Array.IndexOf(order, p);
            return (args.FirstOrDefault(a => a.Name.Equals(p, StringComparison.OrdinalIgnoreCase)) ?? (k < args.Count && args[k].Name == "" ? args[k] : null))?.Data;
        }
        var session = string.Equals(Arg("@LockOwner") as string, "Session", StringComparison.OrdinalIgnoreCase);
        // @LockMode is never read, so every applock is exclusive; SQL Server also grants Shared,
        // Update and other modes that can be held together.
        var fn = get ? $"pg_try_advisory{(session ? "" : "_xact")}_lock" : "pg_advisory_unlock";
        bool Try()
        {
            using var c = Command($"SELECT {fn}(hashtextextended($1, 0))", [new Value(Arg("@Resource") as string ?? "", NpgsqlDbType.Text)]);
            return (bool)c.ExecuteScalar()!;
        }
        if (!get) return Try() ? 0 : -999;
        int timeout = Arg("@LockTimeout") is { } t ? Convert.ToInt32(t) : -1;
        var until = DateTime.UtcNow.AddMilliseconds(timeout < 0 ? int.MaxValue : timeout);
        for (int waited = 0; ; waited = 1)
        {
            if (Try()) return waited;
            if (DateTime.UtcNow >= until) return -1;
            Thread.Sleep(50);
        }
    }

    static string Role(string? name) => "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";

    /// <summary>Reads "CREATE PROCEDURE name @p type [= default] [OUTPUT], ... [WITH ...] AS body".</summary>
    static Procedure ParseProcedure(string text)
    {
        var n = TSql.Tokenize(text);
        int i = 0;
        while (i < n.Count && !(n[i].Is("PROCEDURE") || n[i].Is("PROC"))) i++;
        i++;
        var proc = new Procedure { Name = TSql.Name(n, ref i).Last() };
        var head = new List<Node>();
        while (i < n.Count && !n[i].Is("AS")) head.Add(n[i++]);
        if (head.Count == 1 && head[0].Kind == K.Group) head = head[0].Items;
        int with = head.FindIndex(x => x.Is("WITH"));
        if (with >= 0) head = head.Take(with).ToList();
        foreach (var item in Split(head).Where(x => x.Count > 0))
        {
            int eq = item.FindIndex(x => x.IsOp("="));
            var type = item.GetRange(1, (eq < 0 ? item.Count : eq) - 1).Where(x => !x.Is("AS") && !x.Is("OUTPUT") && !x.Is("OUT") && !x.Is("READONLY")).ToList();
            var def = eq < 0 ? null : item.Skip(eq + 1).Where(x => !x.Is("OUTPUT") && !x.Is("OUT")).ToList();
            proc.Params.Add((item[0].Text, Types.Map(type, true), def));
        }
        proc.Body = TSql.Parse(n.Skip(i + 1).ToList());
        return proc;
    }
}
