// T-SQL as the project and EF6's SQL Server provider send it, taken apart into tokens and
// statements and rewritten into PostgreSQL's dialect (see Program.cs).
using System.Text;
using NpgsqlTypes;

namespace SqlServerStandIn;

enum K { Word, Quoted, Str, Num, Var, Sym }

sealed class Tok
{
    public K Kind;
    public string Text;
    public int Pos, End;
    public string Up => Text.ToUpperInvariant();
    public bool IsName => Kind is K.Word or K.Quoted;
    public bool Is(string w) => Kind == K.Word && string.Equals(Text, w, StringComparison.OrdinalIgnoreCase);
    public bool IsSym(string s) => Kind == K.Sym && Text == s;
}

/// <summary>The tokens of one batch, with the text they came from.</summary>
sealed class Script : List<Tok>
{
    public string Src;
}

/// <summary>A SQL Server type as PostgreSQL spells it; Db is Unknown for character types.</summary>
sealed record PgType(string Sql, NpgsqlDbType Db)
{
    public bool IsText => Db == NpgsqlDbType.Unknown;
}

sealed class TsqlError(string message, int number = 50000) : Exception(message)
{
    public int Number { get; } = number;
}

static class Lexer
{
    public static Script Lex(string s)
    {
        var l = new Script { Src = s };
        int i = 0;
        char At(int j) => j < s.Length ? s[j] : '\0';
        while (i < s.Length)
        {
            char c = s[i];
            int st = i;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && At(i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && At(i + 1) == '*')
            {
                int d = 0;
                do
                {
                    if (s[i] == '/' && At(i + 1) == '*') { d++; i += 2; }
                    else if (s[i] == '*' && At(i + 1) == '/') { d--; i += 2; }
                    else i++;
                } while (d > 0 && i < s.Length);
                continue;
            }
            K kind;
            string text;
            if (c == '\'' || (c is 'N' or 'n' && At(i + 1) == '\''))
            {
                if (c != '\'') i++;
                int q = i++;
                while (i < s.Length && !(s[i] == '\'' && At(i + 1) != '\'')) i += s[i] == '\'' ? 2 : 1;
                i = Math.Min(i + 1, s.Length);
                kind = K.Str;
                text = s[q..i];
            }
            else if (c is '[' or '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (i < s.Length)
                {
                    if (s[i] == close)
                    {
                        if (At(i + 1) != close) { i++; break; }
                        i++;
                    }
                    sb.Append(s[i++]);
                }
                kind = K.Quoted;
                text = sb.ToString();
            }
            else if (char.IsLetter(c) || c is '_' or '#' or '@')
            {
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '#' or '@' or '$')) i++;
                kind = c == '@' ? K.Var : K.Word;
                text = s[st..i];
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(i + 1))))
            {
                if (c == '0' && At(i + 1) is 'x' or 'X')
                    for (i += 2; i < s.Length && Uri.IsHexDigit(s[i]);) i++;
                else
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (At(i) is 'e' or 'E' && (char.IsDigit(At(i + 1)) || At(i + 1) is '+' or '-'))
                        for (i += 2; i < s.Length && char.IsDigit(s[i]);) i++;
                }
                kind = K.Num;
                text = s[st..i];
            }
            else
            {
                string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                i += two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "::" or "||" ? 2 : 1;
                kind = K.Sym;
                text = s[st..i];
            }
            l.Add(new Tok { Kind = kind, Text = text, Pos = st, End = i });
        }
        return l;
    }

    /// <summary>The content of a string literal token, quotes removed.</summary>
    public static string Unquote(Tok k) => k.Text[1..^1].Replace("''", "'");
}

