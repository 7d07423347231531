/*
 * Tests the accounts actions end to end against the accountsdb database. Each test creates or
 * seeds accounts, calls the actions through Api.Get and checks the answers, sometimes reading the
 * tables back through Db. Names carry a fresh tag so a search by name is expected to match one
 * account. Seeded account numbers are placed above the current highest PA_NO so they do not
 * collide with existing rows.
 */
using Newtonsoft.Json.Linq;
using Xunit;

// Accounts (accountsdb, also read as obvirixledger).
public class AccountsTests
{
    const string Db_ = "accountsdb";
    /// <summary>
    /// "AcT" plus the first eight hex digits of a new GUID, so each test's names differ and
    /// Assert.Single on a name search can hold.
    /// </summary>
    static string Tag() => "AcT" + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Highest PA_NO read as a number; when the scalar is not an int, as on an empty table, it
    /// counts as 0.
    /// </summary>
    static int Max() => Db.Scalar(Db_, "select max(convert(int,PA_NO)) from account_master") is int n ? n : 0;

    /// <summary>
    /// Creates an account with fixed details, then recovers its id by searching the unique name;
    /// Assert.Single fails if the search matches none or several.
    /// </summary>
    static string Create(string nm)
    {
        Api.Get("createacc", ("nm", nm), ("fulladd", "1 Road"), ("email", "e@x.in"), ("mobno", "98450"), ("cnm", "Co"),
            ("bnm", "SBI"), ("acno", "111"), ("gstno", "G1"), ("panno", "P1"), ("state", "KA"));
        return (string)Assert.Single(Api.Get("accdet", ("crieteria", nm)))["id"];
    }

    /// <summary>
    /// myaccdet may answer several rows; the one whose id equals the number is kept, and the
    /// assertion fails unless exactly one row matches.
    /// </summary>
    static JToken Mine(string id) => Assert.Single(Api.Get("myaccdet", ("pano", id)), a => (string)a["id"] == id);

    static void Seed(int no, string nm) => Db.Exec(Db_,
        "insert into account_master(PA_NO, PA_NAME, PA_ADDRESS, email) values(@p0,@p1,@p2,@p3)", no.ToString(), nm, "Old St", "old@x.in");

    [Fact]
    public void Account_created_edited_searched_and_deleted()
    {
        var t = Tag();
        var id = Create(t + " Traders");
        Assert.Equal("e@x.in", (string)Mine(id)["email"]);
        Assert.Empty(Api.Get("accedit", ("nm", t + " Mills"), ("fulladd", "2 Lane"), ("email", "new@x.in"), ("mobno", "7"), ("cnm", "Co2"),
            ("bnm", "HDFC"), ("acno", "222"), ("gstno", "G2"), ("panno", "P2"), ("state", "TN"), ("pa_no", id)));
        var a = Mine(id);
        Assert.Equal(new[] { t + " Mills", "2 Lane", "new@x.in", "7", "Co2", "HDFC", "222", "G2", "P2", "TN" },
            new[] { "name", "address", "email", "mobno", "compnm", "bnm", "accno", "gstno", "panno", "state" }.Select(k => (string)a[k]));
        // The search ignores case and matches part of the name: the lowercased tag plus " mil"
        // finds the edited name, and impcat carries the address.
        var found = Assert.Single(Api.Get("accdet", ("crieteria", t.ToLower() + " mil")));
        Assert.Equal((id, "2 Lane"), ((string)found["id"], (string)found["impcat"]));
        Api.Get("delacc", ("pa_no", id));
        Assert.Empty(Api.Get("accdet", ("crieteria", t)));
    }

    [Fact]
    public void Createacc_numbers_after_the_highest_account()
    {
        // Seeding five above the highest leaves a gap. With a highest of 40 the seed is 45, and
        // the next created account must be 46, so numbering follows the maximum rather than a
        // count.
        var top = Max() + 5;
        Seed(top, Tag());
        Assert.Equal((top + 1).ToString(), Create(Tag()));
    }

    [Fact] // a field left out: accedit still keeps the account, amtrec answers a plain error and writes no entry
    public void A_field_left_out_keeps_the_account_and_writes_no_entry()
    {
        var t = Tag();
        var id = Create(t + " Traders");
        Assert.Empty(Api.Get("accedit", ("nm", t + " Mills"), ("fulladd", "2 Lane"), ("email", ""), ("mobno", "7"), ("cnm", "Co2"),
            ("bnm", "HDFC"), ("acno", "222"), ("gstno", "G2"), ("panno", "P2"), ("state", "TN"), ("pa_no", id)));
        // The empty email is stored as empty while the edited name is still saved.
        Assert.Equal(t + " Mills|", Mine(id)["name"] + "|" + Mine(id)["email"]);
        Assert.Equal("Error: the request failed", (string)Assert.Single(Api.Get("amtrec", ("pa_no", id), ("det", ""), ("amt", "5"), ("narration", "x")))["id"]);
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar(Db_, "select count(*) from ledger where PA_NO=@p0", id)));
    }

    [Fact]
    public void Myaccdet_answers_only_the_account_with_that_number()
    {
        var n = Max() + 1;
        Seed(n, Tag());
        // With n = 41 the second seed is 411; only 41 may come back, so the number is matched
        // whole, not as a prefix.
        Seed(n * 10 + 1, Tag());
        Assert.Equal(n.ToString(), (string)Assert.Single(Api.Get("myaccdet", ("pano", n.ToString())))["id"]);
        Assert.Empty(Api.Get("myaccdet", ("pano", "")));
    }

    [Fact]
    public void Amounts_received_and_paid_show_in_history_by_date()
    {
        var id = Create(Tag());
        Assert.Null((string)Assert.Single(Api.Get("amtrec", ("pa_no", id), ("det", "2024-03-05"), ("amt", "150"), ("narration", "cash in")))["id"]);
        Assert.Null((string)Assert.Single(Api.Get("amtpay", ("pa_no", id), ("det", "2024-03-01"), ("amt", "40.5"), ("narration", "rent")))["id"]);
        var h = Api.Get("achistory", ("pa_no", id), ("det", "2024-01-01"), ("det1", "2024-12-31"));
        // History is ordered by date, so the payment, dated earlier, comes first though entered
        // second; amtpay shows as Debit, amtrec as Credit, and dates as dd-MMM-yy.
        Assert.Equal(new[] { "Debit 40.5 01-Mar-24 rent", "Credit 150 05-Mar-24 cash in" },
            h.Select(r => $"{r["impcat"]} {r["mrp"]} {r["unit"]} {r["name"]}"));
    }
}
