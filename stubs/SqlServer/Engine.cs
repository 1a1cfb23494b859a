// Runs T-SQL batches, sp_executesql calls and stored procedures of one client session on its
// PostgreSQL connection, writing the results as TDS tokens (see Program.cs).
using System.Globalization;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

/// <summary>A T-SQL variable or parameter: its value, how it is sent to PostgreSQL, its declared type.</summary>
sealed class Var
{
    public object Value;
    public NpgsqlDbType Type;
    public string Cast;
    public PgType Declared;

    public static Var Bind(object v, PgType declared)
    {
        if (v is DBNull) v = null;
        if (v is DateTimeOffset o) v = o.UtcDateTime;
        if (declared is { IsText: false } && v is string)
            return new Var { Value = v, Type = NpgsqlDbType.Unknown, Cast = declared.Sql, Declared = declared };
        if (declared is { IsText: true } && v is not (null or string))
            v = v is bool b ? (b ? "1" : "0") : Convert.ToString(v, CultureInfo.InvariantCulture);
        var type = v switch
        {
            null => declared?.Db ?? NpgsqlDbType.Unknown,
            int => NpgsqlDbType.Integer,
            long => NpgsqlDbType.Bigint,
            short => NpgsqlDbType.Smallint,
            bool => NpgsqlDbType.Boolean,
            decimal => NpgsqlDbType.Numeric,
            double => NpgsqlDbType.Double,
            float => NpgsqlDbType.Real,
            DateTime d => d.Kind == DateTimeKind.Utc ? NpgsqlDbType.TimestampTz : NpgsqlDbType.Timestamp,
            TimeSpan => NpgsqlDbType.Time,
            byte[] => NpgsqlDbType.Bytea,
            Guid => NpgsqlDbType.Uuid,
            _ => NpgsqlDbType.Unknown,
        };
        return new Var { Value = v, Type = type, Declared = declared };
    }
}

/// <summary>An argument of a procedure call: by name or position, maybe an OUTPUT one.</summary>
sealed record Arg(string Name, object Value, bool Output, string Target = null);

sealed class Engine(NpgsqlConnection pg, Tds w)
{
    Dictionary<string, Var> vars = new(StringComparer.OrdinalIgnoreCase);
    bool noCount, returned;
    int returnStatus, depth;
    Script namesOf;
    Dictionary<string, string> names;
    public long RowCount;
    public int TranCount;
    long tranId;
    public string LastSql;

    public Var GetVar(string name) => vars.GetValueOrDefault(name);

    public void Batch(string text)
    {
        (vars, depth, returned) = (new(StringComparer.OrdinalIgnoreCase), 0, false);
        RunText(text);
    }

    /// <summary>One call of an RPC request: sp_executesql or a stored procedure by name.</summary>
    public void Rpc(string name, List<Arg> args, bool last)
    {
        (vars, depth, returned) = (new(StringComparer.OrdinalIgnoreCase), 1, false);
        Dictionary<string, Var> outs;
        int status = 0;
        if (name == "sp_executesql")
            outs = ExecuteSql(args);
        else
            status = CallProc(name, args, out outs);
        depth = 0;
        w.ReturnStatus(status);
        for (int i = 0; i < args.Count; i++)
            if (args[i].Output)
                w.ReturnValue(i, "@" + args[i].Name, outs.GetValueOrDefault(args[i].Name)?.Value);
        w.Done(0xFE, last ? 0 : 1, 0, 0);
    }

    Dictionary<string, Var> ExecuteSql(List<Arg> args)
    {
        string sql = Convert.ToString(args[0].Value);
        var declared = new Dictionary<string, PgType>(StringComparer.OrdinalIgnoreCase);
        if (args.Count > 1 && args[1].Value is string decl && (args[1].Name is "" or "params"))
        {
            var d = Lexer.Lex(decl);
            foreach (var (a, b) in Syntax.Split(d, 0, d.Count))
            {
                int j = a + 1;
                declared[d[a].Text[1..]] = Types.Parse(d, ref j, b);
            }
        }
        foreach (var a in args.Skip(2))
            vars[a.Name] = Var.Bind(a.Value, declared.GetValueOrDefault(a.Name));
        RunText(sql);
        return vars;
    }

    void RunText(string text)
    {
        var t = Lexer.Lex(text);
        RunRange(t, 0, t.Count);
    }

