// Stands in for Microsoft SQL Server: the DDL its migrations use (tables, indexes, views,
// procedures, logins, roles, grants) done in PostgreSQL, and SQL Server's error numbers and
// messages for PostgreSQL's errors.
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStub;

sealed partial class Session
{
    static readonly HashSet<string> ColumnOptions = new(StringComparer.OrdinalIgnoreCase)
    { "CONSTRAINT", "NOT", "NULL", "PRIMARY", "UNIQUE", "REFERENCES", "CHECK", "IDENTITY", "COLLATE", "FOREIGN", "DEFAULT", "ROWGUIDCOL", "SPARSE" };

    void Ddl(Stmt s, Ctx ctx)
    {
        var n = s.Nodes;
        RecordNames(n);
        int i = 1;
        bool orAlter = false;
        if (n.Count > 2 && n[1].Is("OR")) { orAlter = true; i = 3; }
        while (i < n.Count && (n[i].Is("UNIQUE") || n[i].Is("CLUSTERED") || n[i].Is("NONCLUSTERED"))) i++;
        var what = i < n.Count ? n[i].Up : "";
        var verb = s.Verb;
        if (verb is "GRANT" or "DENY" or "REVOKE") { Grant(n); return; }
        if (verb == "TRUNCATE") { i = 2; Guard(() => Pg($"TRUNCATE TABLE {TSql.ObjName(TSql.Name(n, ref i))} RESTART IDENTITY")); return; }
        i++;
        switch (verb + " " + what)
        {
            case "CREATE TABLE": CreateTable(n, i); break;
            case "CREATE INDEX":
            {
                var name = TSql.Q(n[i].Text);
                i += 2;
                var table = TSql.ObjName(TSql.Name(n, ref i));
                var rest = n.Skip(i).ToList();
                int with = rest.FindIndex(x => x.Is("WITH") || x.Is("ON"));
                if (with >= 0) rest = rest.Take(with).ToList();
                bool unique = n.Take(4).Any(x => x.Is("UNIQUE"));
                if (unique)
                {
                    // SQL Server lets a unique index hold one NULL only.
                    int where = rest.FindIndex(x => x.Is("WHERE"));
                    rest.Insert(where < 0 ? rest.Count : where, new Node { Kind = K.Raw, Text = "NULLS NOT DISTINCT" });
                }
                Guard(() => Pg($"CREATE {(unique ? "UNIQUE " : "")}INDEX {name} ON {table} {new Rewriter().Emit(rest)}"));
                break;
            }
            case "CREATE VIEW": case "ALTER VIEW":
            {
                var name = TSql.ObjName(TSql.Name(n, ref i));
                // A column list after the view name is skipped, so the view's columns keep the
                // names its SELECT gives them, whereas SQL Server names them from that list.
                if (n[i].Kind == K.Group) i++;
                while (!n[i].Is("AS")) i++;
                var body = new Rewriter().Emit(n.Skip(i + 1).ToList());
                if (verb == "ALTER" || orAlter)
                    Guard(() => Pg($"DROP VIEW IF EXISTS {name}"));
                Guard(() => Pg($"CREATE VIEW {name} AS {body}"));
                break;
            }
            case "CREATE PROCEDURE": case "CREATE PROC": case "ALTER PROCEDURE": case "ALTER PROC":
            {
                var text = Text(n);
                var proc = ParseProcedure(text);
                var sql = "INSERT INTO tsql.procedures (name, body) VALUES ($1, $2)" +
                    (verb == "ALTER" || orAlter ? " ON CONFLICT (name) DO UPDATE SET body = excluded.body" : "");
                Guard(() =>
                {
                    using var c = Command(sql, [new Value(proc.Name.ToLowerInvariant(), NpgsqlTypes.NpgsqlDbType.Text), new Value(text, NpgsqlTypes.NpgsqlDbType.Text)]);
                    try { c.ExecuteNonQuery(); }
                    catch (PostgresException e) when (e.SqlState == "23505") { throw new TdsError(2714, $"There is already an object named '{proc.Name}' in the database."); }
                });
                break;
            }
            case "CREATE LOGIN":
            case "ALTER LOGIN":
            {
                var role = Role(n[i].Text);
                var pw = n.FindIndex(x => x.Is("PASSWORD"));
                string opts = pw > 0 ? $"PASSWORD {TSql.Lit(n[pw + 2].Text)}" : "";
                if (n.Any(x => x.Is("DISABLE"))) opts = "NOLOGIN";
                if (n.Any(x => x.Is("ENABLE"))) opts = "LOGIN";
                Guard(() => Pg(verb == "CREATE" ? $"CREATE ROLE {role} LOGIN {opts}" : $"ALTER ROLE {role} {opts}"));
                break;
            }
            case "DROP LOGIN": Guard(() => Pg($"DROP ROLE {Role(n[i].Text)}")); break;
            case "CREATE USER":
                // CREATE USER makes a role only when WITHOUT LOGIN is given, and DROP USER does
                // nothing, whereas SQL Server adds or removes a database user in every case.
                if (n.Any(x => x.Is("WITHOUT"))) Guard(() => Pg(CreateRole(n[i].Text)));
                break;
            case "DROP USER": break;
            // An existing role is left as it is with no error, where SQL Server's CREATE ROLE
            // fails on a name already in use.
            case "CREATE ROLE": Guard(() => Pg(CreateRole(n[i].Text))); break;
            case "ALTER ROLE":
            {
                var member = Role(n[^1].Text);
                Guard(() => Pg(n.Any(x => x.Is("DROP")) ? $"REVOKE {Role(n[i].Text)} FROM {member}" : $"GRANT {Role(n[i].Text)} TO {member}"));
                break;
            }
            // IF NOT EXISTS makes a repeated CREATE SCHEMA succeed silently; SQL Server raises an
            // error for a schema that already exists.
            case "CREATE SCHEMA": Guard(() => Pg($"CREATE SCHEMA IF NOT EXISTS {TSql.Q(n[i].Text)}")); break;
            case "ALTER TABLE": AlterTable(n, i); break;
            case "DROP TABLE": case "DROP VIEW": case "DROP INDEX": case "DROP PROCEDURE": case "DROP PROC":
            {
                bool ifExists = n[i].Is("IF");
                if (ifExists) i += 2;
                foreach (var item in Split(n.Skip(i).ToList()))
                {
                    int k = 0;
                    var parts = TSql.Name(item, ref k);
                    if (what.StartsWith("PROC"))
                    {
                        using var c = Command("DELETE FROM tsql.procedures WHERE name = $1", [new Value(parts.Last().ToLowerInvariant(), NpgsqlTypes.NpgsqlDbType.Text)]);
                        if (c.ExecuteNonQuery() == 0 && !ifExists) throw new TdsError(3701, $"Cannot drop the procedure '{parts.Last()}', because it does not exist or you do not have permission.");
                        continue;
                    }
                    var name = what == "INDEX" ? TSql.Q(parts.Last()) : TSql.ObjName(parts);
                    Guard(() => Pg($"DROP {what} {(ifExists ? "IF EXISTS " : "")}{name}"));
                }
                break;
            }
            default: throw new TdsError(102, $"The stand-in does not support '{verb} {what}'.", 15);
        }
    }