/// <summary>Where statements, blocks and lists begin and end in a token list.</summary>
static class Syntax
{
    static readonly HashSet<string> Starts = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "DROP", "CREATE", "ALTER", "DBCC", "EXEC", "EXECUTE",
        "DECLARE", "SET", "TRUNCATE", "BEGIN", "COMMIT", "ROLLBACK", "IF", "ELSE", "PRINT", "RETURN",
        "USE", "END", "WITH", "MERGE", "WHILE", "SAVE", "RAISERROR", "THROW", "GO", "GRANT",
    };

    public static bool IsTran(List<Tok> t, int j, int end) =>
        j < end && (t[j].Is("TRAN") || t[j].Is("TRANSACTION") || t[j].Is("DISTRIBUTED"));

    /// <summary>The index where the statement starting at i ends (exclusive).</summary>
    public static int StmtEnd(List<Tok> t, int i, int end)
    {
        string first = t[i].Up, second = i + 1 < end ? t[i + 1].Up : "";
        if (first is "CREATE" or "ALTER" && IsProc(t, i)) return end;
        if (first is "BEGIN" or "COMMIT" or "ROLLBACK" or "SAVE")
        {
            int j = i + 1;
            if (IsTran(t, j, end) || (j < end && t[j].Is("WORK"))) j++;
            if (j < end && t[j].Kind != K.Sym && !Starts.Contains(t[j].Text)) j++;
            return j;
        }
        int depth = 0, cases = 0;
        bool body = false;
        for (int j = i + 1; j < end; j++)
        {
            var k = t[j];
            if (k.IsSym("(")) depth++;
            else if (k.IsSym(")")) depth--;
            else if (k.IsSym(";") && depth == 0) return j;
            if (depth > 0 || k.Kind != K.Word) continue;
            string u = k.Up;
            if (cases > 0)
            {
                if (u == "CASE") cases++;
                else if (u == "END") cases--;
                continue;
            }
            if (u == "CASE") { cases++; continue; }
            if (u is "VALUES" && first == "INSERT") body = true;
            if (!Starts.Contains(u)) continue;
            string prev = t[j - 1].Up, next = j + 1 < end ? t[j + 1].Up : "";
            if (prev is "UNION" or "ALL" or "EXCEPT" or "INTERSECT" or "GRANT" || (prev == "ON" && u is "DELETE" or "UPDATE")
                || (prev is "DELETE" or "UPDATE" && u == "SET")) continue;
            if ((u == "WITH" && (next == "(" || first == "DBCC")) || (u == "IF" && prev is "TABLE" or "PROC" or "PROCEDURE" or "VIEW" or "INDEX" or "FUNCTION")) continue;
            if (first == "ALTER" && u is "ALTER" or "DROP" && next is "COLUMN" or "CONSTRAINT") continue;
            if (!body && ((first == "INSERT" && u is "SELECT" or "EXEC" or "EXECUTE")
                || (first == "UPDATE" && u == "SET")
                || (first == "WITH" && u is "SELECT" or "INSERT" or "UPDATE" or "DELETE")
                || (first is "CREATE" or "ALTER" && second == "VIEW" && u == "SELECT")))
            {
                body = true;
                continue;
            }
            return j;
        }
        return end;
    }

    public static bool IsProc(List<Tok> t, int i)
    {
        int j = i + 1;
        if (j + 1 < t.Count && t[j].Is("OR")) j += 2;
        return j < t.Count && (t[j].Is("PROC") || t[j].Is("PROCEDURE"));
    }

    /// <summary>The index of the END closing a BEGIN block whose body starts at i.</summary>
    public static int BlockEnd(List<Tok> t, int i, int end)
    {
        int d = 0;
        for (int j = i; j < end; j++)
        {
            if (t[j].Is("CASE") || (t[j].Is("BEGIN") && !IsTran(t, j + 1, end))) d++;
            else if (t[j].Is("END") && d-- == 0) return j;
        }
        return end;
    }

    /// <summary>The end of one statement, block, or IF with its branches, starting at i.</summary>
    public static int Extent(List<Tok> t, int i, int end)
    {
        if (i >= end) return end;
        if (t[i].IsSym(";")) return i + 1;
        if (t[i].Is("BEGIN") && !IsTran(t, i + 1, end)) return Math.Min(BlockEnd(t, i + 1, end) + 1, end);
        if (!t[i].Is("IF")) return StmtEnd(t, i, end);
        int e = Extent(t, StmtEnd(t, i, end), end);
        return e < end && t[e].Is("ELSE") ? Extent(t, e + 1, end) : e;
    }

    public static int[] Matches(List<Tok> t)
    {
        var m = new int[t.Count];
        var open = new Stack<int>();
        for (int j = 0; j < t.Count; j++)
        {
            m[j] = -1;
            if (t[j].IsSym("(")) open.Push(j);
            else if (t[j].IsSym(")") && open.Count > 0) m[m[j] = open.Pop()] = j;
        }
        while (open.Count > 0) m[open.Pop()] = t.Count;
        return m;
    }

    /// <summary>Ranges of the comma-separated items between i and end at paren depth 0.</summary>
    public static List<(int A, int B)> Split(List<Tok> t, int i, int end)
    {
        var r = new List<(int, int)>();
        int d = 0, st = i;
        for (int j = i; j < end; j++)
        {
            if (t[j].IsSym("(")) d++;
            else if (t[j].IsSym(")")) d--;
            else if (t[j].IsSym(",") && d == 0) { r.Add((st, j)); st = j + 1; }
        }
        if (st < end) r.Add((st, end));
        return r;
    }

    /// <summary>The index after a possibly qualified name (a.b.c, db..t) starting at j.</summary>
    public static int NameEnd(List<Tok> t, int j)
    {
        int k = j + 1;
        while (k < t.Count && t[k].IsSym("."))
        {
            k++;
            if (k < t.Count && t[k].IsName) k++;
        }
        return k;
    }

    /// <summary>A procedure's name as kept: the last part, lower case.</summary>
    public static string ObjectName(string qualified)
    {
        var s = qualified.Replace("[", "").Replace("]", "");
        return s[(s.LastIndexOf('.') + 1)..].ToLowerInvariant();
    }
}