    int RunStmt(Script t, int i, int end)
    {
        if (t[i].IsSym(";")) return i + 1;
        if (t[i].Is("BEGIN") && !Syntax.IsTran(t, i + 1, end))
        {
            int e = Syntax.BlockEnd(t, i + 1, end);
            RunRange(t, i + 1, e);
            return Math.Min(e + 1, end);
        }
        if (t[i].Is("IF"))
        {
            int c = Syntax.StmtEnd(t, i, end), e1 = Syntax.Extent(t, c, end), e2 = e1;
            bool hasElse = e1 < end && t[e1].Is("ELSE");
            if (hasElse) e2 = Syntax.Extent(t, e1 + 1, end);
            if (Convert.ToInt32(Eval(t, i + 1, c, "CASE WHEN {0} THEN 1 ELSE 0 END")) == 1) RunRange(t, c, e1);
            else if (hasElse) RunRange(t, e1 + 1, e2);
            return e2;
        }
        int end2 = Syntax.StmtEnd(t, i, end);
        Exec(t, i, end2);
        return Math.Max(end2, i + 1);
    }

    void RunRange(Script t, int i, int end)
    {
        while (i < end && !returned) i = RunStmt(t, i, end);
    }

    void Exec(Script t, int i, int e)
    {
        string u = t[i].Kind == K.Word ? t[i].Up : "", u1 = i + 1 < e ? t[i + 1].Up : "";
        switch (u)
        {
            case "BEGIN": Begin(0); return;
            case "COMMIT": Commit(); return;
            case "ROLLBACK": Rollback(); return;
            case "DECLARE": Declare(t, i + 1, e); return;
            case "EXEC" or "EXECUTE": ExecCall(t, i + 1, e); return;
            // These statements do nothing in this stub; in SQL Server USE switches the database,
            // PRINT sends a message, GRANT, DENY and REVOKE change permissions and SAVE
            // TRANSACTION sets a savepoint.
            case "DBCC" or "USE" or "PRINT" or "GO" or "GRANT" or "DENY" or "REVOKE" or "SAVE": return;
            case "SET" when i + 1 < e && t[i + 1].Kind == K.Var:
            {
                string name = t[i + 1].Text[1..];
                var old = GetVar(name) ?? throw new TsqlError($"Must declare the scalar variable \"@{name}\".", 137);
                vars[name] = Var.Bind(Eval(t, i + 3, e, null, old.Declared), old.Declared);
                return;
            }
            case "SET":
                // Only SET NOCOUNT takes effect here; SQL Server also applies its other SET
                // options, such as XACT_ABORT or the ANSI settings, which this stub ignores.
                if (u1 == "NOCOUNT" && i + 2 < e) noCount = t[i + 2].Is("ON");
                return;
            case "RETURN":
                if (i + 1 < e) returnStatus = Convert.ToInt32(Eval(t, i + 1, e));
                returned = true;
                return;
            // Both always end the batch, taking the first string literal as the message, and
            // Request writes it at severity 16. SQL Server uses the given severity and state,
            // fills in RAISERROR's format arguments, and at severity 10 or below only sends an
            // informational message.
            case "RAISERROR" or "THROW":
                var msg = t.Skip(i).Take(e - i).FirstOrDefault(k => k.Kind == K.Str);
                throw new TsqlError(msg == null ? "Error raised." : Lexer.Unquote(msg));
            // SQL Server runs WHILE loops; this stub rejects them.
            case "WHILE":
                throw new TsqlError("WHILE is not supported by the SQL Server stand-in.");
            case "CREATE" or "ALTER" when Syntax.IsProc(t, i):
                CreateProc(t, i, e);
                return;
            case "DROP" when u1 is "PROC" or "PROCEDURE":
                DropProc(t, i + 2, e);
                return;
            case "SELECT" when i + 2 < e && t[i + 1].Kind == K.Var && t[i + 2].IsSym("="):
                SelectAssign(t, i, e);
                return;
        }
        var tr = new Translator(this, t);
        string sql = tr.Statement(i, e);
        if (sql.Length == 0) return;
        int cmd = tr.Verb switch { "SELECT" when tr.Into => 0xC3, "SELECT" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
        Query(sql, tr.Params, t, cmd);
    }

    void Declare(Script t, int i, int e)
    {
        foreach (var (a, b) in Syntax.Split(t, i, e))
        {
            int j = a + 1;
            if (t[j].Is("AS")) j++;
            // SQL Server accepts DECLARE @t TABLE (...); this stub rejects table variables.
            if (t[j].Is("TABLE")) throw new TsqlError("Table variables are not supported by the SQL Server stand-in.");
            var type = Types.Parse(t, ref j, b);
            vars[t[a].Text[1..]] = Var.Bind(j < b && t[j].IsSym("=") ? Eval(t, j + 1, b, null, type) : null, type);
        }
    }

    /// <summary>SELECT @a = x, @b = y FROM ...: the last row's values go to the variables.</summary>
    void SelectAssign(Script t, int i, int e)
    {
        int from = i + 1;
        for (int d = 0; from < e && !(d == 0 && t[from].Is("FROM")); from++)
            d += t[from].IsSym("(") ? 1 : t[from].IsSym(")") ? -1 : 0;
        var items = Syntax.Split(t, i + 1, from);
        var tr = new Translator(this, t);
        string sql = "SELECT " + string.Join(", ", items.Select(x => tr.Expr(x.A + 2, x.B))) + " " + tr.Expr(from, e);
        var rows = Fetch(sql, tr.Params);
        if (rows.Count == 0) return;
        for (int k = 0; k < items.Count; k++)
        {
            string name = t[items[k].A].Text[1..];
            vars[name] = Var.Bind(rows[^1][k], GetVar(name)?.Declared);
        }
    }

    /// <summary>Evaluates a T-SQL expression in PostgreSQL, optionally inside a format and cast.</summary>
    object Eval(List<Tok> t, int i, int e, string format = null, PgType type = null)
    {
        var tr = new Translator(this, t);
        string x = tr.Expr(i, e);
        if (format != null) x = string.Format(format, x);
        if (type != null) x = $"CAST(({x}) AS {type.Sql})";
        var rows = Fetch("SELECT " + x, tr.Params);
        return rows.Count > 0 ? rows[0][0] : null;
    }

    void ExecCall(Script t, int i, int e)
    {
        if (t[i].IsSym("("))
        {
            string sql = Convert.ToString(Eval(t, i + 1, Math.Min(Syntax.Matches(t)[i], e)), CultureInfo.InvariantCulture);
            var saved = vars;
            (vars, depth) = (new(StringComparer.OrdinalIgnoreCase), depth + 1);
            try { RunText(sql ?? ""); }
            finally { (vars, depth, returned) = (saved, depth - 1, false); }
            return;
        }
        string ret = null;
        if (t[i].Kind == K.Var && t[i + 1].IsSym("=")) { ret = t[i].Text[1..]; i += 2; }
        int n = Syntax.NameEnd(t, i);
        string name = Syntax.ObjectName(t.Src[t[i].Pos..t[n - 1].End]);
        var args = new List<Arg>();
        foreach (var (a0, b0) in n < e ? Syntax.Split(t, n, e) : [])
        {
            int a = a0, b = b0;
            string pn = null, target = null;
            if (t[a].Kind == K.Var && a + 1 < b && t[a + 1].IsSym("=")) { pn = t[a].Text[1..]; a += 2; }
            bool output = b - 1 > a && t[b - 1].Up is "OUTPUT" or "OUT";
            if (output) { b--; target = t[a].Text[1..]; }
            if (t[a].Is("DEFAULT")) continue;
            object v = b - a == 1 && t[a].Kind == K.Var && !t[a].Text.StartsWith("@@") ? GetVar(t[a].Text[1..])?.Value : Eval(t, a, b);
            args.Add(new Arg(pn, v, output, target));
        }
        Dictionary<string, Var> outs;
        int status;
        if (name == "sp_executesql")
        {
            var saved = vars;
            (vars, depth) = (new(StringComparer.OrdinalIgnoreCase), depth + 1);
            try { outs = ExecuteSql(args); status = 0; }
            finally { (vars, depth, returned) = (saved, depth - 1, false); }
        }
        else status = CallProc(name, args, out outs);
        w.ReturnStatus(status);
        w.Done(0xFE, 1, 0, 0);
        if (ret != null) vars[ret] = Var.Bind(status, GetVar(ret)?.Declared);
        foreach (var a in args.Where(a => a.Target != null && a.Name != null))
            vars[a.Target] = Var.Bind(outs.GetValueOrDefault(a.Name)?.Value, GetVar(a.Target)?.Declared);
    }

    int CallProc(string name, List<Arg> args, out Dictionary<string, Var> outs)
    {
        var rows = Fetch("SELECT params, body FROM _sqlserver_procs WHERE name = $1", [Var.Bind(name, null)]);
        if (rows.Count == 0) throw new TsqlError($"Could not find stored procedure '{name}'.", 2812);
        var p = Lexer.Lex((string)rows[0][0]);
        int from = 0, to = p.Count;
        if (to > 0 && p[0].IsSym("(") && Syntax.Matches(p)[0] == to - 1) (from, to) = (1, to - 1);
        var scope = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        int pos = 0;
        foreach (var (a, b) in Syntax.Split(p, from, to))
        {
            string pn = p[a].Text[1..];
            int j = a + 1;
            if (p[j].Is("AS")) j++;
            var type = Types.Parse(p, ref j, b);
            var arg = args.FirstOrDefault(x => string.Equals(x.Name, pn, StringComparison.OrdinalIgnoreCase))
                ?? (pos < args.Count && args[pos].Name == null ? args[pos] : null);
            pos++;
            object v;
            if (arg != null) v = arg.Value;
            else if (j < b && p[j].IsSym("="))
            {
                int k = j + 1;
                while (k < b && !(p[k].Up is "OUTPUT" or "OUT" or "READONLY")) k++;
                v = Eval(p, j + 1, k, null, type);
            }
            else throw new TsqlError($"Procedure or function '{name}' expects parameter '@{pn}', which was not supplied.", 201);
            scope[pn] = Var.Bind(v, type);
        }
        var saved = (vars, noCount, returned, returnStatus);
        (vars, returned, returnStatus) = (scope, false, 0);
        depth++;
        try
        {
            RunText((string)rows[0][1]);
            outs = vars;
            return returnStatus;
        }
        finally
        {
            (vars, noCount, returned, returnStatus) = saved;
            depth--;
        }
    }

    void CreateProc(Script t, int i, int e)
    {
        int j = i + 2;
        if (t[i + 1].Is("OR")) j += 2;
        int n = Syntax.NameEnd(t, j), a = n;
        for (int d = 0; a < e && !(d == 0 && t[a].Is("AS")); a++)
            d += t[a].IsSym("(") ? 1 : t[a].IsSym(")") ? -1 : 0;
        if (a >= e) throw new TsqlError("CREATE PROCEDURE without AS.");
        string name = Syntax.ObjectName(t.Src[t[j].Pos..t[n - 1].End]);
        string ps = a > n ? t.Src[t[n].Pos..t[a - 1].End] : "";
        // An existing procedure of the same name is silently replaced, for CREATE as for ALTER.
        // SQL Server refuses a plain CREATE over an existing procedure and an ALTER of a missing
        // one.
        Fetch("INSERT INTO _sqlserver_procs VALUES ($1, $2, $3) ON CONFLICT (name) DO UPDATE SET params = excluded.params, body = excluded.body",
            [Var.Bind(name, null), Var.Bind(ps, null), Var.Bind(t.Src[t[a].End..], null)]);
    }

    void DropProc(Script t, int i, int e)
    {
        bool ifExists = i + 1 < e && t[i].Is("IF") && t[i + 1].Is("EXISTS");
        if (ifExists) i += 2;
        foreach (var (a, b) in Syntax.Split(t, i, e))
        {
            string name = Syntax.ObjectName(t.Src[t[a].Pos..t[b - 1].End]);
            var gone = Fetch("DELETE FROM _sqlserver_procs WHERE name = $1 RETURNING name", [Var.Bind(name, null)]);
            if (gone.Count == 0 && !ifExists)
                throw new TsqlError($"Cannot drop the procedure '{name}', because it does not exist or you do not have permission.", 3701);
        }
    }

    public void Begin(int iso)
    {
        if (TranCount++ > 0) return;
        // Read uncommitted (1) runs at PostgreSQL's default level, so dirty reads never happen as
        // they can in SQL Server. Snapshot (5) and SQL Server's locking repeatable read (3) both
        // become PostgreSQL's REPEATABLE READ, which PostgreSQL implements as snapshot isolation.
        Raw("BEGIN" + iso switch { 3 or 5 => " ISOLATION LEVEL REPEATABLE READ", 4 => " ISOLATION LEVEL SERIALIZABLE", _ => "" });
        w.EnvTran(8, ++tranId, true);
    }

    public void Commit()
    {
        if (TranCount == 0) throw new TsqlError("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
        if (--TranCount > 0) return;
        Raw("COMMIT");
        w.EnvTran(9, tranId, false);
    }

    public void Rollback(string savepoint = null)
    {
        if (TranCount == 0) throw new TsqlError("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3903);
        if (!string.IsNullOrEmpty(savepoint)) { Raw("ROLLBACK TO SAVEPOINT " + Translator.Ident(savepoint)); return; }
        TranCount = 0;
        Raw("ROLLBACK");
        w.EnvTran(10, tranId, false);
    }

    public void Save(string savepoint) => Raw("SAVEPOINT " + Translator.Ident(savepoint));

    /// <summary>The reset-connection flag of a pooled connection: roll back, drop temp tables.</summary>
    public void Reset(bool keepTran)
    {
        if (!keepTran && TranCount > 0)
        {
            TranCount = 0;
            Raw("ROLLBACK");
        }
        // DISCARD TEMP drops this session's temporary tables. Apart from that only NOCOUNT is
        // reset, while SQL Server's connection reset also restores its other session settings.
        Raw("DISCARD TEMP");
        noCount = false;
    }

    void Raw(string sql)
    {
        using var c = new NpgsqlCommand(sql, pg);
        c.ExecuteNonQuery();
    }

    NpgsqlCommand Command(string sql, List<Var> ps, bool asText)
    {
        LastSql = sql;
        var c = new NpgsqlCommand(sql, pg);
        foreach (var v in ps)
            c.Parameters.Add(new NpgsqlParameter
            {
                Value = v.Value ?? DBNull.Value,
                NpgsqlDbType = asText && v.Type == NpgsqlDbType.Unknown ? NpgsqlDbType.Text : v.Type,
            });
        return c;
    }

    /// <summary>Runs f; inside a transaction under a savepoint, so that a failing statement does
    /// not abort the transaction (as in SQL Server). A parameter whose type PostgreSQL cannot
    /// infer (sent as unknown) is retried as text.</summary>
    T Guarded<T>(Func<bool, T> f)
    {
        bool sp = TranCount > 0;
        if (sp) Raw("SAVEPOINT _stmt");
        try
        {
            T r;
            try { r = f(false); }
            catch (PostgresException x) when (x.SqlState is "42P18" or "42P08")
            {
                if (sp) Raw("ROLLBACK TO SAVEPOINT _stmt");
                r = f(true);
            }
            if (sp) Raw("RELEASE SAVEPOINT _stmt");
            return r;
        }
        catch (PostgresException) when (sp)
        {
            Raw("ROLLBACK TO SAVEPOINT _stmt");
            throw;
        }
    }

    List<object[]> Fetch(string sql, List<Var> ps) => Guarded(asText =>
    {
        using var c = Command(sql, ps, asText);
        using var r = c.ExecuteReader();
        var rows = new List<object[]>();
        while (r.Read())
        {
            var a = new object[r.FieldCount];
            r.GetValues(a);
            rows.Add(a.Select(v => v is DBNull ? null : v).ToArray());
        }
        return rows;
    });

    /// <summary>Runs one translated statement and writes its result set and DONE.</summary>
    void Query(string sql, List<Var> ps, Script t, int cmd)
    {
        var (cols, rows, affected) = Guarded<(Col[], List<object[]>, int)>(asText =>
        {
            using var c = Command(sql, ps, asText);
            using var r = c.ExecuteReader();
            if (r.FieldCount == 0) return (null, null, r.RecordsAffected);
            var rs = new List<object[]>();
            while (r.Read())
            {
                var a = new object[r.FieldCount];
                r.GetValues(a);
                rs.Add(a.Select(v => v is DBNull ? null : v).ToArray());
            }
            var cs = Enumerable.Range(0, r.FieldCount).Select(i =>
                Col.For(ColumnName(t, r.GetName(i)), r.GetFieldType(i), r.GetDataTypeName(i), rs.Select(x => x[i]).ToList())).ToArray();
            return (cs, rs, rs.Count);
        });
        RowCount = Math.Max(affected, 0);
        if (cols != null)
        {
            w.Columns(cols);
            foreach (var row in rows) w.Row(cols, row);
            Done(0xC1, rows.Count);
        }
        else Done(cmd, cmd == 0 ? -1 : affected);
    }

    void Done(int cmd, long count) =>
        w.Done(depth > 0 ? 0xFF : 0xFD, 1 | (count >= 0 && !noCount ? 0x10 : 0), cmd, Math.Max(count, 0));

    /// <summary>The result column name as the batch spelled it (SQL Server keeps the alias casing).</summary>
    string ColumnName(Script t, string pgName)
    {
        if (namesOf != t)
        {
            names = new();
            for (int j = 0; j < t.Count; j++)
                if (t[j].IsName)
                {
                    string l = t[j].Text.ToLowerInvariant();
                    if (j > 0 && t[j - 1].Is("AS")) names[l] = t[j].Text;
                    else names.TryAdd(l, t[j].Text);
                }
            namesOf = t;
        }
        return pgName == "?column?" ? "" : names.GetValueOrDefault(pgName, pgName);
    }
}