    static string CreateRole(string name) =>
        $"DO $$BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = {TSql.Lit(name)}) THEN CREATE ROLE {Role(name)}; END IF; END$$";

    void Guard(Action a)
    {
        bool sp = tranCount > 0;
        if (sp) Pg("SAVEPOINT tsql_stmt");
        try
        {
            a();
            if (sp) Pg("RELEASE SAVEPOINT tsql_stmt");
        }
        catch (PostgresException e)
        {
            if (sp) Pg("ROLLBACK TO SAVEPOINT tsql_stmt");
            throw MapError(e);
        }
        catch (TdsError)
        {
            if (sp) Pg("ROLLBACK TO SAVEPOINT tsql_stmt");
            throw;
        }
    }

    void CreateTable(List<Node> n, int i)
    {
        var table = TSql.ObjName(TSql.Name(n, ref i));
        var defs = new List<string>();
        var computed = new List<(string Name, string Expr)>();
        var indexes = new List<string>();
        foreach (var def in Split(n[i].Items))
        {
            if (def[0].IsName && def.Count > 1 && def[1].Is("AS"))
            {
                // PERSISTED is dropped and AddComputed always stores the value, while SQL Server
                // computes a column without PERSISTED each time it is read.
                var expr = def.Skip(2).TakeWhile(x => !x.Is("PERSISTED") && !x.Is("NOT") && !x.Is("NULL")).ToList();
                computed.Add((TSql.Q(def[0].Text), new Rewriter().Emit(expr)));
            }
            else if (def[0].Is("INDEX"))
            {
                bool unique = def.Any(x => x.Is("UNIQUE"));
                // An inline index keeps only its first parenthesised group and gets no NULLS NOT
                // DISTINCT, so an inline unique index here accepts many NULLs, while SQL Server
                // allows one.
                indexes.Add($"CREATE {(unique ? "UNIQUE " : "")}INDEX {TSql.Q(def[1].Text)} ON {table} {new Rewriter().Emit([def.First(x => x.Kind == K.Group)])}");
            }
            else if (def[0].Kind == K.Word && TSql.Keywords.Contains(def[0].Text)) defs.Add(Constraint(def));
            else defs.Add(ColumnDef(def));
        }
        Guard(() =>
        {
            Pg($"CREATE TABLE {table} ({string.Join(", ", defs)})");
            foreach (var (name, expr) in computed) AddComputed(table, name, expr);
            foreach (var ix in indexes) Pg(ix);
        });
    }

