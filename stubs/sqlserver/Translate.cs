// A stand-in for SQL Server used locally: it speaks TDS to SqlClient and hands the work to PostgreSQL.
// This file reads T-SQL (the schema files and the statements the service sends) and writes PostgreSQL SQL
// that keeps SQL Server's meaning; the helper functions it calls are created by Program.Prelude.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

enum K { Ws, Str, Num, Id, QId, Param, Op }

readonly record struct Tok(K K, string T)
{
    public bool Is(string w) => (K == K.Id || K == K.Op) && string.Equals(T, w, StringComparison.OrdinalIgnoreCase);
}

sealed class SqlError(int number, string message) : Exception(message) { public readonly int Number = number; }

sealed class Col { public string Name, Type; public bool Identity; }

static class Lexer
{
    public static List<Tok> Lex(string s)
    {
        var l = new List<Tok>();
        int i = 0, n = s.Length;
        char At(int k) => k < n ? s[k] : '\0';
        while (i < n)
        {
            char c = s[i]; int b = i;
            if (char.IsWhiteSpace(c)) { while (i < n && char.IsWhiteSpace(s[i])) i++; l.Add(new(K.Ws, " ")); }
            else if (c == '-' && At(i + 1) == '-') { while (i < n && s[i] != '\n') i++; l.Add(new(K.Ws, " ")); }
            else if (c == '/' && At(i + 1) == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; l.Add(new(K.Ws, " ")); }
            else if (c == '\'' || (c is 'N' or 'n' && At(i + 1) == '\'')) { if (c != '\'') i++; l.Add(new(K.Str, Quoted(s, ref i, '\''))); }
            else if (c == '[') l.Add(new(K.QId, Quoted(s, ref i, ']')));
            else if (c == '"') l.Add(new(K.QId, Quoted(s, ref i, '"')));
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(i + 1))))
            {
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '.' || (s[i] is '+' or '-' && s[i - 1] is 'e' or 'E'))) i++;
                l.Add(new(K.Num, s[b..i]));
            }
            else if (char.IsLetter(c) || c is '_' or '@' or '#')
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '@' or '#' or '$')) i++;
                l.Add(new(c == '@' ? K.Param : K.Id, s[b..i]));
            }
            else
            {
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>") { l.Add(new(K.Op, two)); i += 2; }
                else { l.Add(new(K.Op, c.ToString())); i++; }
            }
        }
        return l;
    }

    static string Quoted(string s, ref int i, char close)
    {
        var sb = new StringBuilder();
        for (i++; ; )
        {
            if (i >= s.Length) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
            if (s[i] == close)
            {
                if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                i++;
                return sb.ToString();
            }
            sb.Append(s[i++]);
        }
    }

    // Statements end at ';' (and at GO in schema files).
    public static List<List<Tok>> Split(List<Tok> t, bool go = false)
    {
        var r = new List<List<Tok>>();
        var cur = new List<Tok>();
        int d = 0;
        foreach (var x in t)
        {
            if (x.Is("(")) d++; else if (x.Is(")")) d--;
            if (d == 0 && (x.Is(";") || (go && x.Is("go")))) { r.Add(cur); cur = new(); } else cur.Add(x);
        }
        r.Add(cur);
        return r.Where(s => s.Any(x => x.K != K.Ws)).ToList();
    }

    public static int Nx(List<Tok> t, int i) { while (i < t.Count && t[i].K == K.Ws) i++; return i; }
    public static Tok At(List<Tok> t, int i) => i < t.Count ? t[i] : new(K.Ws, "");

    // A possibly qualified name ([dbo].[x], dbo.x): its last part and the index after it.
    public static (string, int) Name(List<Tok> t, int i)
    {
        string n = "";
        while (i < t.Count && t[i].K is K.Id or K.QId)
        {
            n = t[i].T;
            int d = Nx(t, i + 1);
            if (!At(t, d).Is(".")) return (n, i + 1);
            i = Nx(t, d + 1);
        }
        return (n, i);
    }
}

sealed class Schema
{
    public readonly Dictionary<string, List<Col>> Tables = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, string> Names = new(StringComparer.OrdinalIgnoreCase); // as declared
    public readonly List<string> Ddl = new();

