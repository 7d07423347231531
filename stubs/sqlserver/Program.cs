// A stand-in for SQL Server used locally: it speaks TDS to SqlClient on 127.0.0.1:1433 and hands the work to
// PostgreSQL. At start it creates one PostgreSQL database per T-SQL schema file (src/App_Data/*.sql, or the
// folder given as the first argument), then prints "ready". PostgreSQL is reached through $PG_CONNECTION.
using System.Net;
using System.Net.Sockets;
using Npgsql;

static class Program
{
    public static readonly Dictionary<string, (NpgsqlDataSource Ds, Schema S)> Dbs = new(StringComparer.OrdinalIgnoreCase);

    // SQL Server's conversions and functions, as PostgreSQL functions (see Translator).
    static readonly string[] Prelude =
    [
        "create extension if not exists citext",
        "create operator + (leftarg = text, rightarg = text, function = textcat)",
        "create function tsql_int(text, int default 0) returns int language sql stable as $$ select case when btrim($1) = '' then 0 else btrim($1)::int end $$",
        "create function tsql_int(float8, int default 0) returns int language sql immutable as $$ select trunc($1)::int $$",
        "create function tsql_int(numeric, int default 0) returns int language sql immutable as $$ select trunc($1)::int $$",
        "create function tsql_int(boolean, int default 0) returns int language sql immutable as $$ select $1::int $$",
        "create function tsql_float(text, int default 0) returns float8 language sql stable as $$ select case when btrim($1) = '' then 0 else btrim($1)::float8 end $$",
        "create function tsql_float(float8, int default 0) returns float8 language sql immutable as $$ select $1 $$",
        "create function tsql_float(numeric, int default 0) returns float8 language sql immutable as $$ select $1::float8 $$",
        "create function tsql_varchar(text, int default 0) returns text language sql immutable as $$ select $1 $$",
        "create function tsql_varchar(float8, int default 0) returns text language sql immutable as $$ select $1::text $$",
        "create function tsql_varchar(numeric, int default 0) returns text language sql immutable as $$ select $1::text $$",
        "create function tsql_varchar(boolean, int default 0) returns text language sql immutable as $$ select $1::int::text $$",
        """
        create function tsql_varchar(timestamp, int default 0) returns text language sql immutable as $$ select case $2
          when 1 then to_char($1, 'MM/DD/YY') when 101 then to_char($1, 'MM/DD/YYYY') when 3 then to_char($1, 'DD/MM/YY')
          when 103 then to_char($1, 'DD/MM/YYYY') when 105 then to_char($1, 'DD-MM-YYYY') when 112 then to_char($1, 'YYYYMMDD')
          when 23 then to_char($1, 'YYYY-MM-DD') when 120 then to_char($1, 'YYYY-MM-DD HH24:MI:SS')
          when 121 then to_char($1, 'YYYY-MM-DD HH24:MI:SS.MS')
          else to_char($1, 'Mon ') || lpad(to_char($1, 'FMDD'), 2) || to_char($1, ' YYYY ') || lpad(to_char($1, 'FMHH12'), 2) || to_char($1, ':MIAM') end $$
        """,
        """
        create function tsql_datetime(s text, st int default 0) returns timestamp language plpgsql stable as $$
        declare m text[];
        begin
          s := btrim(s);
          if s = '' then return '1900-01-01'; end if;
          if st in (3, 4, 5, 103, 104, 105) then
            m := regexp_match(s, '^(\d{1,2})[/.-](\d{1,2})[/.-](\d{2,4})(.*)$');
            if m is not null then return (m[3] || '-' || m[2] || '-' || m[1] || m[4])::timestamp; end if;
          end if;
          return s::timestamp;
        end $$
        """,
        "create function tsql_datetime(timestamp, int default 0) returns timestamp language sql immutable as $$ select $1 $$",
        "create function tsql_date(text, int default 0) returns date language sql stable as $$ select tsql_datetime($1, $2)::date $$",
        "create function tsql_date(timestamp, int default 0) returns date language sql immutable as $$ select $1::date $$",
        """
        create function isnumeric(text) returns int language sql immutable as $$ select case
          when $1 ~ '^\s*[-+]?\s*[$]?\s*(\d+\.?\d*|\.\d+)([eEdD][-+]?\d+)?\s*$' then 1
          when $1 ~ '^\s*[-+]?\s*[$]?\s*\d[\d,]*\.?\d*\s*$' then 1 when $1 ~ '^\s*[-+$.]\s*$' then 1 else 0 end $$
        """,
        "create function isnumeric(float8) returns int language sql immutable as $$ select 1 $$",
        "create function isnumeric(numeric) returns int language sql immutable as $$ select 1 $$",
    ];

    static int Main(string[] args)
    {
        string dir = args.Length > 0 ? args[0] : FindAppData();
        int port = args.Length > 1 ? int.Parse(args[1]) : 1433;
        string pgcs = Environment.GetEnvironmentVariable("PG_CONNECTION") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";
        foreach (var f in Directory.GetFiles(dir, "*.sql").OrderBy(x => x, StringComparer.Ordinal))
        {
            string name = Path.GetFileNameWithoutExtension(f).ToLowerInvariant();
            var schema = Schema.Parse(File.ReadAllText(f));
            string cs = new NpgsqlConnectionStringBuilder(pgcs) { Database = name }.ConnectionString;
            try { Create(pgcs, cs, name, schema); }
            catch (Exception e) { Console.Error.WriteLine($"sqlserver stand-in: {Path.GetFileName(f)}: {e.Message}"); return 1; }
            Dbs[name] = (NpgsqlDataSource.Create(cs), schema);
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("ready");
        for (int spid = 51; ; spid = spid >= 30000 ? 51 : spid + 1)
        {
            var c = listener.AcceptTcpClient();
            c.NoDelay = true;
            int id = spid;
            new Thread(() => new Tds(c, id).Run()) { IsBackground = true }.Start();
        }
    }

    static string FindAppData()
    {
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            if (Directory.Exists(Path.Combine(d.FullName, "src", "App_Data"))) return Path.Combine(d.FullName, "src", "App_Data");
        throw new DirectoryNotFoundException("src/App_Data not found above " + AppContext.BaseDirectory);
    }

    static void Create(string admin, string cs, string name, Schema schema)
    {
        using (var c = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(admin) { Database = "postgres", Pooling = false }.ConnectionString))
        {
            c.Open();
            foreach (var q in new[] { $"drop database if exists {Schema.QI(name)} with (force)", $"create database {Schema.QI(name)} template template0 encoding 'UTF8'",
                                      $"alter database {Schema.QI(name)} set datestyle = 'ISO, MDY'" })
                new NpgsqlCommand(q, c).ExecuteNonQuery();
        }
        using var d = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(cs) { Pooling = false }.ConnectionString);
        d.Open();
        foreach (var q in Prelude.Concat(schema.Ddl)) new NpgsqlCommand(q, d).ExecuteNonQuery();
    }
}