    void AddComputed(string table, string name, string expr)
    {
        Pg($"CREATE TEMP VIEW tsql_computed AS SELECT ({expr}) AS c FROM {table}");
        string type;
        using (var c = new NpgsqlCommand("SELECT format_type(atttypid, atttypmod) FROM pg_attribute WHERE attrelid = 'tsql_computed'::regclass AND attname = 'c'", pg))
            type = (string)c.ExecuteScalar()!;
        Pg("DROP VIEW tsql_computed");
        if (type is "text" or "character varying" or "unknown") type = "citext";
        Pg($"ALTER TABLE {table} ADD COLUMN {name} {type} GENERATED ALWAYS AS (({expr})::{type}) STORED");
    }

    /// <summary>A column definition: name type [IDENTITY] [NULL|NOT NULL] [CONSTRAINT x] [DEFAULT e] [PRIMARY KEY|UNIQUE|REFERENCES|CHECK].</summary>
    string ColumnDef(List<Node> def)
    {
        var sb = new StringBuilder(TSql.Q(def[0].Text));
        int i = 1;
        var type = new List<Node>();
        while (i < def.Count && !(def[i].Kind == K.Word && ColumnOptions.Contains(def[i].Text))) type.Add(def[i++]);
        var pgType = Types.Map(type, true);
        if (def.Skip(i).Any(x => x.Is("COLLATE")) && pgType == "citext")
        {
            int c = def.FindIndex(x => x.Is("COLLATE"));
            // Only a collation naming BIN or _CS makes the column case-sensitive text; every other
            // COLLATE clause is ignored, since Options skips it, whereas SQL Server applies the
            // named collation.
            if (def[c + 1].Text.Contains("BIN", StringComparison.OrdinalIgnoreCase) || def[c + 1].Text.Contains("_CS", StringComparison.OrdinalIgnoreCase)) pgType = "text";
        }
        sb.Append(' ').Append(pgType);
        sb.Append(Options(def, i));
        return sb.ToString();
    }

