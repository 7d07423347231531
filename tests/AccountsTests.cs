using Newtonsoft.Json.Linq;
using Xunit;

// J34–J35: accounts (accountsdb, also read as obvirixledger).
public class AccountsTests
{
    const string Db_ = "accountsdb";
    static string Tag() => "AcT" + Guid.NewGuid().ToString("N")[..8];
    static int Max() => Db.Scalar(Db_, "select max(convert(int,PA_NO)) from account_master") is int n ? n : 0;

    static string Create(string nm, string email = "e@x.in")
    {
        Assert.Empty(Api.Get("createacc", ("nm", nm), ("fulladd", "1 Road"), ("email", email), ("mobno", "98450"), ("cnm", "Co"),
            ("bnm", "SBI"), ("acno", "111"), ("gstno", "G1"), ("panno", "P1"), ("state", "KA")));
        return (string)Assert.Single(Api.Get("accdet", ("crieteria", nm)))["id"];
    }

    static JToken Mine(string id) => Assert.Single(Api.Get("myaccdet", ("pano", id)), a => (string)a["id"] == id);

    static void Seed(int no, string nm) => Db.Exec(Db_,
        "insert into account_master(PA_NO, PA_NAME, PA_ADDRESS, email) values(@p0,@p1,@p2,@p3)", no.ToString(), nm, "Old St", "old@x.in");

    [Fact] // J34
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
        var found = Assert.Single(Api.Get("accdet", ("crieteria", t.ToLower() + " mil")));
        Assert.Equal((id, "2 Lane"), ((string)found["id"], (string)found["impcat"]));
        Api.Get("delacc", ("pa_no", id));
        Assert.Empty(Api.Get("accdet", ("crieteria", t)));
    }

    [Fact]
    public void Createacc_numbers_after_the_highest_account()
    {
        var top = Max() + 5;
        Seed(top, Tag());
        Assert.Equal((top + 1).ToString(), Create(Tag()));
    }

    [Fact]
    public void Accedit_replaces_the_row_and_delacc_removes_it()
    {
        var no = Max() + 1;
        Seed(no, Tag());
        Seed(no, Tag());
        var t = Tag();
        Api.Get("accedit", ("nm", t), ("fulladd", "New St"), ("email", "n@x.in"), ("mobno", "1"), ("cnm", "C"),
            ("bnm", "B"), ("acno", "3"), ("gstno", "G"), ("panno", "P"), ("state", "GA"), ("pa_no", no.ToString()));
        Assert.Equal(1, Db.Scalar(Db_, "select count(*) from account_master where PA_NO=@p0 and PA_NAME=@p1 and PA_ADDRESS='New St'", no.ToString(), t));
        Assert.Equal(1, Db.Scalar(Db_, "select count(*) from account_master where PA_NO=@p0", no.ToString()));
        Api.Get("delacc", ("pa_no", no.ToString()));
        Assert.Equal(0, Db.Scalar(Db_, "select count(*) from account_master where PA_NO=@p0", no.ToString()));
    }

    [Fact]
    public void Accdet_finds_by_part_of_the_name()
    {
        var t = Tag();
        Seed(Max() + 1, "Sri " + t + " Alpha Agencies");
        Seed(Max() + 1, "Sri " + t + " Beta");
        var a = Api.Get("accdet", ("crieteria", t + " ALP"));
        Assert.Equal("Sri " + t + " Alpha Agencies", (string)Assert.Single(a)["name"]);
        Assert.Equal(2, Api.Get("accdet", ("crieteria", t)).Count());
    }

    [Fact] // J35
    public void Amounts_received_and_paid_show_in_history_by_date()
    {
        var id = Create(Tag());
        Assert.Null((string)Assert.Single(Api.Get("amtrec", ("pa_no", id), ("det", "2024-03-05"), ("amt", "150"), ("narration", "cash in")))["id"]);
        Assert.Null((string)Assert.Single(Api.Get("amtpay", ("pa_no", id), ("det", "2024-03-01"), ("amt", "40.5"), ("narration", "rent")))["id"]);
        var h = Api.Get("achistory", ("pa_no", id), ("det", "2024-01-01"), ("det1", "2024-12-31"));
        Assert.Equal(new[] { "Debit 40.5 01-Mar-24 rent", "Credit 150 05-Mar-24 cash in" },
            h.Select(r => $"{r["impcat"]} {r["mrp"]} {r["unit"]} {r["name"]}"));
    }

    [Fact]
    public void Amtrec_and_amtpay_write_credit_and_debit_rows_dated_by_det()
    {
        var pa = Tag();
        Api.Get("amtrec", ("pa_no", pa), ("det", "2023-12-31"), ("amt", "75"), ("narration", "r"));
        Api.Get("amtpay", ("pa_no", pa), ("det", "2024-02-29"), ("amt", "20"), ("narration", "p"));
        string Row(string n) => $"{Db.Scalar(Db_, "select cr_amt from ledger where PA_NO=@p0 and narration=@p1", pa, n)}|" +
            $"{Db.Scalar(Db_, "select dr_amt from ledger where PA_NO=@p0 and narration=@p1", pa, n)}|" +
            $"{(DateTime)Db.Scalar(Db_, "select tdate from ledger where PA_NO=@p0 and narration=@p1", pa, n):yyyy-MM-dd}";
        Assert.Equal("75||2023-12-31", Row("r"));
        Assert.Equal("|20|2024-02-29", Row("p"));
    }
}
