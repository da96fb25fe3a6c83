// Stands in for Microsoft SQL Server: reads T-SQL batches into statements and rewrites each one
// into PostgreSQL (identifiers folded to lower case, T-SQL functions and clauses translated).
using System.Globalization;
using System.Text;

namespace SqlServerStub;

/// <summary>
/// Reads T-SQL text into nodes: comments are skipped, strings, bracketed or double-quoted names,
/// numbers and operators are read, and parentheses nest into Group nodes. Parse then splits the
/// nodes into statements, nesting IF, WHILE and BEGIN...END bodies. Rewriter turns one statement's
/// nodes into PostgreSQL text: Prepare rewrites the clauses at each nesting level, and Emit writes
/// the tokens and function calls. Types maps T-SQL types for casts, columns and Npgsql parameters.
/// </summary>
enum K { Word, QId, Str, Num, Var, Op, Group, Semi, Raw }

/// <summary>A token, or a parenthesised group of nodes.</summary>
sealed class Node
{
    public K Kind;
    public string Text = "";
    public List<Node> Items = [];
    public string Up => Kind == K.Word ? Text.ToUpperInvariant() : "";
    public bool Is(string w) => Kind == K.Word && string.Equals(Text, w, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string o) => Kind == K.Op && Text == o;
    public bool IsName => Kind is K.Word or K.QId;
    public override string ToString() => Kind == K.Group ? "(" + string.Join(" ", Items) + ")" : Text;
}

/// <summary>One statement of a batch; control-flow statements hold their parts.</summary>
sealed class Stmt
{
    public string Verb = "";          // SELECT, IF, BLOCK, RETURN, ...
    public List<Node> Nodes = [];     // the statement (or IF/WHILE condition, RETURN value)
    public List<Stmt> Body = [];      // BLOCK body, IF then/else
    public Stmt? Then, Else;
}

