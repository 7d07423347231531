// A stand-in for SQL Server used locally: it speaks TDS to SqlClient on 127.0.0.1:1433 and hands the work to
// PostgreSQL on 127.0.0.1:5432 (user postgres). At start it creates one PostgreSQL database per T-SQL schema file
// in the folder given as the first argument (src/App_Data), then prints "ready".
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
        "create function tsql_int(text) returns int language sql stable as $$ select case when btrim($1) = '' then 0 else btrim($1)::int end $$",
        "create function tsql_float(text) returns float8 language sql stable as $$ select case when btrim($1) = '' then 0 else btrim($1)::float8 end $$",
        "create function tsql_varchar(text) returns text language sql immutable as $$ select $1 $$",
        "create function tsql_varchar(float8) returns text language sql immutable as $$ select $1::text $$",
        """
        create function tsql_datetime(s text, st int default 0) returns timestamp language plpgsql stable as $$
        declare m text[];
        begin
          s := btrim(s);
          if s = '' then return '1900-01-01'; end if;
          if st = 103 then
            m := regexp_match(s, '^(\d{1,2})[/.-](\d{1,2})[/.-](\d{2,4})(.*)$');
            if m is not null then return (m[3] || '-' || m[2] || '-' || m[1] || m[4])::timestamp; end if;
          end if;
          return s::timestamp;
        end $$
        """,
        """
        create function isnumeric(text) returns int language sql immutable as $$ select case
          when $1 ~ '^\s*[-+]?\s*[$]?\s*(\d+\.?\d*|\.\d+)([eEdD][-+]?\d+)?\s*$' then 1
          when $1 ~ '^\s*[-+]?\s*[$]?\s*\d[\d,]*\.?\d*\s*$' then 1 when $1 ~ '^\s*[-+$.]\s*$' then 1 else 0 end $$
        """,
    ];

    static int Main(string[] args)
    {
        const string pgcs = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";
        foreach (var f in Directory.GetFiles(args[0], "*.sql").OrderBy(x => x, StringComparer.Ordinal))
        {
            string name = Path.GetFileNameWithoutExtension(f).ToLowerInvariant();
            var schema = Schema.Parse(File.ReadAllText(f));
            string cs = new NpgsqlConnectionStringBuilder(pgcs) { Database = name }.ConnectionString;
            try { Create(pgcs, cs, name, schema); }
            catch (Exception e) { Console.Error.WriteLine($"sqlserver stand-in: {Path.GetFileName(f)}: {e.Message}"); return 1; }
            Dbs[name] = (NpgsqlDataSource.Create(cs), schema);
        }
        var listener = new TcpListener(IPAddress.Loopback, 1433);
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

    static void Create(string admin, string cs, string name, Schema schema)
    {
        using (var c = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(admin) { Database = "postgres", Pooling = false }.ConnectionString))
        {
            c.Open();
            // The database is dropped and created anew at each start, so rows written in one run
            // are gone in the next; SQL Server keeps a database and its data across restarts.
            foreach (var q in new[] { $"drop database if exists {Schema.QI(name)} with (force)", $"create database {Schema.QI(name)} template template0 encoding 'UTF8'",
                                      $"alter database {Schema.QI(name)} set datestyle = 'ISO, MDY'" })
                new NpgsqlCommand(q, c).ExecuteNonQuery();
        }
        using var d = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(cs) { Pooling = false }.ConnectionString);
        d.Open();
        foreach (var q in Prelude.Concat(schema.Ddl)) new NpgsqlCommand(q, d).ExecuteNonQuery();
    }
}