    string Options(List<Node> def, int i)
    {
        var sb = new StringBuilder();
        string? constraint = null;
        while (i < def.Count)
        {
            var u = def[i].Up;
            switch (u)
            {
                case "IDENTITY":
                {
                    var g = i + 1 < def.Count && def[i + 1].Kind == K.Group ? def[++i].Items.Where(x => !x.IsOp(",")).ToList() : [];
                    // BY DEFAULT lets an INSERT give the identity column a value without SET
                    // IDENTITY_INSERT ON, which SQL Server requires.
                    sb.Append(" GENERATED BY DEFAULT AS IDENTITY");
                    if (g.Count == 2) sb.Append($" (START WITH {g[0].Text} INCREMENT BY {g[1].Text})");
                    i++;
                    break;
                }
                case "NULL": sb.Append(" NULL"); i++; break;
                case "NOT": sb.Append(" NOT NULL"); i += 2; break;
                case "CONSTRAINT": constraint = def[i + 1].Text; i += 2; break;
                case "DEFAULT":
                {
                    int j = i + 1;
                    var expr = new List<Node>();
                    while (j < def.Count && !(def[j].Kind == K.Word && ColumnOptions.Contains(def[j].Text) && !def[j].Is("NULL"))) expr.Add(def[j++]);
                    sb.Append(" DEFAULT ").Append(new Rewriter().Emit(expr));
                    constraint = null;
                    i = j;
                    break;
                }
                case "COLLATE": i += 2; break;
                case "ROWGUIDCOL": case "SPARSE": i++; break;
                default:
                {
                    int j = i + 1;
                    while (j < def.Count && !(def[j].Kind == K.Word && ColumnOptions.Contains(def[j].Text) && !def[j].Is("NULL") && !(def[j].Is("KEY")) && !(def[j - 1].Is("ON")) && !def[j].Is("REFERENCES"))) j++;
                    var part = def.GetRange(i, j - i);
                    if (constraint != null) part.InsertRange(0, [new Node { Kind = K.Word, Text = "CONSTRAINT" }, new Node { Kind = K.QId, Text = constraint }]);
                    sb.Append(' ').Append(Constraint(part));
                    constraint = null;
                    i = j;
                    break;
                }
            }
        }
        return sb.ToString();
    }