static class TSql
{
    static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "MERGE", "WITH", "SET", "DECLARE", "IF", "ELSE", "BEGIN", "END", "RETURN",
        "EXEC", "EXECUTE", "CREATE", "ALTER", "DROP", "PRINT", "TRUNCATE", "GRANT", "DENY", "REVOKE", "COMMIT", "ROLLBACK",
        "WHILE", "BREAK", "CONTINUE", "RAISERROR", "THROW", "USE", "SAVE",
    };

    public static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "NULL", "IS", "IN", "EXISTS", "CASE", "WHEN", "THEN", "ELSE", "END",
        "AS", "ON", "JOIN", "INNER", "LEFT", "RIGHT", "OUTER", "FULL", "CROSS", "UNION", "ALL", "DISTINCT", "ORDER", "BY",
        "GROUP", "HAVING", "ASC", "DESC", "INSERT", "INTO", "VALUES", "UPDATE", "SET", "DELETE", "MERGE", "USING", "MATCHED",
        "WITH", "OVER", "PARTITION", "BETWEEN", "LIKE", "ESCAPE", "OFFSET", "ROWS", "ROW", "FETCH", "NEXT", "ONLY", "FIRST",
        "EXCEPT", "INTERSECT", "DEFAULT", "TOP", "APPLY", "LATERAL", "RETURNING", "CREATE", "TABLE", "VIEW", "INDEX", "UNIQUE",
        "PRIMARY", "KEY", "FOREIGN", "REFERENCES", "CONSTRAINT", "CHECK", "CASCADE", "NO", "ACTION", "ADD", "ALTER", "DROP",
        "COLUMN", "IF", "TRUE", "FALSE", "INCLUDE", "PRECEDING", "FOLLOWING", "UNBOUNDED", "CURRENT", "RANGE", "TIES",
    };

    // ---------- tokenizer ----------

    public static List<Node> Tokenize(string s)
    {
        var list = new List<Node>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && At(s, i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && At(s, i + 1) == '*')
            {
                int depth = 0;
                do
                {
                    if (s[i] == '/' && At(s, i + 1) == '*') { depth++; i += 2; }
                    else if (s[i] == '*' && At(s, i + 1) == '/') { depth--; i += 2; }
                    else i++;
                } while (depth > 0 && i < s.Length);
                continue;
            }
            int st = i;
            if ((c == 'N' || c == 'n') && At(s, i + 1) == '\'') { i++; c = '\''; }
            if (c == '\'')
            {
                var sb = new StringBuilder();
                i++;
                while (i < s.Length)
                {
                    if (s[i] == '\'') { if (At(s, i + 1) == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                list.Add(new Node { Kind = K.Str, Text = sb.ToString() });
                continue;
            }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (i < s.Length)
                {
                    if (s[i] == close) { if (At(s, i + 1) == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                list.Add(new Node { Kind = K.QId, Text = sb.ToString() });
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(s, i + 1))))
            {
                if (c == '0' && (At(s, i + 1) == 'x' || At(s, i + 1) == 'X'))
                {
                    i += 2;
                    while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
                }
                else
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(At(s, i + 1)) || At(s, i + 1) is '-' or '+'))
                    {
                        i += 2;
                        while (i < s.Length && char.IsDigit(s[i])) i++;
                    }
                }
                list.Add(new Node { Kind = K.Num, Text = s[st..i] });
                continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
            {
                i++;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '#' or '@' or '$')) i++;
                list.Add(new Node { Kind = c == '@' ? K.Var : K.Word, Text = s[st..i] });
                continue;
            }
            if (c == ';') { list.Add(new Node { Kind = K.Semi, Text = ";" }); i++; continue; }
            string op = s.Substring(i, Math.Min(2, s.Length - i));
            if (op is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "+=" or "-=" or "*=" or "/=" or "::") i += 2;
            else { op = c.ToString(); i++; }
            list.Add(new Node { Kind = K.Op, Text = op });
        }
        return Nest(list);
    }

    static char At(string s, int i) => i < s.Length ? s[i] : '\0';

    static List<Node> Nest(List<Node> flat)
    {
        var stack = new Stack<List<Node>>();
        var cur = new List<Node>();
        foreach (var n in flat)
        {
            if (n.IsOp("(")) { stack.Push(cur); cur = []; }
            else if (n.IsOp(")"))
            {
                if (stack.Count == 0) throw new TdsError(102, "Incorrect syntax near ')'.", 15);
                var g = new Node { Kind = K.Group, Items = cur };
                cur = stack.Pop();
                cur.Add(g);
            }
            else cur.Add(n);
        }
        if (stack.Count > 0) throw new TdsError(102, "Incorrect syntax near '('.", 15);
        return cur;
    }

    // ---------- statements ----------

    public static List<Stmt> Parse(List<Node> nodes)
    {
        int i = 0;
        var res = new List<Stmt>();
        while (i < nodes.Count)
        {
            if (nodes[i].Kind == K.Semi) { i++; continue; }
            res.Add(ParseStmt(nodes, ref i));
        }
        return res;
    }

    static Stmt ParseStmt(List<Node> n, ref int i)
    {
        while (i < n.Count && n[i].Kind == K.Semi) i++;
        if (i >= n.Count) return new Stmt { Verb = "NOOP" };
        var w = n[i].Up;
        if (w == "IF" || w == "WHILE")
        {
            i++;
            var st = new Stmt { Verb = w, Nodes = Until(n, ref i, "") };
            st.Then = ParseStmt(n, ref i);
            int j = i;
            while (j < n.Count && n[j].Kind == K.Semi) j++;
            if (w == "IF" && j < n.Count && n[j].Is("ELSE")) { i = j + 1; st.Else = ParseStmt(n, ref i); }
            return st;
        }
        if (w == "BEGIN" && !(i + 1 < n.Count && (n[i + 1].Is("TRAN") || n[i + 1].Is("TRANSACTION"))))
        {
            i++;
            // BEGIN TRY and BEGIN CATCH throw error 102 in this stub, while SQL Server runs
            // TRY...CATCH blocks.
            if (i < n.Count && (n[i].Is("TRY") || n[i].Is("CATCH"))) throw new TdsError(102, "TRY/CATCH is not supported here.", 15);
            var st = new Stmt { Verb = "BLOCK" };
            while (true)
            {
                while (i < n.Count && n[i].Kind == K.Semi) i++;
                if (i >= n.Count) throw new TdsError(102, "Incorrect syntax: BEGIN without END.", 15);
                if (n[i].Is("END")) { i++; break; }
                st.Body.Add(ParseStmt(n, ref i));
            }
            return st;
        }
        if (w == "CREATE" || w == "ALTER")
        {
            int j = i + 1;
            if (j < n.Count && n[j].Is("OR")) j += 2;
            if (j < n.Count && (n[j].Is("PROCEDURE") || n[j].Is("PROC") || n[j].Is("VIEW") || n[j].Is("FUNCTION") || n[j].Is("TRIGGER")))
            {
                var all = n.GetRange(i, n.Count - i);
                i = n.Count;
                return new Stmt { Verb = w, Nodes = all };
            }
        }
        var verb = w == "EXECUTE" ? "EXEC" : w;
        if (n[i].Kind != K.Word || !Starters.Contains(w))
        {
            // Only a single word that ends the batch is taken as a procedure call here. SQL Server
            // also runs a procedure name that opens a batch and is followed by parameters, which
            // this stub rejects with error 102.
            if (n[i].Kind == K.Word && i + 1 >= n.Count) verb = "EXEC"; // a bare procedure name
            else throw new TdsError(102, $"Incorrect syntax near '{n[i]}'.", 15);
            return new Stmt { Verb = verb, Nodes = [new Node { Kind = K.Word, Text = "EXEC" }, n[i++]] };
        }
        var start = i;
        i++;
        var nodes = Until(n, ref i, verb);
        nodes.Insert(0, n[start]);
        return new Stmt { Verb = verb, Nodes = nodes };
    }

    /// <summary>Takes the nodes of one simple statement (or a condition when verb is empty).</summary>
    static List<Node> Until(List<Node> n, ref int i, string verb)
    {
        var res = new List<Node>();
        int caseDepth = 0;
        bool sawSet = false, sawSource = false, sawTo = false;
        string main = verb;
        while (i < n.Count)
        {
            var x = n[i];
            if (x.Kind == K.Semi) break;
            if (x.Kind == K.Word)
            {
                var u = x.Up;
                if (u == "CASE") caseDepth++;
                else if (u == "END" && caseDepth > 0) { caseDepth--; res.Add(x); i++; continue; }
                if (u == "TO") sawTo = true;
                if (Starters.Contains(u) && caseDepth == 0 && main != "MERGE" && !Continues(n, i, res, verb, ref main, ref sawSet, ref sawSource, sawTo))
                    break;
                if (u == "ELSE" && caseDepth > 0) { res.Add(x); i++; continue; }
            }
            res.Add(x);
            i++;
        }
        return res;
    }

    static bool Continues(List<Node> n, int i, List<Node> res, string verb, ref string main, ref bool sawSet, ref bool sawSource, bool sawTo)
    {
        var u = n[i].Up;
        var prev = res.Count > 0 ? res[^1] : null;
        if (verb == "" && res.Count == 0) return true; // a condition starting with a keyword, e.g. IF EXISTS
        if (u == "WITH")
            return !(i + 2 < n.Count && n[i + 1].IsName && (n[i + 2].Is("AS") || (n[i + 2].Kind == K.Group && i + 3 < n.Count && n[i + 3].Is("AS"))));
        if (verb is "GRANT" or "DENY" or "REVOKE") return !sawTo;
        if (verb is "CREATE" or "ALTER" or "DROP")
            return u is "SET" or "UPDATE" or "DELETE" or "INSERT" or "SELECT" or "EXEC" or "EXECUTE" && prev != null && (prev.Is("ON") || prev.Kind == K.Op || prev.Is("CASCADE") || prev.Is("NULL") || prev.Is("DEFAULT") || prev.Is("DELETE"));
        if (main == "WITH" && u is "SELECT" or "INSERT" or "UPDATE" or "DELETE" or "MERGE") { main = u; return true; }
        if (u == "SELECT")
        {
            if (prev != null && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT"))) return true;
            if (main == "INSERT" && !sawSource) { sawSource = true; return true; }
            return false;
        }
        if (u == "SET" && main == "UPDATE" && !sawSet) { sawSet = true; return true; }
        if (u is "EXEC" or "EXECUTE" && main == "INSERT" && !sawSource) { sawSource = true; return true; }
        return false;
    }

    // ---------- names ----------

    public static string Q(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
    public static string Lit(string s) => "'" + s.Replace("'", "''") + "'";

    /// <summary>Reads a possibly qualified name at i (a.b.c, [a].[b]); returns its parts.</summary>
    public static List<string> Name(List<Node> n, ref int i)
    {
        var parts = new List<string>();
        while (i < n.Count)
        {
            if (n[i].IsOp("."))
            {
                if (parts.Count == 0) parts.Add("");
                i++;
                if (i < n.Count && n[i].IsOp(".")) { parts.Add(""); continue; }
                continue;
            }
            if (!n[i].IsName) break;
            if (parts.Count > 0 && !(i > 0 && n[i - 1].IsOp("."))) break;
            parts.Add(n[i].Text);
            i++;
        }
        return parts;
    }

    /// <summary>A table or procedure name as PostgreSQL names it (schema dbo unless given).</summary>
    public static string ObjName(List<string> parts)
    {
        // Only the last two parts are kept, so the database or server prefix of a three- or
        // four-part name is dropped. SQL Server instead resolves such a name in that database.
        var p = parts.Where(x => x != "").ToList();
        if (p.Count >= 2)
        {
            var schema = p[^2];
            if (schema.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase)) schema = "tsql_is";
            return Q(schema) + "." + Q(p[^1]);
        }
        return Q(p[^1]);
    }
}

