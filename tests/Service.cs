// Test helpers: call the running service over HTTP, and seed or read rows through the SQL Server stand-in.
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Api
{
    /// <summary>
    /// One client serves every call, and request paths are resolved against this loopback base
    /// address.
    /// </summary>
    static readonly HttpClient http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/") };

    public static string Root
    {
        get
        {
            // Climbs from the test binary's directory until it reaches a folder holding run.sh,
            // and uses that folder as the repository root.
            var d = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(d.FullName, "run.sh"))) d = d.Parent;
            return d.FullName;
        }
    }

    /// <summary>
    /// The BACKEND_RUN environment variable wins when set; otherwise the run directory is .run
    /// under the root.
    /// </summary>
    public static string RunDir => Environment.GetEnvironmentVariable("BACKEND_RUN") ?? Path.Combine(Root, ".run");

    public static string Text(string path)
    {
        var r = http.GetAsync(path).Result;
        // The body is read before the status check so that a failed request's reply shows up in
        // the assertion message.
        var s = r.Content.ReadAsStringAsync().Result;
        Assert.True(r.IsSuccessStatusCode, path + ": " + s);
        return s;
    }

    // GET api/My/<action>?name=value&...
    public static JToken Get(string action, params (string name, object value)[] q) =>
        JToken.Parse(Text("api/My/" + action + (q.Length == 0 ? "" : "?" + string.Join("&",
            q.Select(p => p.name + "=" + Uri.EscapeDataString(Convert.ToString(p.value)))))));

    // POST api/My/<action> with a JSON array body
    public static JToken Post(string action, params object[] body)
    {
        // The params array itself is serialized, so the body is always a JSON array: Post("x")
        // sends [] and Post("x", obj) sends [obj].
        var r = http.PostAsync("api/My/" + action, new StringContent(JsonConvert.SerializeObject(body),
            System.Text.Encoding.UTF8, "application/json")).Result;
        var s = r.Content.ReadAsStringAsync().Result;
        Assert.True(r.IsSuccessStatusCode, action + ": " + s);
        return JToken.Parse(s);
    }
}

public static class Db
{
    static SqlConnection Open(string catalog)
    {
        // Each call opens its own connection to the catalog it names, and the caller disposes it.
        var c = new SqlConnection($"Data Source=127.0.0.1,1433;Initial Catalog={catalog};User Id=test;Password=test;Encrypt=false");
        c.Open();
        return c;
    }

    static SqlCommand Command(SqlConnection c, string sql, object[] values)
    {
        var cmd = new SqlCommand(sql, c);
        // Values bind by position as @p0, @p1 and so on, and a C# null is sent as DBNull.Value so
        // it reaches SQL as NULL.
        for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
        return cmd;
    }

    // Runs sql with values bound as @p0, @p1, ...
    public static int Exec(string catalog, string sql, params object[] values)
    {
        using var c = Open(catalog);
        // The result is the number of affected rows; the using declaration closes the connection
        // once the command has run.
        return Command(c, sql, values).ExecuteNonQuery();
    }

    public static object Scalar(string catalog, string sql, params object[] values)
    {
        using var c = Open(catalog);
        // ExecuteScalar gives the first column of the first row: null when there are no rows, and
        // DBNull when that value is NULL.
        return Command(c, sql, values).ExecuteScalar();
    }
}

public static class Pdf
{
    static string Run(string tool, string args)
    {
        var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(tool, args) { RedirectStandardOutput = true });
        // All output is read before WaitForExit so that a full output pipe cannot stall the child
        // process; any nonzero exit code fails the test.
        var s = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        return s;
    }

    /// <summary>
    /// The -layout option keeps a table row's words on one line, which the header regex in the
    /// probe test depends on; "-" sends the text to stdout.
    /// </summary>
    public static string Text(string file) => Run("pdftotext", $"-layout \"{file}\" -");
    public static string Info(string file) => Run("pdfinfo", $"\"{file}\"");
}