    public static string QI(string n) => "\"" + n.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    static string PgType(string ty, string args) => ty switch
    {
        "int" or "integer" => "int4", "smallint" or "tinyint" => "int2", "bigint" => "int8",
        "float" => "float8", "real" => "float4", "decimal" or "numeric" => "numeric" + args,
        "money" or "smallmoney" => "numeric(19,4)", "datetime" or "datetime2" or "smalldatetime" => "timestamp",
        "date" => "date", "bit" => "boolean", "varbinary" or "binary" or "image" => "bytea",
        _ => "citext", // char, varchar, nchar, nvarchar, text...: compared case-insensitively as under SQL Server
    };

    // CREATE TABLE statements of a T-SQL schema file; anything else in it is skipped.
    public static Schema Parse(string text)
    {
        var sc = new Schema();
        foreach (var st in Lexer.Split(Lexer.Lex(text), true))
        {
            var t = st.Where(x => x.K != K.Ws).ToList();
            if (t.Count < 4 || !t[0].Is("create") || !t[1].Is("table")) continue;
            var (tb, i) = Lexer.Name(t, 2);
            sc.Names[tb] = tb;
            var items = new List<List<Tok>>();
            var cur = new List<Tok>();
            for (int d = 0, k = i + 1; k < t.Count; k++)
            {
                if (t[k].Is("(")) d++;
                else if (t[k].Is(")") && d-- == 0) break;
                if (d == 0 && t[k].Is(",")) { items.Add(cur); cur = new(); } else cur.Add(t[k]);
            }
            items.Add(cur);
            var cols = new List<Col>();
            var defs = new List<string>();
            foreach (var it in items.Where(x => x.Count > 1))
            {
                if (it[0].K == K.Id && it[0].T.ToLowerInvariant() is "constraint" or "primary" or "unique" or "foreign" or "check" or "index")
                {
                    int p = it.FindIndex(x => x.Is("primary"));
                    int q = it.FindIndex(Math.Max(p, 0), x => x.Is("(")), r = q < 0 ? -1 : it.FindIndex(q, x => x.Is(")"));
                    if (p >= 0 && r > q)
                        defs.Add("primary key (" + string.Join(", ", it.GetRange(q, r - q).Where(x => x.K is K.Id or K.QId
                            && x.T.ToLowerInvariant() is not ("asc" or "desc")).Select(x => QI(x.T))) + ")");
                    continue;
                }
                var c = new Col { Name = it[0].T, Type = it[1].T.ToLowerInvariant() };
                int j = 2;
                string args = "";
                if (j < it.Count && it[j].Is("("))
                {
                    int e = it.FindIndex(j, x => x.Is(")"));
                    args = string.Concat(it.Skip(j).Take(e - j + 1).Select(x => x.T));
                    j = e + 1;
                }
                var def = new StringBuilder(QI(c.Name) + " " + PgType(c.Type, args));
                for (; j < it.Count; j++)
                {
                    var w = it[j].T.ToLowerInvariant();
                    if (w == "identity")
                    {
                        c.Identity = true;
                        def.Append(" generated by default as identity");
                        if (j + 1 < it.Count && it[j + 1].Is("(")) j = it.FindIndex(j, x => x.Is(")"));
                    }
                    else if (w == "not" && j + 1 < it.Count && it[j + 1].Is("null")) { def.Append(" not null"); j++; }
                    else if (w == "primary") { def.Append(" primary key"); j++; }
                    else if (w == "unique") def.Append(" unique");
                    else if (w == "default")
                    {
                        int e = j + 1;
                        for (int d = 0; e < it.Count; e++)
                        {
                            if (it[e].Is("(")) d++; else if (it[e].Is(")")) d--;
                            else if (d == 0 && it[e].K == K.Id && it[e].T.ToLowerInvariant() is "not" or "null" or "primary" or "unique" or "constraint" or "identity" or "check" or "references") break;
                        }
                        def.Append(" default " + new Translator(sc, new(StringComparer.OrdinalIgnoreCase)).Run(it.GetRange(j + 1, e - j - 1)));
                        j = e - 1;
                    }
                }
                cols.Add(c);
                sc.Names.TryAdd(c.Name, c.Name);
                defs.Add(def.ToString());
            }
            sc.Tables[tb] = cols;
            sc.Ddl.Add($"create table {QI(tb)} ({string.Join(", ", defs)})");
        }
        return sc;
    }
}