/// <summary>Turns the nodes of one statement into PostgreSQL text.</summary>
sealed class Rewriter
{
    public Func<string, string> Param = n => throw new TdsError(137, $"Must declare the scalar variable \"{n}\".", 15);
    public readonly Dictionary<string, string> Spelling = new(StringComparer.OrdinalIgnoreCase);
    public Func<string, string, string?>? ColumnType;

    static readonly HashSet<string> ClauseEnd = new(StringComparer.OrdinalIgnoreCase)
    { "FROM", "INTO", "WHERE", "GROUP", "HAVING", "ORDER", "UNION", "EXCEPT", "INTERSECT", "OPTION", "FOR", "OFFSET" };

    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase)
    { "NOLOCK", "UPDLOCK", "HOLDLOCK", "ROWLOCK", "READPAST", "TABLOCK", "TABLOCKX", "XLOCK", "PAGLOCK", "READCOMMITTED", "SERIALIZABLE", "REPEATABLEREAD", "READUNCOMMITTED", "NOWAIT" };

    static readonly Dictionary<string, string> Renames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ISNULL"] = "coalesce", ["CHAR"] = "chr", ["NCHAR"] = "chr", ["REPLICATE"] = "repeat", ["NEWID"] = "gen_random_uuid",
        ["COUNT_BIG"] = "count", ["CEILING"] = "ceiling", ["DB_NAME"] = "current_database", ["FORMAT"] = "tsql.format",
        ["SUSER_NAME"] = "suser_sname", ["SYSDATETIME"] = "getdate", ["CURRENT_TIMESTAMP"] = "getdate", ["ORIGINAL_LOGIN"] = "suser_sname",
    };

    bool top;

    /// <summary>PostgreSQL text of nodes; for a whole statement, unnamed result columns stay unnamed as in SQL Server.</summary>
    public string Emit(List<Node> nodes, bool statement = false)
    {
        top = statement;
        var sb = new StringBuilder();
        Emit(Prepare(nodes), sb);
        return sb.ToString().Trim();
    }

    /// <summary>Structural rewrites of one level (clauses), before tokens are written.</summary>
    List<Node> Prepare(List<Node> src)
    {
        bool isTop = top;
        top = false;
        var n = ForJson(src) ?? new List<Node>(src);
        Dml(n);
        string? limit = null;
        for (int i = 0; i < n.Count; i++)
        {
            var x = n[i];
            if (x.Is("SELECT"))
            {
                int j = i + 1;
                if (j < n.Count && (n[j].Is("DISTINCT") || n[j].Is("ALL"))) j++;
                if (j < n.Count && n[j].Is("TOP"))
                {
                    var cnt = n[j + 1];
                    limit = cnt.Kind == K.Group ? Emit(cnt.Items) : Word(cnt);
                    n.RemoveRange(j, 2);
                    // TOP n PERCENT throws error 102 in this stub, while SQL Server returns that
                    // share of the rows.
                    if (j < n.Count && n[j].Is("PERCENT")) throw new TdsError(102, "TOP PERCENT is not supported.", 15);
                }
                SelectList(n, j, isTop);
                isTop = false;
            }
            else if (x.Is("WITH") && i + 1 < n.Count && n[i + 1].Kind == K.Group && i > 0 && n[i + 1].Items.All(h => h.IsOp(",") || Hints.Contains(h.Text)))
            {
                // Table hints such as NOLOCK or UPDLOCK are removed and have no effect here,
                // whereas SQL Server applies them to its locking.
                n.RemoveRange(i, 2);
                i--;
            }
            else if (x.Is("APPLY") && i > 0 && (n[i - 1].Is("CROSS") || n[i - 1].Is("OUTER")))
            {
                bool outer = n[i - 1].Is("OUTER");
                n[i - 1] = W(outer ? "LEFT" : "CROSS");
                n[i] = W("JOIN LATERAL");
                if (outer)
                {
                    int j = i + 2;
                    if (j < n.Count && n[j].Is("AS")) j++;
                    n.Insert(j + 1, W("ON TRUE"));
                }
            }
            else if (x.Is("COLLATE") && i + 1 < n.Count)
            {
                bool bin = n[i + 1].Text.Contains("BIN", StringComparison.OrdinalIgnoreCase) || n[i + 1].Text.Contains("_CS", StringComparison.OrdinalIgnoreCase);
                int s = OperandStart(n, i);
                var operand = n.GetRange(s, i - s);
                n.RemoveRange(s, i - s + 2);
                n.Insert(s, new Node { Kind = K.Group, Items = operand });
                n.Insert(s + 1, W(bin ? "::text COLLATE \"C\"" : "::citext"));
                i = s + 1;
            }
            else if (x.Is("IN") && i + 1 < n.Count && System.Text.RegularExpressions.Regex.IsMatch(n[i + 1].ToString(), @"^\(SELECT @\w+ WHERE 1 = 0\)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                // Dapper's empty list: an empty set whatever the operand's type (PostgreSQL would type its NULL as text).
                n[i + 1] = W("('{}')");
                bool not = i > 0 && n[i - 1].Is("NOT");
                if (not) n.RemoveAt(--i);
                n[i] = W(not ? "<> ALL" : "= ANY");
            }
            else if (x.Is("OUTPUT") && i + 1 < n.Count)
            {
                int j = i + 1;
                while (j < n.Count && !(n[j].Is("VALUES") || n[j].Is("SELECT") || n[j].Is("WHERE") || n[j].Is("FROM") || n[j].Is("DEFAULT"))) j++;
                var cols = n.GetRange(i + 1, j - i - 1);
                n.RemoveRange(i, j - i);
                n.Add(W("RETURNING"));
                // INSERTED. and DELETED. prefixes are dropped and the columns go to RETURNING.
                // After an UPDATE, PostgreSQL's RETURNING gives the new row, so DELETED.x yields
                // the new value, where SQL Server gives the old one.
                for (int k = 0; k < cols.Count; k++)
                    if ((cols[k].Is("INSERTED") || cols[k].Is("DELETED")) && k + 1 < cols.Count && cols[k + 1].IsOp(".")) k++;
                    else n.Add(cols[k]);
                i--;
            }
        }
        if (limit != null) { n.Add(W("LIMIT")); n.Add(W(limit)); }
        return n;
    }

    /// <summary>SELECT cols FROM ... [ORDER BY ...] FOR JSON PATH[, WITHOUT_ARRAY_WRAPPER][, INCLUDE_NULL_VALUES] as json_agg.</summary>
    List<Node>? ForJson(List<Node> src)
    {
        int forAt = src.FindIndex(x => x.Is("FOR"));
        // Only the select list, the FROM part and ORDER BY are used. ROOT is not acted on, and
        // AUTO is written the same way as PATH. An alias such as 'a.b' stays one flat key, where
        // SQL Server nests it as an inner object.
        if (forAt < 0 || forAt + 1 >= src.Count || !src[forAt + 1].Is("JSON") || !src[0].Is("SELECT")) return null;
        var opts = src.Skip(forAt + 2).Select(x => x.Up).ToList();
        var body = src.Take(forAt).ToList();
        int from = body.FindIndex(x => x.Is("FROM"));
        if (from < 0) from = body.Count;
        int order = body.FindIndex(from, x => x.Is("ORDER"));
        var pairs = new List<string>();
        foreach (var item in Split(body.GetRange(1, from - 1)))
        {
            int asAt = item.FindLastIndex(x => x.Is("AS"));
            string key;
            List<Node> expr;
            if (asAt > 0) { key = item[asAt + 1].Text; expr = item.Take(asAt).ToList(); }
            else if (item.Count > 2 && item[0].IsName && item[1].IsOp("=")) { key = item[0].Text; expr = item.Skip(2).ToList(); }
            else { key = item.Last(x => x.IsName).Text; expr = item; }
            pairs.Add($"{TSql.Lit(key)}, tsql.jv({Emit(expr)})");
        }
        var obj = $"json_build_object({string.Join(", ", pairs)})";
        if (!opts.Contains("INCLUDE_NULL_VALUES")) obj = $"json_strip_nulls({obj})";
        var orderBy = order >= 0 ? " ORDER BY " + Emit(body.Skip(order + 2).ToList()) : "";
        var agg = opts.Contains("WITHOUT_ARRAY_WRAPPER") ? $"(array_agg({obj}{orderBy}))[1]::text" : $"json_agg({obj}{orderBy})::text";
        var res = new List<Node> { W("SELECT " + agg) };
        res.AddRange(body.GetRange(from, (order >= 0 ? order : body.Count) - from));
        return res;
    }

    /// <summary>INSERT without INTO, DELETE without FROM, UPDATE alias ... FROM table alias, qualified SET targets, MERGE's BY TARGET.</summary>
    void Dml(List<Node> n)
    {
        static bool IsVerb(Node x) => x.Is("INSERT") || x.Is("UPDATE") || x.Is("DELETE") || x.Is("MERGE");
        int v = n.Count > 0 && IsVerb(n[0]) ? 0 : -1;
        if (n.Count > 0 && n[0].Is("WITH")) v = Enumerable.Range(1, n.Count - 1).FirstOrDefault(k => IsVerb(n[k]) && n[k - 1].Kind == K.Group, -1);
        if (v < 0) return;
        var verb = n[v].Up;
        if (verb == "INSERT" && v + 1 < n.Count && !n[v + 1].Is("INTO")) n.Insert(v + 1, W("INTO"));
        if (verb == "INSERT" && ColumnType != null)
        {
            int k = v + 2;
            var table = TSql.Name(n, ref k);
            if (k + 1 < n.Count && n[k].Kind == K.Group && n[k + 1].Is("SELECT"))
            {
                var cols = Split(n[k].Items);
                int item = 0;
                for (int j = k + 2; j < n.Count && !(n[j].Kind == K.Word && ClauseEnd.Contains(n[j].Text)); j++)
                {
                    if (n[j].Is("DISTINCT") || n[j].Is("ALL")) continue;
                    if (n[j].IsOp(",")) { item++; continue; }
                    if (n[j].Is("NULL") && (n[j - 1].IsOp(",") || n[j - 1].Is("SELECT") || n[j - 1].Is("DISTINCT")) && (j + 1 == n.Count || n[j + 1].IsOp(",") || n[j + 1].Is("FROM")) && item < cols.Count)
                    {
                        var type = ColumnType(table.Last(), cols[item].Last().Text);
                        if (type != null) n[j] = W("NULL::" + type);
                    }
                }
            }
        }
        if (verb == "DELETE" && v + 1 < n.Count && !n[v + 1].Is("FROM")) n.Insert(v + 1, W("FROM"));
        if (verb == "MERGE")
        {
            for (int i = v; i + 2 < n.Count; i++)
                if (n[i].Is("MATCHED") && n[i + 1].Is("BY"))
                {
                    // WHEN NOT MATCHED BY SOURCE throws error 102 in this stub, though SQL
                    // Server's MERGE supports it.
                    if (n[i + 2].Is("SOURCE")) throw new TdsError(102, "WHEN NOT MATCHED BY SOURCE is not supported.", 15);
                    n.RemoveRange(i + 1, 2);
                }
        }
        if (verb == "UPDATE" && v + 2 < n.Count && n[v + 1].IsName && n[v + 2].Is("SET"))
        {
            int f = n.FindIndex(v, x => x.Is("FROM"));
            if (f > 0)
            {
                int j = f + 1;
                var tbl = TSql.Name(n, ref j);
                if (j < n.Count && n[j].Is("AS")) j++;
                if (j < n.Count && n[j].IsName && n[j].Text.Equals(n[v + 1].Text, StringComparison.OrdinalIgnoreCase) && (j + 1 == n.Count || n[j + 1].Is("WHERE")))
                {
                    var tableNodes = n.GetRange(f + 1, j - f);
                    n.RemoveRange(f, j - f + 1);
                    n.RemoveAt(v + 1);
                    n.InsertRange(v + 1, tableNodes);
                }
            }
        }
        int set = n.FindIndex(v, x => x.Is("SET"));
        while (set >= 0)
        {
            for (int k = set + 1; k + 3 < n.Count; k++)
            {
                if (k == set + 1 || n[k - 1].IsOp(","))
                    if (n[k].IsName && n[k + 1].IsOp(".") && n[k + 2].IsName && n[k + 3].IsOp("=")) n.RemoveRange(k, 2);
                if (n[k].Is("WHERE") || n[k].Is("FROM") || n[k].Is("WHEN")) break;
            }
            set = set + 1 < n.Count ? n.FindIndex(set + 1, x => x.Is("SET")) : -1;
        }
    }

    static Node W(string s) => new() { Kind = K.Raw, Text = s };

    /// <summary>Turns select-list items "alias = expr" into "expr AS alias".</summary>
    static void SelectList(List<Node> n, int from, bool top)
    {
        int itemStart = from;
        for (int j = from; j <= n.Count; j++)
        {
            bool end = j == n.Count || (n[j].Kind == K.Word && ClauseEnd.Contains(n[j].Text)) || n[j].Kind == K.Semi;
            if (end || n[j].IsOp(","))
            {
                if (top && j > itemStart && Unnamed(n.GetRange(itemStart, j - itemStart)))
                {
                    n.Insert(j, W("AS \"?column?\""));
                    j++;
                }
                if (itemStart + 2 < j && n[itemStart].IsName && !TSql.Keywords.Contains(n[itemStart].Text) && n[itemStart + 1].IsOp("="))
                {
                    var alias = n[itemStart];
                    n.RemoveRange(itemStart, 2);
                    j -= 2;
                    n.Insert(j, W("AS"));
                    n.Insert(j + 1, alias);
                    j += 2;
                }
                if (end) return;
                itemStart = j + 1;
            }
        }
    }

    /// <summary>An expression without an alias, which SQL Server leaves without a column name.</summary>
    static bool Unnamed(List<Node> item)
    {
        if (item.Any(x => x.Is("AS")) || item.Count > 1 && item[0].IsName && item[1].IsOp("=") || item.Any(x => x.IsOp("*"))) return false;
        if (item.All(x => x.IsName || x.IsOp("."))) return false;
        var last = item[^1];
        return !(last.IsName && !TSql.Keywords.Contains(last.Text) && item.Count > 1 && !item[^2].IsOp("."));
    }

    /// <summary>Start of the operand that ends just before position i (a.b, f(...), (...)).</summary>
    static int OperandStart(List<Node> n, int i)
    {
        int s = i - 1;
        if (s >= 0 && n[s].Kind == K.Group && s > 0 && n[s - 1].Kind == K.Word && !TSql.Keywords.Contains(n[s - 1].Text)) return s - 1;
        while (s > 1 && n[s - 1].IsOp(".")) s -= 2;
        return s;
    }

    string Word(Node x) => x.Kind == K.Num ? x.Text : x.Kind == K.Var ? Param(x.Text) : TSql.Q(x.Text);

    void Emit(List<Node> n, StringBuilder sb)
    {
        for (int i = 0; i < n.Count; i++)
        {
            var x = n[i];
            var next = i + 1 < n.Count ? n[i + 1] : null;
            switch (x.Kind)
            {
                case K.Str:
                    // LIKE patterns: T-SQL's [_] [%] [[] classes and literal backslashes in PostgreSQL's escape syntax
                    var str = i > 0 && n[i - 1].Is("LIKE") ? x.Text.Replace("\\", "\\\\").Replace("[_]", "\\_").Replace("[%]", "\\%").Replace("[[]", "[") : x.Text;
                    // Other bracket classes such as [a-c] or [^a] stay as written. PostgreSQL's
                    // LIKE matches them as literal characters, while SQL Server reads them as
                    // character sets.
                    sb.Append(' ').Append(TSql.Lit(str));
                    break;
                case K.Num:
                    sb.Append(' ');
                    if (x.Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) sb.Append("'\\x").Append(x.Text[2..]).Append("'::bytea");
                    else sb.Append(x.Text);
                    break;
                case K.Var:
                    sb.Append(' ').Append(x.Text.StartsWith("@@") ? Global(x.Text) ?? Param(x.Text) : Param(x.Text));
                    break;
                case K.Semi: break;
                case K.Op:
                    if (x.Text == ".") sb.Append('.');
                    else if (x.Text == "!<") sb.Append(" >=");
                    else if (x.Text == "!>") sb.Append(" <=");
                    else sb.Append(' ').Append(x.Text);
                    break;
                case K.Group:
                    sb.Append(" (");
                    Emit(Prepare(x.Items), sb);
                    sb.Append(')');
                    break;
                case K.QId:
                    Spell(x.Text);
                    sb.Append(Dot(sb)).Append(TSql.Q(x.Text));
                    break;
                case K.Raw: sb.Append(' ').Append(x.Text); break;
                case K.Word:
                    var prev = i > 0 ? n[i - 1] : null;
                    bool table = prev != null && (prev.IsOp(".") || prev.Is("INTO") || prev.Is("INSERT") || prev.Is("REFERENCES") || prev.Is("TABLE"));
                    if (next?.Kind == K.Group && !table && (!TSql.Keywords.Contains(x.Text) || x.Is("LEFT") || x.Is("RIGHT")))
                    {
                        i += Function(x, next!, sb);
                        break;
                    }
                    var u = x.Up;
                    if (u is "CURRENT_TIMESTAMP") sb.Append(" getdate()");
                    else if (u is "SYSTEM_USER" or "SESSION_USER") sb.Append(" suser_sname()");
                    else if (TSql.Keywords.Contains(x.Text)) sb.Append(' ').Append(u);
                    else
                    {
                        Spell(x.Text);
                        var name = x.Text.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase) ? "tsql_is" : x.Text;
                        sb.Append(Dot(sb)).Append(TSql.Q(name));
                    }
                    break;
            }
        }
    }

    static string Dot(StringBuilder sb) => sb.Length > 0 && sb[^1] == '.' ? "" : " ";

    void Spell(string s)
    {
        if (!Spelling.ContainsKey(s)) Spelling[s] = s;
    }

    static string? Global(string v) => v.ToUpperInvariant() switch
    {
        "@@IDENTITY" => "scope_identity()",
        "@@SPID" => "pg_backend_pid()",
        "@@VERSION" => "'Microsoft SQL Server 2022 (stand-in on PostgreSQL)'",
        "@@SERVERNAME" => "'VELSABEX'",
        _ => null,
    };

    /// <summary>Writes a function call; returns 1 (the group it consumed).</summary>
    int Function(Node name, Node args, StringBuilder sb)
    {
        var u = name.Up;
        var a = Split(args.Items);
        string E(int k) => Emit(a[k]);
        switch (u)
        {
            case "CAST":
            case "TRY_CAST":
            {
                int asAt = args.Items.FindLastIndex(y => y.Is("AS"));
                var expr = Emit(args.Items.GetRange(0, asAt));
                var type = args.Items.GetRange(asAt + 1, args.Items.Count - asAt - 1);
                sb.Append(' ').Append(u == "CAST" ? Cast(expr, type) : TryCast(expr, type));
                return 1;
            }
            case "CONVERT":
            case "TRY_CONVERT":
            {
                var type = a[0];
                var expr = E(1);
                var t = type[0].Up;
                if (a.Count > 2 && t.Contains("CHAR"))
                {
                    var fmt = Style(a[2]);
                    sb.Append($" to_char({expr}, '{fmt}')");
                }
                else if (a.Count > 2 && t.StartsWith("DATE") && a[2][0].Text is "104" or "103")
                    sb.Append($" to_date(({expr})::text, '{(a[2][0].Text == "104" ? "DD.MM.YYYY" : "DD/MM/YYYY")}')");
                else sb.Append(' ').Append(u == "CONVERT" ? Cast(expr, type) : TryCast(expr, type));
                return 1;
            }
            case "IIF":
                sb.Append($" (CASE WHEN {E(0)} THEN {E(1)} ELSE {E(2)} END)");
                return 1;
            case "DATEDIFF":
            case "DATEADD":
            case "DATEPART":
            case "DATENAME":
            {
                var part = a[0][0].Text.ToLowerInvariant() switch { "dd" or "d" => "day", "mm" or "m" => "month", "yy" or "yyyy" => "year", "hh" => "hour", "mi" or "n" => "minute", "ss" or "s" => "second", "dw" => "weekday", var p => p };
                sb.Append($" {u.ToLowerInvariant()}('{part}', {E(1)}{(a.Count > 2 ? ", " + E(2) : "")})");
                return 1;
            }
            case "STRING_AGG":
                sb.Append($" string_agg(({E(0)})::text, {E(1)})");
                return 1;
            case "OBJECT_ID":
                sb.Append($" object_id({string.Join(", ", a.Select(x => Emit(x)))})");
                return 1;
        }
        if (Renames.TryGetValue(u, out var r)) sb.Append(' ').Append(r);
        else sb.Append(' ').Append(u.ToLowerInvariant());
        sb.Append('(');
        Emit(Prepare(args.Items), sb);
        sb.Append(')');
        return 1;
    }

    /// <summary>
    /// Only these style numbers are known. Others that SQL Server accepts, such as 101, throw error
    /// 281 here.
    /// </summary>
    static string Style(List<Node> style) => style[0].Text switch
    {
        "104" => "DD.MM.YYYY", "103" => "DD/MM/YYYY", "120" or "20" => "YYYY-MM-DD HH24:MI:SS", "121" or "21" => "YYYY-MM-DD HH24:MI:SS.MS",
        "23" => "YYYY-MM-DD", "112" => "YYYYMMDD", "108" => "HH24:MI:SS", "126" => "YYYY-MM-DD\"T\"HH24:MI:SS.MS", "4" => "DD.MM.YY",
        var s => throw new TdsError(281, $"{s} is not a valid style number when converting.", 16),
    };

    static List<List<Node>> Split(List<Node> items)
    {
        var res = new List<List<Node>> { new() };
        foreach (var x in items)
            if (x.IsOp(",")) res.Add([]); else res[^1].Add(x);
        return res;
    }

    string Cast(string expr, List<Node> type)
    {
        var t = Types.Map(type, false);
        if (t == "bit") return $"sign(abs(({expr})::numeric))::smallint";
        return $"CAST({expr} AS {t})";
    }

    string TryCast(string expr, List<Node> type)
    {
        var t = Types.Map(type, false);
        if (t == "bit") t = "smallint";
        return $"tsql.try_cast(({expr})::text, NULL::{t})";
    }
}