static class Types
{
    /// <summary>Reads a SQL Server type (name and optional arguments) at j.</summary>
    public static PgType Parse(List<Tok> t, ref int j, int end)
    {
        string n = t[j++].Text.ToLowerInvariant(), a = null;
        if (n == "double" && j < end && t[j].Is("precision")) j++;
        if (j < end && t[j].IsSym("("))
        {
            int k = j + 1;
            var sb = new StringBuilder();
            while (k < end && !t[k].IsSym(")")) sb.Append(t[k++].Text);
            a = sb.ToString().ToLowerInvariant();
            j = k + 1;
        }
        return Map(n, a);
    }

    /// <summary>
    /// datetime2 precision is capped at 6, while SQL Server allows up to 7. rowversion and
    /// timestamp become plain bytea columns that are never filled in automatically, unlike SQL
    /// Server, which generates a new value on each insert and update.
    /// </summary>
    public static PgType Map(string n, string a) => n switch
    {
        "varchar" or "nvarchar" => new(a is null or "max" ? "text" : $"varchar({a})", NpgsqlDbType.Unknown),
        "char" or "nchar" => new(a is null or "max" ? "text" : $"char({a})", NpgsqlDbType.Unknown),
        "text" or "ntext" or "xml" or "sysname" or "sql_variant" => new("text", NpgsqlDbType.Unknown),
        "int" or "integer" => new("int", NpgsqlDbType.Integer),
        "bigint" => new("bigint", NpgsqlDbType.Bigint),
        "smallint" or "tinyint" => new("smallint", NpgsqlDbType.Smallint),
        "bit" => new("boolean", NpgsqlDbType.Boolean),
        "decimal" or "numeric" or "dec" => new(a is null ? "numeric(18,0)" : $"numeric({a})", NpgsqlDbType.Numeric),
        "money" => new("numeric(19,4)", NpgsqlDbType.Numeric),
        "smallmoney" => new("numeric(10,4)", NpgsqlDbType.Numeric),
        "float" when a != null && int.TryParse(a, out int f) && f <= 24 => new("real", NpgsqlDbType.Real),
        "float" or "double" => new("double precision", NpgsqlDbType.Double),
        "real" => new("real", NpgsqlDbType.Real),
        "datetime" => new("timestamp(3)", NpgsqlDbType.Timestamp),
        "smalldatetime" => new("timestamp(0)", NpgsqlDbType.Timestamp),
        "datetime2" => new(a is null ? "timestamp" : $"timestamp({Math.Min(int.Parse(a), 6)})", NpgsqlDbType.Timestamp),
        "date" => new("date", NpgsqlDbType.Date),
        "time" => new("time", NpgsqlDbType.Time),
        "datetimeoffset" => new("timestamptz", NpgsqlDbType.TimestampTz),
        "varbinary" or "binary" or "image" or "rowversion" or "timestamp" => new("bytea", NpgsqlDbType.Bytea),
        "uniqueidentifier" => new("uuid", NpgsqlDbType.Uuid),
        _ => new(a is null ? n : $"{n}({a})", NpgsqlDbType.Unknown),
    };
}

