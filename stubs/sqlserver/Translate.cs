// A stand-in for SQL Server used locally: it speaks TDS to SqlClient and hands the work to PostgreSQL.
// This file reads T-SQL (the schema files and the statements the service sends) and writes PostgreSQL SQL
// that keeps SQL Server's meaning; the helper functions it calls are created by Program.Prelude.
using System.Globalization;
using System.Text;

enum TokenKind { Ws, Str, Num, Id, Param, Op }

readonly record struct Token(TokenKind K, string T)
{
    public bool Is(string w) => (K == TokenKind.Id || K == TokenKind.Op) && string.Equals(T, w, StringComparison.OrdinalIgnoreCase);
}

sealed class SqlError(int number, string message) : Exception(message) { public readonly int Number = number; }

sealed class Col { public string Name, Type; }

static class Lexer
{
    public static List<Token> Lex(string s)
    {
        var l = new List<Token>();
        int i = 0, n = s.Length;
        char At(int k) => k < n ? s[k] : '\0';
        while (i < n)
        {
            char c = s[i]; int b = i;
            if (char.IsWhiteSpace(c)) { while (i < n && char.IsWhiteSpace(s[i])) i++; l.Add(new(TokenKind.Ws, " ")); }
            else if (c == '-' && At(i + 1) == '-') { while (i < n && s[i] != '\n') i++; l.Add(new(TokenKind.Ws, " ")); }
            else if (c == '\'') l.Add(new(TokenKind.Str, Quoted(s, ref i)));
            else if (char.IsDigit(c))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                l.Add(new(TokenKind.Num, s[b..i]));
            }
            else if (char.IsLetter(c) || c is '_' or '@')
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
                l.Add(new(c == '@' ? TokenKind.Param : TokenKind.Id, s[b..i]));
            }
            else
            {
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two is "<=" or ">=" or "<>" or "!=") { l.Add(new(TokenKind.Op, two)); i += 2; }
                else { l.Add(new(TokenKind.Op, c.ToString())); i++; }
            }
        }
        return l;
    }

    static string Quoted(string s, ref int i)
    {
        var sb = new StringBuilder();
        for (i++; ; )
        {
            if (i >= s.Length) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
            if (s[i] == '\'')
            {
                if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                i++;
                return sb.ToString();
            }
            sb.Append(s[i++]);
        }
    }

    // Statements end at ';'.
    public static List<List<Token>> Split(List<Token> t)
    {
        // A statement ends only at a ';' outside parentheses, so two statements without one
        // between them go to PostgreSQL as one, whereas SQL Server does not require the ';'.
        var r = new List<List<Token>>();
        var cur = new List<Token>();
        int d = 0;
        foreach (var x in t)
        {
            if (x.Is("(")) d++; else if (x.Is(")")) d--;
            if (d == 0 && x.Is(";")) { r.Add(cur); cur = new(); } else cur.Add(x);
        }
        r.Add(cur);
        return r.Where(s => s.Any(x => x.K != TokenKind.Ws)).ToList();
    }

    public static int Nx(List<Token> t, int i) { while (i < t.Count && t[i].K == TokenKind.Ws) i++; return i; }
    public static Token At(List<Token> t, int i) => i < t.Count ? t[i] : new(TokenKind.Ws, "");
}

sealed class Schema
{
    public readonly Dictionary<string, List<Col>> Tables = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, string> Names = new(StringComparer.OrdinalIgnoreCase); // as declared
    public readonly List<string> Ddl = new();