/// <summary>T-SQL data types and their PostgreSQL counterparts.</summary>
static class Types
{
    /// <summary>Maps a T-SQL type (its nodes: name and optional group) to a PostgreSQL type.</summary>
    public static string Map(List<Node> type, bool column)
    {
        var name = type.Count > 0 ? type[0].Text.ToLowerInvariant() : "";
        if (type.Count > 2 && type[1].IsOp(".")) name = type[2].Text.ToLowerInvariant(); // sys.sysname
        var args = type.FirstOrDefault(x => x.Kind == K.Group)?.Items.Where(x => !x.IsOp(",")).Select(x => x.Text).ToList() ?? [];
        switch (name)
        {
            // tinyint and smallint widen to integer, so values outside their SQL Server ranges,
            // such as 300 for tinyint, are not rejected.
            case "int": case "integer": case "smallint": case "tinyint": return "integer";
            case "bigint": return "bigint";
            case "bit": return column ? "smallint" : "bit";
            case "decimal": case "numeric":
                return args.Count == 0 ? "numeric(18,0)" : $"numeric({string.Join(",", args)})";
            case "money": return "numeric(19,4)";
            case "smallmoney": return "numeric(10,4)";
            case "float": return args.Count > 0 && int.TryParse(args[0], out var f) && f <= 24 ? "real" : "double precision";
            case "real": return "real";
            case "nvarchar": case "varchar": case "nchar": case "char": case "ntext": case "text": case "sysname": case "xml":
                // As column types, all the character types become citext without their length, so
                // SQL Server's truncation error for an overlong value does not arise. Only
                // non-column declarations with a length keep varchar(n).
                if (!column && args.Count > 0 && args[0].ToLowerInvariant() != "max") return $"varchar({args[0]})";
                return "citext";
            // rowversion and timestamp become plain bytea. SQL Server fills such a column itself
            // with a new value on each insert and update, which this type alone does not.
            case "varbinary": case "binary": case "image": case "rowversion": case "timestamp": return "bytea";
            case "date": return "date";
            case "datetime": case "datetime2": case "smalldatetime": return "timestamp";
            case "datetimeoffset": return "timestamptz";
            case "time": return "time";
            case "uniqueidentifier": return "uuid";
            // Types not listed here, such as sql_variant, hierarchyid or geography, throw error
            // 2715, though SQL Server has them.
            default: throw new TdsError(2715, $"Column, parameter, or variable: Cannot find data type {name}.", 16);
        }
    }