// Translates one T-SQL statement; parameter values are written into it as quoted literals.
sealed class Translator(Schema s, Dictionary<string, object> prm)
{
    readonly Dictionary<string, string> Aliases = new(StringComparer.OrdinalIgnoreCase), Typed = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<int, int> skip = new(); // CAST(x AS type): the part "AS type" is dropped
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly HashSet<string> PgReserved = new("analyse analyze array asymmetric both current_catalog current_role deferrable do initially lateral leading limit localtime localtimestamp placing returning symmetric trailing variadic window".Split(' '));

    // The name SqlClient should see for a result column: the alias or column as written in the statement, else as
    // declared (SELECT *), or none (as SQL Server gives none for an unnamed expression).
    public string ColName(string pg) => Aliases.TryGetValue(pg, out var a) ? a
        : s.Names.TryGetValue(pg, out var d) ? (Typed.TryGetValue(pg, out var ty) ? ty : d) : "";

    public static string Q(string v) => "'" + v.Replace("\0", "").Replace("'", "''") + "'";

    public static string Lit(object v) => v switch
    {
        null or DBNull => "NULL",
        string x => Q(x),
        bool b => b ? "'1'" : "'0'",
        DateTime d => Q(d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", Inv)),
        byte[] b => "'\\x" + Convert.ToHexString(b) + "'",
        TimeSpan or Guid => Q(v.ToString()),
        IFormattable f => f.ToString(null, Inv) is var n && n.StartsWith('-') ? "(" + n + ")" : n,
        _ => Q(v.ToString()),
    };

    static string Text(object v) => v switch
    {
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", Inv),
        bool b => b ? "1" : "0",
        IFormattable f => f.ToString(null, Inv),
        _ => v.ToString(),
    };

    object Param(string name) => prm.TryGetValue(name, out var v) ? v : throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");

    static SqlError Syntax(string near) => new(102, $"Incorrect syntax near '{near}'.");
    static int Prev(List<Tok> t, int i) { do i--; while (i > 0 && t[i].K == K.Ws); return i; }

    public string Run(List<Tok> t)
    {
        t = Wrap(t);
        var o = new StringBuilder();
        var st = new List<string[]>(); // per open parenthesis: text after its ')', LIMIT before it
        string lim0 = "", pend = "";
        var ob = new Dictionary<int, bool>(); // ORDER BY open at this depth: is its current item DESC?
        void Nulls(bool more) // SQL Server sorts NULL lowest
        {
            if (!ob.Remove(st.Count, out bool desc)) return;
            o.Append(desc ? " NULLS LAST " : " NULLS FIRST ");
            if (more) ob[st.Count] = false;
        }
        for (int i = 0; i < t.Count; i++)
        {
            if (skip.TryGetValue(i, out int to)) i = to;
            var x = t[i];
            int n = Lexer.Nx(t, i + 1);
            if (x.K is K.Id or K.QId) Typed.TryAdd(x.T, x.T);
            bool call = Lexer.At(t, n).Is("(");
            switch (x.K)
            {
                case K.Ws: o.Append(' '); break;
                case K.Str: o.Append(Q(x.T)); break;
                case K.Num: o.Append(x.T); break;
                case K.Id or K.QId when x.T.Equals("dbo", StringComparison.OrdinalIgnoreCase) && Lexer.At(t, n).Is("."): i = n; break;
                case K.QId: o.Append(Schema.QI(x.T)); break;
                case K.Param: o.Append(Lit(Param(x.T))); break;
                case K.Op when x.T == "(": st.Add([pend, ""]); pend = ""; o.Append('('); break;
                case K.Op when x.T == ")":
                    if (st.Count == 0) throw Syntax(")");
                    Nulls(false);
                    var e = st[^1];
                    st.RemoveAt(st.Count - 1);
                    o.Append(e[1]).Append(')').Append(e[0]);
                    break;
                case K.Op when x.T is "," or ";": Nulls(x.T == ","); o.Append(x.T); break;
                case K.Op: o.Append(x.T switch { "!<" => ">=", "!>" => "<=", _ => x.T }); break;
                default:
                    string w = x.T.ToLowerInvariant();
                    if (w == "by" && i > 1 && t[Prev(t, i)].Is("order")) ob[st.Count] = false;
                    else if (w is "desc" or "asc" && ob.ContainsKey(st.Count)) ob[st.Count] = w == "desc";
                    else if (w is "offset" or "for" or "union") Nulls(false);
                    if (w == "as" && Lexer.At(t, n).K is K.Id or K.QId or K.Str)
                    {
                        Aliases[t[n].T] = t[n].T;
                        o.Append("as ").Append(Schema.QI(t[n].T));
                        i = n;
                    }
                    else if (w == "convert" && call) i = Conv(t, n, o, st);
                    else if (w == "cast" && call)
                    {
                        int a = n + 1, d = 0;
                        for (; a < t.Count && !(d == 0 && t[a].Is("as")); a++) if (t[a].Is("(")) d++; else if (t[a].Is(")")) d--;
                        int z = a;
                        for (d = 0; z < t.Count && !(d == 0 && t[z].Is(")")); z++) if (t[z].Is("(")) d++; else if (t[z].Is(")")) d--;
                        o.Append(Fn(Lexer.At(t, Lexer.Nx(t, a + 1)).T.ToLowerInvariant()) ?? throw Syntax("cast"));
                        skip[a] = z;
                    }
                    else if (w == "isnull" && call) o.Append("coalesce");
                    else if (w == "count" && call) { o.Append("(count"); pend = ")::int4"; }
                    else if (w == "like") o.Append("ilike");
                    else if (w == "top")
                    {
                        bool par = Lexer.At(t, n).Is("(");
                        int j = par ? Lexer.Nx(t, n + 1) : n;
                        var c = Lexer.At(t, j);
                        string lim = " LIMIT " + (c.K == K.Param ? Lit(Param(c.T)) : c.K == K.Num ? c.T : throw Syntax("top"));
                        if (st.Count > 0) st[^1][1] = lim; else lim0 = lim;
                        i = par ? Lexer.Nx(t, j + 1) : j;
                    }
                    else if (PgReserved.Contains(w) && s.Names.ContainsKey(w)) o.Append(Schema.QI(w));
                    else o.Append(x.T);
                    break;
            }
        }
        if (st.Count > 0) throw Syntax("(");
        Nulls(false);
        return o.Append(lim0).ToString();
    }

    // CONVERT(type[(n)], x[, style]) -> tsql_type(x[, style]); CONVERT(varchar, literal) -> the literal's text,
    // so that PostgreSQL reads it as the type of whatever it meets ('20240101' compared with a datetime column).
    int Conv(List<Tok> t, int p, StringBuilder o, List<string[]> st)
    {
        int i = Lexer.Nx(t, p + 1);
        string ty = Lexer.At(t, i).T.ToLowerInvariant();
        i = Lexer.Nx(t, i + 1);
        if (Lexer.At(t, i).Is("(")) { while (i < t.Count && !t[i].Is(")")) i++; i = Lexer.Nx(t, i + 1); }
        if (!Lexer.At(t, i).Is(",")) throw Syntax("convert");
        string f = Fn(ty) ?? throw new SqlError(243, $"Type {ty} is not a defined system type.");
        i = Lexer.Nx(t, i + 1);
        int e = Lexer.Nx(t, i + 1);
        if (f == "tsql_varchar" && Lexer.At(t, i).K is K.Str or K.Num or K.Param && (Lexer.At(t, e).Is(",") || Lexer.At(t, e).Is(")")))
        {
            object v = t[i].K == K.Param ? Param(t[i].T) : t[i].K == K.Num && long.TryParse(t[i].T, out var l) ? l : t[i].T;
            o.Append(v is null or DBNull ? "NULL" : Q(Text(v)));
            for (int d = 0; e < t.Count; e++)
            {
                if (t[e].Is("(")) d++;
                else if (t[e].Is(")") && d-- == 0) return e;
            }
            throw Syntax("convert");
        }
        o.Append(f).Append('(');
        st.Add(["", ""]);
        return i - 1;
    }

    static string Fn(string ty) => ty switch
    {
        "int" or "integer" or "smallint" or "tinyint" => "tsql_int", "float" or "real" => "tsql_float",
        "datetime" or "datetime2" or "smalldatetime" => "tsql_datetime", "date" => "tsql_date",
        "varchar" or "nvarchar" or "char" or "nchar" or "text" or "ntext" or "sysname" => "tsql_varchar",
        _ => null,
    };

    // INSERT and UPDATE: each value goes through the conversion SQL Server would do implicitly for its target
    // column ('' -> 0, '20240101' -> a date, 5 -> '5'); a positional INSERT skips identity columns, as SQL Server does.
    List<Tok> Wrap(List<Tok> t)
    {
        var ins = new List<(int At, Tok[] Toks)>();
        void Add(List<Col> cols, string name, int a, int b)
        {
            var c = cols.Find(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            int f = Lexer.Nx(t, a);
            if (c == null || Fn(c.Type) is not string fn || f >= b || (t[f].Is("default") && Lexer.Nx(t, f + 1) >= b)) return;
            ins.Add((a, [new(K.Id, fn), new(K.Op, "(")]));
            ins.Add((b, [new(K.Op, ")")]));
        }
        int i = Lexer.Nx(t, 0);
        if (Lexer.At(t, i).Is("insert"))
        {
            i = Lexer.Nx(t, i + 1);
            if (Lexer.At(t, i).Is("into")) i = Lexer.Nx(t, i + 1);
            var (tb, j) = Lexer.Name(t, i);
            if (!s.Tables.TryGetValue(tb, out var cols)) return t;
            int k = Lexer.Nx(t, j);
            List<string> names = new();
            bool positional = false;
            if (Lexer.At(t, k).Is("(") && !Lexer.At(t, Lexer.Nx(t, k + 1)).Is("select"))
            {
                for (k++; k < t.Count && !t[k].Is(")"); k++) if (t[k].K is K.Id or K.QId) names.Add(t[k].T);
                k = Lexer.Nx(t, k + 1);
            }
            else
            {
                names = cols.Where(c => !c.Identity).Select(c => c.Name).ToList();
                positional = true;
                if (names.Count < cols.Count) ins.Add((j, Lexer.Lex(" (" + string.Join(",", names.Select(Schema.QI)) + ") ").ToArray()));
            }
            if (Lexer.At(t, k).Is("values"))
                for (k = Lexer.Nx(t, k + 1); Lexer.At(t, k).Is("(");)
                {
                    int idx = 0, start = k + 1, next = t.Count;
                    for (int m = k + 1, d = 0; m < t.Count; m++)
                    {
                        if (t[m].Is("(")) d++;
                        else if (d > 0 && t[m].Is(")")) d--;
                        else if (d == 0 && (t[m].Is(",") || t[m].Is(")")))
                        {
                            if (idx < names.Count) Add(cols, names[idx], start, m);
                            idx++;
                            start = m + 1;
                            if (t[m].Is(")")) { next = Lexer.Nx(t, m + 1); break; }
                        }
                    }
                    if (positional && idx != names.Count)
                        throw new SqlError(213, "Column name or number of supplied values does not match table definition.");
                    k = Lexer.At(t, next).Is(",") ? Lexer.Nx(t, next + 1) : t.Count;
                }
        }
        else if (Lexer.At(t, i).Is("update"))
        {
            var (tb, j) = Lexer.Name(t, Lexer.Nx(t, i + 1));
            if (!s.Tables.TryGetValue(tb, out var cols)) return t;
            int k = Lexer.Nx(t, j);
            if (!Lexer.At(t, k).Is("set")) return t;
            while (true)
            {
                var (c, m) = Lexer.Name(t, Lexer.Nx(t, k + 1));
                m = Lexer.Nx(t, m);
                if (!Lexer.At(t, m).Is("=")) break;
                int e = m + 1;
                for (int d = 0; e < t.Count; e++)
                {
                    if (t[e].Is("(")) d++; else if (t[e].Is(")")) d--;
                    else if (d == 0 && (t[e].Is(",") || t[e].Is("where") || t[e].Is("from") || t[e].Is("output"))) break;
                }
                Add(cols, c, m + 1, e);
                if (e < t.Count && t[e].Is(",")) k = e; else break;
            }
        }
        if (ins.Count == 0) return t;
        var r = new List<Tok>(t);
        foreach (var (at, tk) in ins.OrderByDescending(x => x.At)) r.InsertRange(at, tk);
        return r;
    }
}