    public static string QI(string n) => "\"" + n.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    // CREATE TABLE statements of a T-SQL schema file (columns of datetime or varchar); anything else in it is skipped.
    public static Schema Parse(string text)
    {
        var sc = new Schema();
        foreach (var st in Lexer.Split(Lexer.Lex(text)))
        {
            var t = st.Where(x => x.K != TokenKind.Ws).ToList();
            if (t.Count < 4 || !t[0].Is("create") || !t[1].Is("table")) continue;
            string tb = t[2].T;
            sc.Names[tb] = tb;
            var items = new List<List<Token>>();
            var cur = new List<Token>();
            for (int d = 0, k = 4; k < t.Count; k++)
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
                // Only a column's first two words are kept, its name and type: lengths, NULL
                // rules, keys, defaults and IDENTITY are dropped, so none is enforced as SQL
                // Server would, and a varchar(10) column takes longer strings without a truncation
                // error.
                var c = new Col { Name = it[0].T, Type = it[1].T.ToLowerInvariant() };
                cols.Add(c);
                sc.Names.TryAdd(c.Name, c.Name);
                // varchar is compared case-insensitively, as under SQL Server
                defs.Add(QI(c.Name) + (c.Type == "datetime" ? " timestamp" : " citext"));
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
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // The name SqlClient should see for a result column: the alias or column as written in the statement, else as
    // declared (SELECT *), or none (as SQL Server gives none for an unnamed expression).
    public string ColName(string pg) => Aliases.TryGetValue(pg, out var a) ? a
        : s.Names.TryGetValue(pg, out var d) ? (Typed.TryGetValue(pg, out var ty) ? ty : d) : "";

    /// <summary>
    /// NUL characters are removed from text, since PostgreSQL text cannot hold them; SQL Server
    /// would store them.
    /// </summary>
    public static string Q(string v) => "'" + v.Replace("\0", "").Replace("'", "''") + "'";

    public static string Lit(object v) => v switch
    {
        null or DBNull => "NULL",
        string x => Q(x),
        DateTime d => Q(d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", Inv)),
        _ => v.ToString(), // int, bigint
    };

    object Param(string name) => prm.TryGetValue(name, out var v) ? v : throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");

    static int Prev(List<Token> t, int i) { do i--; while (i > 0 && t[i].K == TokenKind.Ws); return i; }

    public string Run(List<Token> t)
    {
        t = Wrap(t);
        var o = new StringBuilder();
        var st = new List<string>(); // per open parenthesis: text after its ')'
        string lim = "", pend = "";
        var ob = new Dictionary<int, bool>(); // ORDER BY open at this depth: is its current item DESC?
        void Nulls(bool more) // SQL Server sorts NULL lowest
        {
            if (!ob.Remove(st.Count, out bool desc)) return;
            o.Append(desc ? " NULLS LAST " : " NULLS FIRST ");
            if (more) ob[st.Count] = false;
        }
        for (int i = 0; i < t.Count; i++)
        {
            var x = t[i];
            int n = Lexer.Nx(t, i + 1);
            if (x.K == TokenKind.Id) Typed.TryAdd(x.T, x.T);
            bool call = Lexer.At(t, n).Is("(");
            switch (x.K)
            {
                case TokenKind.Ws: o.Append(' '); break;
                case TokenKind.Str: o.Append(Q(x.T)); break;
                case TokenKind.Num: o.Append(x.T); break;
                case TokenKind.Param: o.Append(Lit(Param(x.T))); break;
                case TokenKind.Op when x.T == "(": st.Add(pend); pend = ""; o.Append('('); break;
                case TokenKind.Op when x.T == ")":
                    Nulls(false);
                    o.Append(')').Append(st[^1]);
                    st.RemoveAt(st.Count - 1);
                    break;
                case TokenKind.Op when x.T == ",": Nulls(true); o.Append(x.T); break;
                case TokenKind.Op: o.Append(x.T); break;
                default:
                    string w = x.T.ToLowerInvariant();
                    if (w == "by" && i > 1 && t[Prev(t, i)].Is("order")) ob[st.Count] = false;
                    else if (w is "desc" or "asc" && ob.ContainsKey(st.Count)) ob[st.Count] = w == "desc";
                    else if (w == "offset") Nulls(false);
                    if (w == "as" && Lexer.At(t, n).K == TokenKind.Id)
                    {
                        Aliases[t[n].T] = t[n].T;
                        o.Append("as ").Append(Schema.QI(t[n].T));
                        i = n;
                    }
                    else if (w == "convert" && call) i = Conv(t, n, o, st);
                    else if (w == "isnull" && call) o.Append("coalesce");
                    else if (w == "count" && call) { o.Append("(count"); pend = ")::int4"; }
                    else if (w == "like") o.Append("ilike");
                    else if (w == "top") { lim = " LIMIT " + t[n].T; i = n; }
                    else o.Append(x.T);
                    break;
            }
        }
        Nulls(false);
        return o.Append(lim).ToString();
    }

    // CONVERT(type, x[, style]) -> tsql_type(x[, style]); CONVERT(varchar, literal) -> the literal's text,
    // so that PostgreSQL reads it as the type of whatever it meets ('20240101' compared with a datetime column).
    int Conv(List<Token> t, int p, StringBuilder o, List<string> st)
    {
        int i = Lexer.Nx(t, p + 1);
        string f = Fn(t[i].T.ToLowerInvariant());
        i = Lexer.Nx(t, Lexer.Nx(t, i + 1) + 1);
        if (f == "tsql_varchar" && t[i].K is TokenKind.Num or TokenKind.Param)
        {
            object v = t[i].K == TokenKind.Param ? Param(t[i].T) : t[i].T;
            o.Append(v is null or DBNull ? "NULL" : Q(v.ToString()));
            for (int e = i + 1, d = 0; ; e++)
            {
                if (t[e].Is("(")) d++;
                else if (t[e].Is(")") && d-- == 0) return e;
            }
        }
        o.Append(f).Append('(');
        st.Add("");
        return i - 1;
    }

    /// <summary>
    /// Any other target type, such as bigint, date or decimal, becomes text here, where SQL Server
    /// converts to that type.
    /// </summary>
    static string Fn(string ty) => ty switch { "int" => "tsql_int", "float" => "tsql_float", "datetime" => "tsql_datetime", _ => "tsql_varchar" };

    // INSERT and UPDATE: each value goes through the conversion SQL Server would do implicitly for its target
    // column ('20240101' -> a date, 5 -> '5').
    List<Token> Wrap(List<Token> t)
    {
        var ins = new List<(int At, Token[] Toks)>();
        void Add(List<Col> cols, string name, int a, int b)
        {
            var c = cols.Find(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (c == null) return;
            ins.Add((a, [new(TokenKind.Id, Fn(c.Type)), new(TokenKind.Op, "(")]));
            ins.Add((b, [new(TokenKind.Op, ")")]));
        }
        int i = Lexer.Nx(t, 0);
        if (Lexer.At(t, i).Is("insert"))
        {
            i = Lexer.Nx(t, Lexer.Nx(t, i + 1) + 1); // after INTO
            // An INSERT into a table, or an UPDATE of one, that the schema file does not declare
            // throws KeyNotFoundException here, which Tds.Exec reports as 50000, where SQL Server
            // gives 208, Invalid object name.
            var cols = s.Tables[t[i].T];
            int k = Lexer.Nx(t, i + 1);
            var names = new List<string>();
            if (t[k].Is("("))
            {
                for (k++; !t[k].Is(")"); k++) if (t[k].K == TokenKind.Id) names.Add(t[k].T);
                k = Lexer.Nx(t, k + 1);
            }
            else names = cols.Select(c => c.Name).ToList(); // positional: every column
            for (k = Lexer.Nx(t, k + 1); Lexer.At(t, k).Is("(");) // each row after VALUES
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
                k = Lexer.At(t, next).Is(",") ? Lexer.Nx(t, next + 1) : t.Count;
            }
        }
        else if (Lexer.At(t, i).Is("update"))
        {
            i = Lexer.Nx(t, i + 1);
            var cols = s.Tables[t[i].T];
            int k = Lexer.Nx(t, i + 1); // at SET, then at each ','
            while (true)
            {
                int c = Lexer.Nx(t, k + 1), m = Lexer.Nx(t, c + 1), e = m + 1;
                for (int d = 0; e < t.Count; e++)
                {
                    if (t[e].Is("(")) d++; else if (t[e].Is(")")) d--;
                    else if (d == 0 && (t[e].Is(",") || t[e].Is("where"))) break;
                }
                Add(cols, t[c].T, m + 1, e);
                if (e < t.Count && t[e].Is(",")) k = e; else break;
            }
        }
        if (ins.Count == 0) return t;
        var r = new List<Token>(t);
        foreach (var (at, tk) in ins.OrderByDescending(x => x.At)) r.InsertRange(at, tk);
        return r;
    }
}