    /// <summary>The Npgsql parameter type for a variable declared with this PostgreSQL type.</summary>
    public static NpgsqlTypes.NpgsqlDbType Db(string pg) => pg switch
    {
        "integer" => NpgsqlTypes.NpgsqlDbType.Integer,
        "bigint" => NpgsqlTypes.NpgsqlDbType.Bigint,
        "smallint" or "bit" => NpgsqlTypes.NpgsqlDbType.Smallint,
        "real" or "double precision" => NpgsqlTypes.NpgsqlDbType.Double,
        "bytea" => NpgsqlTypes.NpgsqlDbType.Bytea,
        "date" => NpgsqlTypes.NpgsqlDbType.Date,
        "timestamp" => NpgsqlTypes.NpgsqlDbType.Timestamp,
        "timestamptz" => NpgsqlTypes.NpgsqlDbType.TimestampTz,
        "time" => NpgsqlTypes.NpgsqlDbType.Time,
        "uuid" => NpgsqlTypes.NpgsqlDbType.Uuid,
        _ when pg.StartsWith("numeric") => NpgsqlTypes.NpgsqlDbType.Numeric,
        _ => NpgsqlTypes.NpgsqlDbType.Citext,
    };

    /// <summary>Parses a parameter declaration list of sp_executesql: "@a int, @b nvarchar(10) OUTPUT".</summary>
    public static Dictionary<string, string> Declarations(string decl)
    {
        var res = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var nodes = TSql.Tokenize(decl);
        var item = new List<Node>();
        foreach (var x in nodes.Append(new Node { Kind = K.Op, Text = "," }))
        {
            if (x.IsOp(","))
            {
                if (item.Count > 1 && item[0].Kind == K.Var) res[item[0].Text] = Map(item.Skip(1).Where(y => !y.Is("OUTPUT") && !y.Is("OUT")).ToList(), true);
                item = [];
            }
            else item.Add(x);
        }
        return res;
    }
}