    /// <summary>[CONSTRAINT x] PRIMARY KEY|UNIQUE [CLUSTERED] (cols) | [FOREIGN KEY (cols)] REFERENCES t (cols) [ON ...] | CHECK (e).</summary>
    static string Constraint(List<Node> def)
    {
        var keep = def.Where(x => !x.Is("CLUSTERED") && !x.Is("NONCLUSTERED")).ToList();
        int with = keep.FindIndex(x => x.Is("WITH"));
        if (with > 0) keep = keep.Take(with).ToList();
        foreach (var g in keep.Where(x => x.Kind == K.Group && !keep.Any(y => y.Is("CHECK"))))
            g.Items = g.Items.Where(x => !x.Is("ASC") && !x.Is("DESC")).ToList();
        int unique = keep.FindIndex(x => x.Is("UNIQUE"));
        if (unique >= 0) keep.Insert(unique + 1, new Node { Kind = K.Raw, Text = "NULLS NOT DISTINCT" });
        var sql = new Rewriter().Emit(keep);
        return Regex.Replace(sql, @"\bON \""primary\""$", "");
    }

    void AlterTable(List<Node> n, int i)
    {
        var table = TSql.ObjName(TSql.Name(n, ref i));
        if (n[i].Is("WITH")) i++;
        // WITH NOCHECK leaves the rows already there unchecked: PostgreSQL's NOT VALID.
        bool noCheck = n[i].Is("NOCHECK");
        if (n[i].Is("CHECK") || noCheck)
        {
            // ALTER TABLE ... CHECK CONSTRAINT or NOCHECK CONSTRAINT returns without doing
            // anything, so constraints are never disabled or re-enabled as SQL Server does with
            // these forms.
            if (n[i + 1].Is("CONSTRAINT")) return;
            i++;
        }
        var op = n[i].Up;
        var rest = n.Skip(i + 1).ToList();
        if (op == "ADD")
        {
            var parts = new List<string>();
            foreach (var def in Split(rest))
            {
                int dflt = def.FindIndex(x => x.Is("DEFAULT"));
                int forAt = def.FindIndex(x => x.Is("FOR"));
                if (dflt >= 0 && forAt > dflt)
                    parts.Add($"ALTER COLUMN {TSql.Q(def[forAt + 1].Text)} SET DEFAULT {new Rewriter().Emit(def.GetRange(dflt + 1, forAt - dflt - 1))}");
                else if (def[0].Kind == K.Word && TSql.Keywords.Contains(def[0].Text)) parts.Add("ADD " + Constraint(def) + (noCheck ? " NOT VALID" : ""));
                else if (def.Count > 1 && def[1].Is("AS"))
                {
                    var expr = new Rewriter().Emit(def.Skip(2).TakeWhile(x => !x.Is("PERSISTED")).ToList());
                    Guard(() => AddComputed(table, TSql.Q(def[0].Text), expr));
                }
                else parts.Add("ADD COLUMN " + ColumnDef(def));
            }
            if (parts.Count > 0) Guard(() => Pg($"ALTER TABLE {table} {string.Join(", ", parts)}"));
        }
        else if (op == "ALTER" && n[i + 1].Is("COLUMN"))
        {
            var col = TSql.Q(n[i + 2].Text);
            var type = n.Skip(i + 3).TakeWhile(x => !x.Is("NULL") && !x.Is("NOT") && !x.Is("COLLATE")).ToList();
            var pgType = Types.Map(type, true);
            var nul = n.Skip(i + 3).Any(x => x.Is("NOT")) ? "SET NOT NULL" : "DROP NOT NULL";
            Guard(() => Pg($"ALTER TABLE {table} ALTER COLUMN {col} TYPE {pgType} USING {col}::{pgType}, ALTER COLUMN {col} {nul}"));
        }
        else if (op == "DROP")
        {
            var parts = new List<string>();
            string kind = "CONSTRAINT";
            foreach (var item in Split(rest))
            {
                int k = 0;
                if (item[k].Is("COLUMN") || item[k].Is("CONSTRAINT")) kind = item[k++].Up;
                bool ifExists = item[k].Is("IF");
                if (ifExists) k += 2;
                // A dropped constraint always gets IF EXISTS, so dropping a missing one succeeds;
                // SQL Server raises an error unless IF EXISTS is written.
                parts.Add($"DROP {kind} {(ifExists || kind == "CONSTRAINT" ? "IF EXISTS " : "")}{TSql.Q(item[k].Text)}");
            }
            Guard(() => Pg($"ALTER TABLE {table} {string.Join(", ", parts)}"));
        }
        else throw new TdsError(102, $"The stand-in does not support 'ALTER TABLE ... {op}'.", 15);
    }

    /// <summary>GRANT/DENY/REVOKE perms [ON [SCHEMA::|OBJECT::]x] TO|FROM principals.</summary>
    void Grant(List<Node> n)
    {
        bool grant = n[0].Is("GRANT");
        int on = n.FindIndex(x => x.Is("ON"));
        int to = n.FindIndex(x => x.Is("TO") || x.Is("FROM"));
        var perms = n.Skip(1).Take((on > 0 ? on : to) - 1).Where(x => !x.IsOp(",")).Select(x => x.Up).ToList();
        var principals = n.Skip(to + 1).TakeWhile(x => !x.Is("WITH") && !x.Is("CASCADE")).Where(x => !x.IsOp(",")).Select(x => Role(x.Text)).ToList();
        var tablePerms = perms.Where(p => p is "SELECT" or "INSERT" or "UPDATE" or "DELETE" or "REFERENCES").ToList();
        if (perms.Contains("CONTROL")) tablePerms = ["ALL"];
        // DENY is carried out as REVOKE: it removes a grant but does not block a permission the
        // principal gets elsewhere, as SQL Server's DENY does.
        var word = grant ? "GRANT" : "REVOKE";
        var dir = grant ? "TO" : "FROM";
        var who = string.Join(", ", principals);
        if (on < 0)
        {
            // With no ON clause, only login permissions take effect, as CREATEROLE; every other
            // server-level permission is ignored.
            if (string.Join(" ", perms).Contains("ANY LOGIN") || perms.Contains("LOGIN"))
                foreach (var p in principals) Guard(() => Pg($"ALTER ROLE {p} {(grant ? "CREATEROLE" : "NOCREATEROLE")}"));
            return;
        }
        int i = on + 1;
        bool schema = false;
        if (n[i].IsName && i + 1 < n.Count && n[i + 1].IsOp("::"))
        {
            schema = n[i].Is("SCHEMA");
            i += 2;
        }
        var parts = TSql.Name(n, ref i);
        // Permissions other than SELECT, INSERT, UPDATE, DELETE, REFERENCES and CONTROL, EXECUTE
        // among them, are ignored, and so are grants on procedures below; CallProc checks no
        // permission, whereas SQL Server requires EXECUTE.
        if (tablePerms.Count == 0) return;
        var list = string.Join(", ", tablePerms);
        if (schema)
        {
            var s = TSql.Q(parts.Last());
            Guard(() => Pg($"{word} USAGE ON SCHEMA {s} {dir} {who}; {word} {list} ON ALL TABLES IN SCHEMA {s} {dir} {who}; " +
                $"ALTER DEFAULT PRIVILEGES IN SCHEMA {s} {word} {list} ON TABLES {dir} {who}"));
            return;
        }
        using (var c = Command("SELECT count(*) FROM tsql.procedures WHERE name = $1", [new Value(parts.Last().ToLowerInvariant(), NpgsqlTypes.NpgsqlDbType.Text)]))
            if (Convert.ToInt32(c.ExecuteScalar()) > 0) return;
        Guard(() => Pg($"{word} {list} ON TABLE {TSql.ObjName(parts)} {dir} {who}"));
    }

    /// <summary>Keeps how DDL spells names, so results and sys views give them back that way.</summary>
    void RecordNames(List<Node> n)
    {
        var found = new List<string>();
        void Walk(List<Node> list)
        {
            foreach (var x in list)
            {
                if (x.Kind == K.Group) Walk(x.Items);
                else if (x.Kind == K.QId || x.Kind == K.Word && !TSql.Keywords.Contains(x.Text)) found.Add(x.Text);
            }
        }
        Walk(n);
        var fresh = found.Where(f => !names.ContainsKey(f.ToLowerInvariant()) && f.Any(char.IsUpper)).Distinct().ToList();
        if (fresh.Count == 0) return;
        Guard(() =>
        {
            using var c = Command("INSERT INTO tsql.names SELECT lower(x), x FROM unnest($1) x ON CONFLICT DO NOTHING", []);
            c.Parameters.Add(new NpgsqlParameter { Value = fresh.ToArray() });
            c.ExecuteNonQuery();
        });
        foreach (var f in fresh) names.TryAdd(f.ToLowerInvariant(), f);
    }

    /// <summary>T-SQL text of nodes (procedure bodies are kept as T-SQL and run by the interpreter).</summary>
    static string Text(List<Node> n)
    {
        var sb = new StringBuilder();
        foreach (var x in n)
        {
            if (x.IsOp(".") || sb.Length > 0 && sb[^1] == '.') sb.Append(x.IsOp(".") ? "." : "");
            else sb.Append(' ');
            sb.Append(x.Kind switch
            {
                K.Str => "N" + TSql.Lit(x.Text),
                K.QId => "[" + x.Text.Replace("]", "]]") + "]",
                K.Group => "(" + Text(x.Items) + ")",
                K.Op when x.Text == "." => "",
                _ => x.Text,
            });
        }
        return sb.ToString().Trim();
    }

    // ---------- errors ----------

    TdsError MapError(PostgresException e, string? verb = null)
    {
        string Obj(string? schema, string? table) => $"{Spell(schema ?? "dbo")}.{Spell(table ?? "")}";
        var detail = e.Detail ?? "";
        switch (e.SqlState)
        {
            case "23505":
            {
                var key = Regex.Match(detail, @"\)=(\(.*\)) already exists").Groups[1].Value;
                var name = Spell(e.ConstraintName ?? "");
                string contype = "";
                using (var c = new NpgsqlCommand("SELECT contype::text FROM pg_constraint WHERE conname = $1", pg))
                {
                    c.Parameters.Add(new NpgsqlParameter { Value = e.ConstraintName ?? "" });
                    contype = c.ExecuteScalar() as string ?? "";
                }
                if (contype is "p" or "u")
                    return new TdsError(2627, $"Violation of {(contype == "p" ? "PRIMARY KEY" : "UNIQUE KEY")} constraint '{name}'. Cannot insert duplicate key in object '{Obj(e.SchemaName, e.TableName)}'. The duplicate key value is {key}.", 14);
                return new TdsError(2601, $"Cannot insert duplicate key row in object '{Obj(e.SchemaName, e.TableName)}' with unique index '{name}'. The duplicate key value is {key}.", 14);
            }
            case "23503":
            {
                var name = Spell(e.ConstraintName ?? "");
                var m = Regex.Match(e.MessageText, "on table \"([^\"]+)\"$");
                bool reference = e.MessageText.StartsWith("update or delete");
                var col = Regex.Match(detail, @"Key \(([^)]*)\)").Groups[1].Value;
                var stmt = verb ?? (reference ? "DELETE" : "INSERT");
                // The Russian server text, whose REFERENCE "name" BaseDocCrudService reads.
                var table = reference ? (m.Success ? m.Groups[1].Value : e.TableName) : Regex.Match(detail, "table \"([^\"]+)\"").Groups[1].Value;
                return new TdsError(547, $"Конфликт инструкции {stmt} с ограничением {(reference ? "REFERENCE" : "FOREIGN KEY")} \"{name}\". " +
                    $"Конфликт произошел в базе данных \"{db}\", таблица \"{Obj(e.SchemaName, table)}\", column '{Spell(col)}'.", 16, 0);
            }
            case "23514":
                return new TdsError(547, $"The {verb ?? "INSERT"} statement conflicted with the CHECK constraint \"{Spell(e.ConstraintName ?? "")}\". The conflict occurred in database \"{db}\", table \"{Obj(e.SchemaName, e.TableName)}\".", 16, 0);
            case "23502":
                return new TdsError(515, $"Cannot insert the value NULL into column '{Spell(e.ColumnName ?? "")}', table '{db}.{Obj(e.SchemaName, e.TableName)}'; column does not allow nulls. {verb ?? "INSERT"} fails.", 16, 2);
            case "42P01":
                return new TdsError(208, $"Invalid object name '{Regex.Match(e.MessageText, "\"([^\"]+)\"").Groups[1].Value}'.", 16);
            case "42703":
                return new TdsError(207, $"Invalid column name '{Spell(Regex.Match(e.MessageText, "column \"?([^\" ]+)\"?").Groups[1].Value.Split('.').Last())}'.", 16);
            case "42710" when e.MessageText.StartsWith("role"):
                return new TdsError(15025, $"The server principal '{Regex.Match(e.MessageText, "\"([^\"]+)\"").Groups[1].Value}' already exists.", 16);
            case "42P07": case "42710":
                return new TdsError(2714, $"There is already an object named '{Spell(Regex.Match(e.MessageText, "\"([^\"]+)\"").Groups[1].Value)}' in the database.", 16);
            case "42601": return new TdsError(102, "Incorrect syntax: " + e.MessageText, 15);
            case "22P02": case "22007": case "22008": return new TdsError(245, "Conversion failed: " + e.MessageText, 16);
            case "22003": return new TdsError(8115, "Arithmetic overflow error: " + e.MessageText, 16);
            case "22012": return new TdsError(8134, "Divide by zero error encountered.", 16);
            case "22001": return new TdsError(2628, "String or binary data would be truncated. " + e.MessageText, 16);
            case "40P01": return new TdsError(1205, "Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.", 13);
            case "42501": return new TdsError(229, "The permission was denied: " + e.MessageText, 14);
            case "2BP01": return new TdsError(3729, "Cannot drop or alter the object because other objects depend on it: " + e.MessageText, 16);
            case "57014": return new TdsError(3980, "The request failed to run because the batch is aborted (query canceled).", 16);
            default: return new TdsError(50000, e.MessageText + (e.Detail != null ? " " + e.Detail : ""), 16);
        }
    }
}