/// <summary>Rewrites one T-SQL statement (or expression) of a token list into PostgreSQL.
/// Variables become positional parameters ($1...) whose values are in Params.</summary>
sealed class Translator(Engine e, List<Tok> t)
{
    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase)
    {
        "NOLOCK", "READUNCOMMITTED", "UPDLOCK", "ROWLOCK", "HOLDLOCK", "TABLOCK", "TABLOCKX", "PAGLOCK",
        "READPAST", "XLOCK", "NOWAIT", "SERIALIZABLE", "READCOMMITTED", "REPEATABLEREAD", "INDEX", "FORCESEEK",
    };
    static readonly HashSet<string> Clauses = new(StringComparer.OrdinalIgnoreCase)
    {
        "WHERE", "GROUP", "ORDER", "HAVING", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "JOIN",
        "ON", "UNION", "EXCEPT", "INTERSECT", "OPTION", "FOR",
    };

    readonly int[] match = Syntax.Matches(t);
    readonly Dictionary<string, int> index = new(StringComparer.OrdinalIgnoreCase);
    public readonly List<Var> Params = [];
    public string Verb = "";
    public bool Into;
    bool ddl;
    int skipFrom = -1, skipTo = -1;

    public static string Ident(string n) => "\"" + n.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    public string Statement(int i, int end)
    {
        string u0 = t[i].Up, u1 = i + 1 < end ? t[i + 1].Up : "";
        Verb = u0;
        if (u0 == "CREATE" && u1 == "TABLE") return CreateTable(i + 2, end);
        if (u0 is "CREATE" or "DROP" && u1 is "INDEX" or "UNIQUE" or "CLUSTERED" or "NONCLUSTERED") ddl = true;
        if (u0 == "WITH")
            for (int j = i + 1; j < end && Verb == "WITH"; j++)
            {
                if (t[j].IsSym("(")) j = match[j];
                else if (t[j].Up is "SELECT" or "INSERT" or "UPDATE" or "DELETE") Verb = t[j].Up;
            }
        if (u0 == "SELECT" && Top(i, end, "INTO") is int into and >= 0)
        {
            int ne = Syntax.NameEnd(t, into + 1);
            string name = Tr(into + 1, ne);
            (skipFrom, skipTo, Into) = (into, ne, true);
            return $"CREATE {(t[ne - 1].Text.StartsWith('#') ? "TEMP " : "")}TABLE {name} AS {Tr(i, end)}";
        }
        return Tr(i, end);
    }

    public string Expr(int i, int end) => Tr(i, end);

    int Top(int i, int end, string w)
    {
        for (int j = i; j < end; j++)
        {
            if (t[j].IsSym("(")) j = match[j];
            else if (t[j].Is(w)) return j;
        }
        return -1;
    }

    string CreateTable(int j, int end)
    {
        ddl = true;
        int p = Syntax.NameEnd(t, j);
        string name = Tr(j, p), temp = t[p - 1].Text.StartsWith('#') ? "TEMP " : "";
        if (p >= end || !t[p].IsSym("(")) return $"CREATE {temp}TABLE {name} {Tr(p, end)}";
        var defs = Syntax.Split(t, p + 1, match[p]).Select(d => Def(d.A, d.B, false)).Where(d => d != null);
        return $"CREATE {temp}TABLE {name} ({string.Join(", ", defs)})";
    }

    string Def(int a, int b, bool add)
    {
        if (t[a].Kind == K.Word && t[a].Up is "CONSTRAINT" or "PRIMARY" or "UNIQUE" or "FOREIGN" or "CHECK")
            return (add ? "ADD " : "") + Tr(a, b);
        // An inline INDEX definition inside CREATE TABLE is dropped, so no index is created,
        // unlike SQL Server, which builds it together with the table.
        if (t[a].Is("INDEX")) return null;
        int q = a + 1;
        var type = Types.Parse(t, ref q, b);
        return $"{(add ? "ADD COLUMN " : "")}{Ident(t[a].Text)} {type.Sql} {Tr(q, b)}".TrimEnd();
    }

    /// <summary>Tokens to drop before j for a dbo / database prefix (dbo., db..x, db.dbo.x).</summary>
    int Prefix(int j)
    {
        bool Dot(int x) => x < t.Count && t[x].IsSym(".");
        bool Dbo(int x) => x < t.Count && t[x].IsName && t[x].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase);
        if (!t[j].IsName || !Dot(j + 1)) return 0;
        if (Dbo(j)) return 2;
        if (Dot(j + 2)) return 3;
        return Dbo(j + 2) && Dot(j + 3) ? 4 : 0;
    }

    bool IsHint(int j) => j < t.Count && t[j].Kind == K.Word && Hints.Contains(t[j].Text);

    string VarRef(string v)
    {
        // @@ERROR always becomes the literal 0, unlike SQL Server, where it holds the error number
        // of the previous statement. @@SERVERNAME is a fixed literal rather than the server's
        // name. Any other @@ name throws a TsqlError with number 50000.
        if (v.StartsWith("@@"))
            return v.ToUpperInvariant() switch
            {
                "@@ROWCOUNT" => e.RowCount.ToString(),
                "@@IDENTITY" => "scope_identity()",
                "@@TRANCOUNT" => e.TranCount.ToString(),
                "@@SPID" => "pg_backend_pid()",
                "@@VERSION" => "version()",
                "@@ERROR" => "0",
                "@@SERVERNAME" => "'standin'",
                _ => throw new TsqlError($"{v} is not supported by the SQL Server stand-in."),
            };
        string name = v[1..];
        var x = e.GetVar(name) ?? throw new TsqlError($"Must declare the scalar variable \"{v}\".", 137);
        if (!index.TryGetValue(name, out int k))
        {
            Params.Add(x);
            index[name] = k = Params.Count;
        }
        return x.Cast != null ? $"CAST(${k} AS {x.Cast})" : "$" + k;
    }



    static void Put(StringBuilder sb, string s)
    {
        if (s.Length == 0) return;
        if (sb.Length > 0 && sb[^1] is not ('(' or '.') && s[0] is not (')' or ',' or '.')) sb.Append(' ');
        sb.Append(s);
    }

    string Tr(int i, int end)
    {
        var sb = new StringBuilder();
        string limit = null;
        for (int j = i; j < end; j++)
        {
            if (j == skipFrom) { j = skipTo - 1; continue; }
            var k = t[j];
            int n = Prefix(j);
            if (n > 0) { j += n - 1; continue; }
            switch (k.Kind)
            {
                case K.Str:
                    Put(sb, k.Text);
                    continue;
                case K.Num:
                    Put(sb, k.Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? $"'\\x{k.Text[2..]}'::bytea"
                        : k.Text.StartsWith('.') ? "0" + k.Text : k.Text);
                    continue;
                case K.Var:
                    Put(sb, VarRef(k.Text));
                    continue;
                case K.Quoted:
                    Put(sb, Ident(k.Text));
                    continue;
                case K.Sym when k.Text == "(":
                    // A parenthesised list that starts with a table hint such as NOLOCK is dropped
                    // whole, so locking hints have no effect here, unlike SQL Server, which
                    // applies them.
                    if (!IsHint(j + 1)) Put(sb, "(" + Tr(j + 1, match[j]) + ")");
                    j = match[j];
                    continue;
                case K.Sym:
                    if (k.Text != ";") Put(sb, k.Text switch { "!=" => "<>", "!<" => ">=", "!>" => "<=", _ => k.Text });
                    continue;
            }
            if (k.Text.StartsWith('#')) { Put(sb, Ident(k.Text)); continue; }
            bool call = j + 1 < end && t[j + 1].IsSym("(");
            int m = call ? match[j + 1] : -1;
            string u = k.Up, rename = null;
            switch (u)
            {
                case "SELECT":
                    Put(sb, "SELECT");
                    if (j + 1 < end && t[j + 1].Is("DISTINCT")) Put(sb, t[++j].Text);
                    if (j + 2 < end && t[j + 1].Is("TOP"))
                    {
                        j += 2;
                        if (t[j].IsSym("(")) { limit = Tr(j + 1, match[j]); j = match[j]; }
                        else limit = Tr(j, j + 1);
                        // TOP n PERCENT clears the limit, so every row comes back, unlike SQL
                        // Server, which returns only that percentage of the rows.
                        if (j + 1 < end && t[j + 1].Is("PERCENT")) { j++; limit = null; }
                        // WITH TIES is skipped, so only n rows are returned. SQL Server also
                        // returns the rows that tie with the last one on the ORDER BY values.
                        if (j + 2 < end && t[j + 1].Is("WITH") && t[j + 2].Is("TIES")) j += 2;
                    }
                    continue;
                case "WITH" when call && (ddl || IsHint(j + 2)):
                // Query hints in OPTION (...) are dropped whole and have no effect, unlike SQL
                // Server, which applies them to the plan.
                case "OPTION" when call:
                    j = m;
                    continue;
                // COLLATE and the collation name after it are skipped, so comparisons use the
                // database's default collation rather than the one named, as SQL Server would.
                case "COLLATE":
                    j++;
                    continue;
                case "ISNULL": rename = "coalesce"; break;
                case "GETDATE" or "SYSDATETIME": rename = "getdate"; break;
                case "CURRENT_TIMESTAMP": rename = "getdate()"; break;
                case "COUNT_BIG": rename = "count"; break;
                case "SUM" when call: rename = "tsum"; break;
                case "COUNT" when call:
                {
                    string s = $"count({Tr(j + 2, m)})";
                    j = m;
                    if (j + 2 < end && t[j + 1].Is("OVER") && t[j + 2].IsSym("("))
                    {
                        s += $" OVER ({Tr(j + 3, match[j + 2])})";
                        j = match[j + 2];
                    }
                    Put(sb, $"CAST({s} AS int)");
                    continue;
                }
                // TRY_CAST is emitted as a plain CAST, so a value that cannot be converted raises
                // an error, unlike SQL Server, where TRY_CAST returns null.
                case "CAST" or "TRY_CAST" when call:
                {
                    int a = Top(j + 2, m, "AS"), q = a + 1;
                    Put(sb, $"CAST({Tr(j + 2, a)} AS {Types.Parse(t, ref q, m).Sql})");
                    j = m;
                    continue;
                }
                case "CROSS" or "OUTER" when j + 2 < end && t[j + 1].Is("APPLY"):
                {
                    Put(sb, u == "CROSS" ? "CROSS JOIN LATERAL" : "LEFT JOIN LATERAL");
                    j += 2;
                    int close = t[j].IsSym("(") ? match[j] : match[j + 1];
                    Put(sb, Tr(j, close + 1));
                    j = close;
                    if (j + 2 < end && t[j + 1].Is("AS")) { Put(sb, "AS " + Ident(t[j + 2].Text)); j += 2; }
                    else if (j + 1 < end && t[j + 1].IsName && !Clauses.Contains(t[j + 1].Text)) Put(sb, Ident(t[++j].Text));
                    if (u == "OUTER") Put(sb, "ON true");
                    continue;
                }
                case "INSERT" when !ddl:
                    Put(sb, j + 1 < end && t[j + 1].Is("INTO") ? "INSERT" : "INSERT INTO");
                    continue;
                case "DELETE" when !ddl:
                    Put(sb, j + 1 < end && t[j + 1].Is("FROM") ? "DELETE" : "DELETE FROM");
                    continue;
                case "ASC" or "DESC":
                    if (!ddl) Put(sb, u == "ASC" ? "ASC NULLS FIRST" : "DESC NULLS LAST");
                    continue;
                case "CLUSTERED" or "NONCLUSTERED" or "ROWGUIDCOL" when ddl:
                    continue;
                // Any seed and increment arguments to IDENTITY(seed, increment) are skipped, so
                // numbering uses the PostgreSQL defaults, unlike SQL Server, which starts at the
                // seed and steps by the increment.
                case "IDENTITY" when ddl:
                    Put(sb, "GENERATED BY DEFAULT AS IDENTITY");
                    if (call) j = m;
                    continue;
                case "NOT" when ddl && j + 2 < end && t[j + 1].Is("FOR") && t[j + 2].Is("REPLICATION"):
                    j += 2;
                    continue;
                case "ON" when ddl && j + 1 < end && t[j + 1].IsName && t[j + 1].Up == "PRIMARY":
                case "TEXTIMAGE_ON" when ddl:
                    j++;
                    continue;
            }
            Put(sb, rename ?? k.Text);
        }
        if (limit != null) Put(sb, "LIMIT " + limit);
        return sb.ToString();
    }
}
