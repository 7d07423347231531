/*
 * Drives the brokers' deal, delivery and payment actions end to end against the Brokers database.
 * Each test builds its own company with Company, which inserts the company and one item and saves
 * a seller and a buyer through partysave. The tests then enter deals, record deliveries against a
 * deal and payments against a delivery, checking both the answers and the rows written. A deal's
 * tno is its ono without the two-letter company prefix, and a delivery's item_ledger tno becomes
 * the itno of its payments. tot_bill rows appear when a deal is fully delivered, pay_reminder rows
 * when a reminder date is given, and bill_payment rows when a delivery is fully paid.
 */
using Newtonsoft.Json.Linq;
using Xunit;

// The brokers' deals, deliveries and payments (Brokers database), as one chain per test.
public class BrokersTests
{
    const string B = "Brokers";
    /// <summary>
    /// Last eight hex digits of the start time's ticks, appended to every company id so a new run
    /// does not reuse ids left by earlier runs.
    /// </summary>
    static readonly string Run = DateTime.UtcNow.Ticks.ToString("x")[^8..];
    /// <summary>
    /// Current calendar date in the Asia/Kolkata time zone rather than the machine's; T holds it as
    /// yyyy-MM-dd, set once when the class is first used, and the list tests filter on T to T to
    /// find what they just entered.
    /// </summary>
    static DateTime Today => TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("Asia/Kolkata")).Date;
    static string D(DateTime d) => d.ToString("yyyy-MM-dd");
    static string T = D(Today);

    /// <summary>
    /// Seller and Buyer are the PA_NO values read back after partysave; SName and BName are the
    /// names they were saved under.
    /// </summary>
    record Co(string Id, string Seller, string Buyer, string SName, string BName);

    // A company with one item, a seller ("Both") and a buyer ("Purchase") saved through partysave.
    static Co Company(string tag, string shtype = "whatsapp")
    {
        var c = "bk" + tag + Run;
        // comp_master columns go by position: id, name, address, the short name BK that the
        // answers put in front of each tno, shtype, and the password pw1 that the password test
        // expects.
        Db.Exec(B, "insert into comp_master values(@p0,@p1,@p2,'BK',@p3,'pw1')", c, "Broker " + tag, "Market Rd " + tag, shtype);
        // itemmaster is also positional; the iteminfo test reads 5, 2500, 2450, 1 and 2 back from
        // this row.
        Db.Exec(B, "insert into itemmaster values('W1','Wheat','Sharbati',@p0,'5','2500','2450','1','2')", c);
        return new Co(c, Party(c, "Ravi " + tag, "Both"), Party(c, "Mohan " + tag, "Purchase"), "Ravi " + tag, "Mohan " + tag);
    }

    static string Party(string c, string name, string actp)
    {
        // partysave answers Ok in the name field; the PA_NO is then read back by name and company,
        // which relies on the name being unique within the company.
        Assert.Equal("Ok", (string)Api.Get("partysave", ("accnm", name), ("accadd", name + " Rd"), ("mobno", "9876"),
            ("email", "e@x"), ("gstno", "G-" + name), ("panno", "P"), ("fssai", "F-" + name), ("actp", actp), ("compid", c))[0]["name"]);
        return (string)Db.Scalar(B, "select PA_NO from party_master where PA_NAME=@p0 and compid=@p1", name, c);
    }

    /// <summary>
    /// Fields shared by every order action: seller and buyer come from the company, qty and price
    /// vary per test, and sdt is a fixed date that saleorder echoes back.
    /// </summary>
    static object Deal(Co c, string qty = "100", string price = "2500") => new
    {
        pid = "W1", qty, price, spaid = c.Seller, ppaid = c.Buyer, pkg = "50kg", sbkg = "6", pbkg = "5", sbc = "SB", pbc = "PB",
        compid = c.Id, SPANM = c.SName, PPANM = c.BName, PNM = "Wheat Sharbati", wt = "50", brand = "Gold", terms = "Cash 7 days", sdt = "2024-03-15"
    };

    // Enters one deal through orderinsert2 (WhatsApp company) and returns its tno.
    static string Enter(Co c, string qty = "100") => ((string)Api.Post("orderinsert2", Deal(c, qty))[0]["ono"])[2..];

    /// <summary>
    /// Both halves of a deal share the tno: the sale_register row has the seller as pano and the
    /// buyer as opno, while the Purchase_register row swaps them and adds pbc. The columns are
    /// joined in SQL so one scalar checks several at once.
    /// </summary>
    static void AssertRows(Co c, string tno, string qty)
    {
        Assert.Equal(c.Seller + c.Buyer + qty, Db.Scalar(B, "select pano+opno+qty from sale_register where tno=@p0 and compid=@p1", tno, c.Id));
        Assert.Equal(c.Buyer + c.Seller + qty + "PB", Db.Scalar(B, "select pano+opno+qty+pbc from Purchase_register where tno=@p0 and compid=@p1", tno, c.Id));
    }

    // Downloads the newest deal PDF of the company over HTTP and returns its text.
    static string DealPdf(Co c, string path = null)
    {
        // By default the newest PDF is the highest numeric pid in pdf_master, stored under the
        // company's folder; a caller may instead pass the path an answer returned.
        path ??= $"api/My/images/orderdeta/{c.Id}/{Db.Scalar(B, "select max(convert(int,pid)) from pdf_master")}.pdf";
        // The file must exist under src in the project root and is then fetched from the site
        // served on port 8080, so both the stored file and its serving are checked.
        Assert.True(File.Exists(Path.Combine(Api.Root, "src", path)));
        var f = Path.GetTempFileName();
        File.WriteAllBytes(f, new HttpClient().GetByteArrayAsync("http://127.0.0.1:8080/" + path).Result);
        return Pdf.Text(f);
    }

    /// <summary>
    /// Sends the fields every delivery action takes, with bno and vno built from qty so each
    /// delivery can be told apart, and appends extra pairs such as tno or remdt; the status comes
    /// back in PNM of the first row.
    /// </summary>
    static JToken Del(string act, Co c, string ono, string qty, string netamt, string remwt, string bdt, params (string, object)[] more)
    {
        var r = Api.Get(act, [("compid", c.Id), ("oid", ono), ("pano", c.Seller), ("opano", c.Buyer), ("pid", "W1"), ("qty", qty), ("wt", "10"),
            ("rate", "2500"), ("bhada", "100"), ("bhadatype", "Paid"), ("netamt", netamt), ("bdt", bdt), ("bno", "B" + qty), ("vno", "MP" + qty),
            ("oexp", "10"), ("remwt", remwt), .. more]);
        return r[0]["PNM"];
    }

    // Records a delivery with DELSAVE and returns its item_ledger tno.
    static string Deliver(Co c, string ono, string qty, string netamt = "50000", string remwt = "1", string bdt = null)
    {
        // remwt defaults to 1, so a plain Deliver leaves the deal open and writes no tot_bill row;
        // only remwt 0 closes it.
        Assert.Equal("OK", (string)Del("DELSAVE", c, ono, qty, netamt, remwt, bdt ?? T));
        return LastDelivery(c, ono);
    }

    /// <summary>
    /// itno is the delivery's tno, bamt the bill, balamt the balance before this payment and vatav
    /// a deduction; the status comes back in oid. For example, 50000 with 20000 paid and 100
    /// deducted leaves 29900.
    /// </summary>
    static JToken Pay(Co c, string itno, string amt, string balamt, string vatav = "0", string remark = "part") =>
        Api.Get("paymentsave", ("pano", c.Seller), ("opano", c.Buyer), ("ono", ""), ("bno", "B1"), ("bamt", balamt), ("bdt", "2024-03-01"),
            ("pmode", "Cheque"), ("cno", "CH1"), ("bank", "SBI"), ("vatav", vatav), ("fr", "0"), ("odisc", "0"), ("amt", amt), ("itno", itno),
            ("compid", c.Id), ("balamt", balamt), ("paydt", T), ("remark", remark))[0]["oid"];

    /// <summary>
    /// Parties, ono and itno are sent empty; the update test shows that the stored pano, opno and
    /// itno survive while amount and bank are replaced.
    /// </summary>
    static JToken Update(Co c, string tno, string amt, string balamt, string remark) =>
        Api.Get("paymentupdate", ("tno", tno), ("pano", ""), ("opano", ""), ("ono", ""), ("bno", "B1"), ("bamt", "50000"), ("bdt", "2024-03-01"),
            ("pmode", "NEFT"), ("cno", ""), ("bank", "HDFC"), ("vatav", "0"), ("fr", "0"), ("odisc", "0"), ("amt", amt), ("itno", ""),
            ("compid", c.Id), ("balamt", balamt), ("remark", remark))[0]["oid"];

    /// <summary>
    /// The newest delivery of a deal is its highest numeric TNO in item_ledger for that company.
    /// </summary>
    static string LastDelivery(Co c, string ono) => Db.Scalar(B, "select max(convert(int,TNO)) from item_ledger where ono=@p0 and compid=@p1", ono, c.Id).ToString();

    static object Count(string table, string where, params object[] v) => Db.Scalar(B, $"select count(*) from {table} where {where}", v);

    [Fact]
    public void Parties_saved_searched_and_areas()
    {
        var c = Company("a");
        // GST_APPLICABLE holds the area name that partyareasearch lists and paymentreminder
        // filters on.
        Db.Exec(B, "update party_master set GST_APPLICABLE=@p1 where PA_NO=@p0", c.Buyer, "North");
        Db.Exec(B, "update party_master set GST_APPLICABLE=@p1 where PA_NO=@p0", c.Seller, "South");
        // Seller search matches part of a name; the buyer, saved as Purchase, is not found there.
        var s = Api.Get("sellerpartysearch", ("scrieteria", "avi"), ("compid", c.Id));
        Assert.Equal(c.Seller, (string)s.Single()["id"]);
        Assert.Equal("Ravi a Rd", (string)s[0]["impcat"]);
        Assert.Empty(Api.Get("sellerpartysearch", ("scrieteria", "Mohan"), ("compid", c.Id)));
        Assert.Equal(c.Buyer, (string)Api.Get("purchasepartysearch", ("scrieteria", "han"), ("compid", c.Id)).Single()["id"]);
        // Without a criterion, purchasepartysearch lists both parties with the buyer first, while
        // the Both seller is the only one salepartysearch gives.
        Assert.Equal(new[] { c.BName, c.SName }, Api.Get("purchasepartysearch", ("compid", c.Id)).Select(x => (string)x["name"]));
        Assert.Equal(c.SName, (string)Api.Get("salepartysearch", ("compid", c.Id)).Single()["name"]);
        Assert.Equal(new[] { "North", "South" }, Api.Get("partyareasearch", ("compid", c.Id)).Select(x => (string)x["name"]));
        Assert.Equal("F-Mohan a", Db.Scalar(B, "select FSSAI from party_master where PA_NO=@p0", c.Buyer));
    }

    [Fact]
    public void Items_and_item_info()
    {
        var c = Company("b");
        var i = Api.Get("itemsearch", ("compid", c.Id)).Single();
        Assert.Equal("W1 Wheat", i["id"] + " " + i["name"]);
        var n = Api.Get("iteminfo", ("compid", c.Id), ("pno", "W1")).Single();
        Assert.Equal("5 2500 2450 1 2", $"{n["qty"]} {n["mrp"]} {n["name"]} {n["pid"]} {n["unit"]}");
    }

    [Fact]
    public void Orderinsert_rows_summary_and_pdf()
    {
        var c = Company("c");
        // orderinsert answers one backtick-separated string: field 2 is BK plus the tno, and
        // fields 1 to 7 carry seller, deal number, buyer details and product.
        var f = ((string)Api.Post("orderinsert", Deal(c, "120", "2610"))).Split('`');
        var tno = f[2][2..];
        Assert.Equal(new[] { c.SName, "BK" + tno, c.BName, "Mohan c Rd", "9876", "G-Mohan c", "Wheat Sharbati" }, f[1..8]);
        AssertRows(c, tno, "120");
        var pdf = DealPdf(c);
        // The PDF must show buyer, product, qty and price in that order, separated only by
        // whitespace.
        Assert.Matches(@"Mohan c\s+Wheat Sharbati\s+120\s+2610", pdf);
    }

    [Fact]
    public void Orderinsert1_rows_summary_and_pdf()
    {
        var c = Company("d");
        var f = ((string)Api.Post("orderinsert1", Deal(c, "137", "2640"))).Split('`');
        var tno = f[2][2..];
        // orderinsert1 lays out its fields differently, with the buyer details and fssai in fields
        // 3 to 8.
        Assert.Equal(new[] { c.BName, "Mohan d Rd", "9876", "G-Mohan d", "F-Mohan d", "Wheat Sharbati" }, f[3..9]);
        AssertRows(c, tno, "137");
        var pdf = DealPdf(c);
        foreach (var s in new[] { "Broker d", "Seller Name : Ravi d", "Ravi d Rd", ": BK" + tno, ": Mohan d", ": G-Mohan d", ": Wheat Sharbati", ": 2640", ": 137", ": Cash 7 days" })
            Assert.Contains(s, pdf);
    }

    [Fact]
    public void Orderinsert2_answers_pdf_path_when_shtype_is_pdf()
    {
        var c = Company("e", "pdf");
        var r = Api.Post("orderinsert2", Deal(c, "88", "2590")).Single();
        var n = Db.Scalar(B, "select max(convert(int,pid)) from pdf_master");
        // With shtype pdf, the answer's ono is the PDF path without extension, numbered by the
        // newest pdf_master pid, and shtype echoes pdf.
        Assert.Equal($"api/My/images/orderdeta/{c.Id}/{n}|pdf", r["ono"] + "|" + r["shtype"]);
        // The company has only this deal, so its single sale_register row gives the tno.
        var tno = Db.Scalar(B, "select tno from sale_register where compid=@p0", c.Id).ToString();
        AssertRows(c, tno, "88");
        var pdf = DealPdf(c, r["ono"] + ".pdf");
        foreach (var s in new[] { "Broker e", "Seller Name : Ravi e", ": BK" + tno, ": Mohan e", ": 9876", ": Wheat Sharbati", ": 2590", ": 88" })
            Assert.Contains(s, pdf);
    }

    [Fact]
    public void Orderinsert2_answers_whatsapp_details_otherwise()
    {
        var c = Company("f");
        // With the default shtype no PDF is produced, so the pdf_master count stays the same
        // across the request.
        var n = Db.Scalar(B, "select count(*) from pdf_master");
        var r = Api.Post("orderinsert2", Deal(c, "75"), Deal(c, "25"));
        Assert.Equal(n, Db.Scalar(B, "select count(*) from pdf_master"));
        Assert.Equal(new[] { "75", "25" }, r.Select(x => (string)x["qty"]));
        var w = r[0];
        Assert.Equal($"whatsapp|{c.SName}|{c.BName}|Mohan f Rd|9876|G-Mohan f|F-Mohan f|Wheat Sharbati|2500",
            string.Join("|", new[] { "shtype", "seller", "purchase", "puradd", "purcnt", "purgstno", "purfssaino", "productnm", "price" }.Select(k => (string)w[k])));
        // One post may carry several deals; the answers keep the posted order and get consecutive
        // tnos, checked as the first plus one.
        Assert.Equal(int.Parse(((string)w["ono"])[2..]) + 1, int.Parse(((string)r[1]["ono"])[2..]));
        AssertRows(c, ((string)r[1]["ono"])[2..], "25");
    }

    [Fact]
    public void Deals_deliveries_and_payments_entered_at_once_get_numbers_of_their_own()
    {
        var c = Company("u");
        // Eight concurrent posts must get eight distinct deal numbers; next, eight concurrent
        // deliveries on one deal and eight concurrent payments on one delivery must each get
        // distinct tnos.
        var onos = Enumerable.Range(0, 8).AsParallel().WithDegreeOfParallelism(8).Select(i => (string)Api.Post("orderinsert2", Deal(c))[0]["ono"]).ToList();
        Assert.Equal(8, onos.Distinct().Count());
        var t = onos[0][2..];
        Enumerable.Range(0, 8).AsParallel().WithDegreeOfParallelism(8).ForAll(i => Assert.Equal("OK", (string)Del("DELSAVE", c, t, "5", "5000", "1", T)));
        Assert.Equal(8L, Convert.ToInt64(Db.Scalar(B, "select count(distinct tno) from item_ledger where ono=@p0 and compid=@p1", t, c.Id)));
        var d = LastDelivery(c, t);
        Enumerable.Range(0, 8).AsParallel().WithDegreeOfParallelism(8).ForAll(i => Assert.Equal("OK", (string)Pay(c, d, "100", "50000")));
        Assert.Equal(8L, Convert.ToInt64(Db.Scalar(B, "select count(distinct tno) from payment_register where itno=@p0 and compid=@p1", d, c.Id)));
    }

    [Fact]
    public void Sale_purchase_and_item_reports()
    {
        var c = Company("g");
        var t1 = Enter(c, "100");
        Enter(c, "30");
        // saleorder lists the seller's deals in the range, with the buyer as PPANM and PPANO and
        // the deal fields echoed.
        var s = Api.Get("saleorder", ("frdt", T), ("todt", T), ("pano", c.Seller), ("compid", c.Id));
        Assert.Equal(2, s.Count());
        Assert.Equal($"{t1}|{c.BName}|{c.Buyer}|100|2500|50kg|6|5|SB|PB|2024-03-15", string.Join("|",
            new[] { "oid", "PPANM", "PPANO", "qty", "price", "pkg", "sbkg", "pbkg", "sbc", "pbc", "sdt" }.Select(k => (string)s[0][k])));
        var p = Api.Get("purchaseorder", ("frdt", T), ("todt", T), ("pano", c.Buyer), ("compid", c.Id));
        Assert.Equal($"{t1}|{c.SName}|{c.Seller}|6|5|PB", string.Join("|", new[] { "oid", "SPANM", "SPANO", "sbkg", "pbkg", "pbc" }.Select(k => (string)p[0][k])));
        // A range with no deals answers an empty list, not an error.
        Assert.Empty(Api.Get("saleorder", ("frdt", "2020-01-01"), ("todt", "2020-01-02"), ("pano", c.Seller), ("compid", c.Id)));
        var i = Api.Get("itemorder", ("frdt", T), ("todt", T), ("compid", c.Id)).Single();
        // itemorder gives one row for the item across both deals: 130 is 100 plus 30.
        Assert.Equal("Wheat 130 100", $"{i["PNM"]} {i["PPANM"]} {i["brand"]}");
    }

    [Fact]
    public void Orderdel_deletes_both_halves_of_a_deal()
    {
        var c = Company("h");
        var t = Enter(c);
        Assert.Equal("OK", (string)Api.Get("orderdel", ("oid", t), ("compid", c.Id))[0]["remark"]);
        // orderdel removes the deal from both registers; the sum of both counts must be 0.
        Assert.Equal(0L, Convert.ToInt64(Count("sale_register", "tno=@p0", t)) + Convert.ToInt64(Count("Purchase_register", "tno=@p0", t)));
    }

    [Fact]
    public void Orderdel_refuses_a_deal_with_deliveries()
    {
        var c = Company("i");
        var t = Enter(c);
        Deliver(c, t, "10");
        // A deal with a delivery is refused with NO, and its purchase row stays.
        Assert.Equal("NO", (string)Api.Get("orderdel", ("oid", t), ("compid", c.Id))[0]["remark"]);
        Assert.Equal(1L, Convert.ToInt64(Count("Purchase_register", "tno=@p0", t)));
    }

    [Fact]
    public void Deals_pending_delivery()
    {
        var c = Company("j");
        var t1 = Enter(c);
        var t2 = Enter(c, "60");
        Deliver(c, t1, "40");
        // delpurchasepartysearch lists buyers whose deals with the seller, given as opano, still
        // await delivery.
        Assert.Equal(c.Buyer, (string)Api.Get("delpurchasepartysearch", ("compid", c.Id), ("opano", c.Seller)).Single()["id"]);
        var p = Api.Get("delpendingsaudafetch", ("compid", c.Id), ("opano", c.Buyer), ("pano", c.Seller));
        // For t1 the pending row carries the 40 delivered and the weight 10 that Del sends; t2 has
        // no delivery and shows zeros. PNM joins product name and brand.
        Assert.Equal($"{t1}:40:10:Wheat Sharbati Gold {t2}:0:0:Wheat Sharbati Gold", string.Join(" ", p.Select(x => $"{x["oid"]}:{x["sbc"]}:{x["sbkg"]}:{x["PNM"]}")));
        var d = Api.Get("delpendingsaudadetfetch", ("compid", c.Id), ("oid", t1)).Single();
        Assert.Equal("W1 100 40 50kg Gold", $"{d["pid"]} {d["qty"]} {d["sbc"]} {d["pkg"]} {d["brand"]}");
    }

    [Fact]
    public void Delivery_save_edit_and_delete()
    {
        var c = Company("k");
        var t = Enter(c);
        var d1 = Deliver(c, t, "40", remwt: "60");
        // DELEDIT rewrites the delivery under its own tno, so d1 now holds 45.
        Assert.Equal("OK", (string)Del("DELEDIT", c, t, "45", "56000", "55", T, ("tno", d1)));
        Assert.Equal(c.Seller + c.Buyer + "45", Db.Scalar(B, "select sid+pid+cr_qty from item_ledger where tno=@p0", d1));
        // DELSAVE1 with remwt 0 also writes the tot_bill row and a pay_reminder dated by remdt;
        // DELEDIT1 then moves that reminder to four days ahead.
        Assert.Equal("OK", (string)Del("DELSAVE1", c, t, "55", "70000", "0", T, ("remdt", D(Today.AddDays(3)))));
        var d2 = Db.Scalar(B, "select max(convert(int,TNO)) from item_ledger where ono=@p0", t).ToString();
        Assert.Equal(1L, Convert.ToInt64(Count("tot_bill", "ono=@p0", t)));
        Assert.Equal("OK", (string)Del("DELEDIT1", c, t, "55", "71000", "0", T, ("tno", d2), ("remdt", D(Today.AddDays(4)))));
        Assert.Equal(Today.AddDays(4), (DateTime)Db.Scalar(B, "select schdt from pay_reminder where tno=@p0", d2));
        // deldeldeta removes the delivery together with its tot_bill row and reminder, leaving
        // only d1, hence "1 0 0".
        Assert.Equal("OK", (string)Api.Get("deldeldeta", ("compid", c.Id), ("tno", d2))[0]["bhada"]);
        Assert.Equal("1 0 0", $"{Count("item_ledger", "ono=@p0", t)} {Count("tot_bill", "ono=@p0", t)} {Count("pay_reminder", "tno=@p0", d2)}");
    }

    [Fact]
    public void Delivery_closes_the_deal_only_when_nothing_remains()
    {
        var c = Company("l");
        var t = Enter(c);
        // Delivering 70 of 100 with 30 remaining writes no tot_bill and keeps the deal pending;
        // the last 30 with remwt 0 closes it and drops it from both pending lists.
        Deliver(c, t, "70", remwt: "30");
        Assert.Equal(0L, Convert.ToInt64(Count("tot_bill", "ono=@p0", t)));
        Assert.Single(Api.Get("delpendingsaudafetch", ("compid", c.Id), ("opano", c.Buyer), ("pano", c.Seller)));
        Deliver(c, t, "30", remwt: "0");
        Assert.Equal(1L, Convert.ToInt64(Count("tot_bill", "ono=@p0", t)));
        Assert.Empty(Api.Get("delpendingsaudafetch", ("compid", c.Id), ("opano", c.Buyer), ("pano", c.Seller)));
        Assert.Empty(Api.Get("delpurchasepartysearch", ("compid", c.Id), ("opano", c.Seller)));
    }

    [Fact]
    public void Delivery_with_a_payment_is_not_edited_or_deleted()
    {
        var c = Company("m");
        var d = Deliver(c, Enter(c), "40");
        Assert.Equal("OK", (string)Pay(c, d, "1000", "50000"));
        // Once a payment exists, DELEDIT, DELEDIT1 and deldeldeta answer Allready, and the
        // quantity stays 40.
        Assert.Equal("Allready", (string)Del("DELEDIT", c, "x", "45", "1", "0", T, ("tno", d)));
        Assert.Equal("Allready", (string)Del("DELEDIT1", c, "x", "45", "1", "0", T, ("tno", d), ("remdt", T)));
        Assert.Equal("Allready", (string)Api.Get("deldeldeta", ("compid", c.Id), ("tno", d))[0]["bhada"]);
        Assert.Equal("40", Db.Scalar(B, "select cr_qty from item_ledger where tno=@p0", d));
    }

    [Fact] // a delivery edit whose re-insert fails leaves the delivery, its closing and its reminder as they were
    public void Failed_delivery_edit_changes_nothing()
    {
        var c = Company("x");
        var t = Enter(c);
        Assert.Equal("OK", (string)Del("DELSAVE1", c, t, "40", "50000", "0", T, ("remdt", T)));
        var d = LastDelivery(c, t);
        // The remdt here is not in the yyyy-MM-dd form the other calls use, and DELEDIT1 fails; "1
        // 1" then shows the tot_bill row and the reminder still present.
        Assert.Equal("Error: the request failed", (string)Del("DELEDIT1", c, t, "45", "56000", "0", T, ("tno", d), ("remdt", "20 Feb 2024")));
        Assert.Equal("40", Db.Scalar(B, "select cr_qty from item_ledger where tno=@p0 and compid=@p1", d, c.Id));
        Assert.Equal("1 1", $"{Count("tot_bill", "ono=@p0 and compid=@p1", t, c.Id)} {Count("pay_reminder", "tno=@p0 and compid=@p1", d, c.Id)}");
    }

    [Fact] // bill number, vehicle number and reminder date left empty: the delivery is saved and edited without them
    public void Delivery_with_empty_bill_vehicle_and_reminder_is_saved()
    {
        var c = Company("y");
        var t = Enter(c);
        Assert.Equal("OK", (string)Api.Get("DELSAVE", ("compid", c.Id), ("oid", t), ("pano", c.Seller), ("opano", c.Buyer), ("pid", "W1"), ("qty", "40"),
            ("wt", "10"), ("rate", "2500"), ("bhada", "100"), ("bhadatype", "Paid"), ("netamt", "50000"), ("bdt", T), ("bno", ""), ("vno", ""),
            ("oexp", "10"), ("remwt", "60"))[0]["PNM"]);
        // Empty bno and vno are stored as empty strings, which the billno='' and vno='' condition
        // matches.
        Assert.Equal(1L, Convert.ToInt64(Count("item_ledger", "ono=@p0 and compid=@p1 and billno='' and vno=''", t, c.Id)));
        Assert.Equal("OK", (string)Del("DELSAVE1", c, t, "20", "25000", "40", T, ("remdt", "")));
        var d = LastDelivery(c, t);
        Assert.Equal("OK", (string)Del("DELEDIT1", c, t, "25", "31000", "35", T, ("tno", d), ("remdt", "")));
        Assert.Equal("25", Db.Scalar(B, "select cr_qty from item_ledger where tno=@p0 and compid=@p1", d, c.Id));
        // An empty remdt writes no pay_reminder row.
        Assert.Equal(0L, Convert.ToInt64(Count("pay_reminder", "tno=@p0", d)));
    }

    [Fact] // a failing request answers a plain error text, not the exception
    public void Failures_answer_a_plain_error_text()
    {
        const string E = "Error: the request failed";
        // Each call breaks a different step: no body, a null deal, an unparsable date with an
        // unknown company, and finally a delivery whose billdt was set to NULL. Each answers the
        // same text in the field that normally carries the result.
        Assert.Equal(E, (string)Api.Post("orderinsert"));
        Assert.Equal(E, (string)Api.Post("orderinsert1"));
        Assert.Equal(E, (string)Assert.Single(Api.Post("orderinsert2", new object[] { null }))["ono"]);
        Assert.Equal(E, (string)Assert.Single(Api.Get("saleorder", ("frdt", "x"), ("todt", T), ("pano", "1"), ("compid", "none")))["oid"]);
        var c = Company("z");
        var d = Deliver(c, Enter(c), "40");
        Db.Exec(B, "update item_ledger set billdt=NULL where tno=@p0 and compid=@p1", d, c.Id);
        Assert.Equal(E, (string)Api.Get("delpendingpaymentdetfetch", ("compid", c.Id), ("oid", d)).Single()["oid"]);
    }

    [Fact]
    public void Delivery_lists_and_details()
    {
        var c = Company("n");
        var t = Enter(c);
        Deliver(c, t, "40", bdt: "2024-02-03");
        Assert.Equal("OK", (string)Del("DELSAVE1", c, t, "30", "37500", "30", "2024-02-05", ("remdt", "2024-02-20")));
        var d2 = Db.Scalar(B, "select max(convert(int,TNO)) from item_ledger where ono=@p0", t).ToString();
        // Both deliveries are found by a range of today even though their bill dates are earlier,
        // so dellist does not filter on bill date; ordering by tno keeps the comparison stable.
        var l = Api.Get("dellist", ("compid", c.Id), ("frdt", T), ("todt", T));
        Assert.Equal($"40:{c.SName}:{c.BName}:Wheat:B40:MP40 30:{c.SName}:{c.BName}:Wheat:B30:MP30",
            string.Join(" ", l.OrderBy(x => (int)x["tno"]).Select(x => $"{x["qty"]}:{x["seller"]}:{x["purchaser"]}:{x["item"]}:{x["billno"]}:{x["vno"]}")));
        // partydellist finds deliveries by the seller's number; the buyer's number finds none.
        Assert.Equal(2, Api.Get("partydellist", ("compid", c.Id), ("frdt", T), ("todt", T), ("pano", c.Seller)).Count());
        Assert.Empty(Api.Get("partydellist", ("compid", c.Id), ("frdt", T), ("todt", T), ("pano", c.Buyer)));
        var d = Api.Get("deldet", ("compid", c.Id), ("tno", d2)).Single();
        // For the second delivery, deldet gives its 30, the deal's 100 as qty1 and the 40
        // delivered before as qty2, with bill and reminder dates as yyyy-MM-dd.
        Assert.Equal("30 100 40 2024-02-05 2024-02-20 37500 Gold 50kg", $"{d["qty"]} {d["qty1"]} {d["qty2"]} {d["billdate"]} {d["schdt"]} {d["amt"]} {d["brand"]} {d["pkg"]}");
    }

    [Fact]
    public void Deliveries_pending_payment()
    {
        var c = Company("o");
        var d = Deliver(c, Enter(c), "40", bdt: D(Today.AddDays(-6)));
        Pay(c, d, "20000", "50000", "100");
        // A second seller of type Sale for the same company and buyer; the with expression keeps
        // the buyer fields.
        var s = c with { Seller = Party(c.Id, "Anil o", "Sale"), SName = "Anil o" };
        Deliver(s, Enter(s), "40");
        // paymentsellerpartysearch lists sellers with unpaid deliveries to the buyer, here in the
        // order s, then c.
        Assert.Equal(new[] { s.Seller, c.Seller }, Api.Get("paymentsellerpartysearch", ("compid", c.Id), ("opano", c.Buyer)).Select(x => (string)x["id"]));
        Assert.Equal(c.Buyer, (string)Api.Get("paymentpurchasepartysearch", ("compid", c.Id), ("opano", c.Seller)).Single()["id"]);
        // delpendingpaymentfetch and fetch1 take the parties in swapped roles yet return the same
        // row: the delivery tno, 50000 billed and 29900 left (50000 less 20000 paid and 100
        // deducted), with the bill number in brand.
        foreach (var p in new[] { Api.Get("delpendingpaymentfetch", ("compid", c.Id), ("opano", c.Buyer), ("pano", c.Seller)),
                                  Api.Get("delpendingpaymentfetch1", ("compid", c.Id), ("opano", c.Seller), ("pano", c.Buyer)) })
            Assert.Equal($"{d} 50000 29900 B40", $"{p.Single()["oid"]} {p[0]["qty"]} {p[0]["price"]} {p[0]["brand"]}");
        var x = Api.Get("delpendingpaymentdetfetch", ("compid", c.Id), ("oid", d)).Single();
        // The detail row puts the bill number in oid, the 20000 paid in ppaid and the 100
        // deduction in price.
        Assert.Equal("B40 Wheat Sharbati Gold 50000 20000 100 6", $"{x["oid"]} {x["PNM"]} {x["brand"]} {x["amt"]} {x["ppaid"]} {x["price"]} {x["pbc"]}");
    }

    [Fact]
    public void Payment_save_update_and_delete()
    {
        var c = Company("p");
        var d = Deliver(c, Enter(c), "40");
        Assert.Equal("OK", (string)Pay(c, d, "20000", "50000"));
        var p = Db.Scalar(B, "select tno from payment_register where itno=@p0 and compid=@p1", d, c.Id).ToString();
        Assert.Equal(c.Seller + c.Buyer + "20000" + d, Db.Scalar(B, "select pano+opno+amount+itno from payment_register where tno=@p0", p));
        // Paying the full 50000 against a balance of 50000 writes a bill_payment row keyed by the
        // delivery's tno; deleting the payment removes both rows.
        Assert.Equal("OK", (string)Update(c, p, "50000", "50000", "full"));
        Assert.Equal(c.Seller + c.Buyer + "50000" + d + "HDFC", Db.Scalar(B, "select pano+opno+amount+itno+bank from payment_register where tno=@p0", p));
        Assert.Equal(1L, Convert.ToInt64(Count("bill_payment", "tno=@p0 and compid=@p1", d, c.Id)));
        Assert.Equal("OK", (string)Api.Get("paymentdelete", ("compid", c.Id), ("tno", p))[0]["bhada"]);
        Assert.Equal("0 0", $"{Count("payment_register", "tno=@p0", p)} {Count("bill_payment", "tno=@p0", d)}");
    }

    [Fact]
    public void Payments_without_a_remark_are_saved_and_updated()
    {
        var c = Company("v");
        var d = Deliver(c, Enter(c), "40");
        // An empty remark is accepted on save and on update.
        Assert.Equal("OK", (string)Pay(c, d, "20000", "50000", remark: ""));
        var p = Db.Scalar(B, "select tno from payment_register where itno=@p0 and compid=@p1", d, c.Id).ToString();
        Assert.Equal("OK", (string)Update(c, p, "30000", "50000", ""));
        Assert.Equal("30000HDFC", Db.Scalar(B, "select amount+bank from payment_register where tno=@p0 and compid=@p1", p, c.Id));
    }

    [Fact]
    public void Payments_close_a_delivery_once_the_balance_is_covered()
    {
        var c = Company("q");
        var d = Deliver(c, Enter(c), "40");
        // Paying 30000 with 500 deducted leaves 19500 of 50000, so there is no bill_payment yet.
        // Paying 19000 with 500 deducted covers the 19500 exactly, closes the delivery and drops
        // it from the pending and seller lists.
        Pay(c, d, "30000", "50000", "500");
        Assert.Equal(0L, Convert.ToInt64(Count("bill_payment", "tno=@p0", d)));
        Assert.Equal("19500", (string)Api.Get("delpendingpaymentfetch", ("compid", c.Id), ("opano", c.Buyer), ("pano", c.Seller)).Single()["price"]);
        Pay(c, d, "19000", "19500", "500");
        Assert.Equal(1L, Convert.ToInt64(Count("bill_payment", "tno=@p0", d)));
        Assert.Empty(Api.Get("delpendingpaymentfetch", ("compid", c.Id), ("opano", c.Buyer), ("pano", c.Seller)));
        Assert.Empty(Api.Get("paymentsellerpartysearch", ("compid", c.Id), ("opano", c.Buyer)));
    }

    [Fact]
    public void Payment_lists_and_details()
    {
        var c = Company("r");
        var t = Enter(c);
        var d = Deliver(c, t, "40");
        Pay(c, d, "15000", "50000", "100");
        // The second payment's balance of 34900 is 50000 less the first payment's 15000 and 100.
        Pay(c, d, "20000", "34900");
        var p = Db.Scalar(B, "select max(convert(int,tno)) from payment_register where itno=@p0", d).ToString();
        var l = Api.Get("paymentlist", ("compid", c.Id), ("frdt", T), ("todt", T));
        Assert.Equal($"15000:{c.SName}:{c.BName} 20000:{c.SName}:{c.BName}", string.Join(" ", l.Select(x => $"{x["amt"]}:{x["seller"]}:{x["purchaser"]}")));
        Assert.Equal(c.BName, (string)Api.Get("sellerpaymentlist", ("compid", c.Id), ("frdt", T), ("todt", T), ("sid", c.Seller))[0]["purchaser"]);
        Assert.Equal(c.SName, (string)Api.Get("purchaserpaymentlist", ("compid", c.Id), ("frdt", T), ("todt", T), ("sid", c.Buyer))[0]["seller"]);
        Assert.Empty(Api.Get("sellerpaymentlist", ("compid", c.Id), ("frdt", T), ("todt", T), ("sid", c.Buyer)));
        var x = Api.Get("paymentdetails", ("compid", c.Id), ("tno", p)).Single();
        // For the later payment, bamt is the bill, paidamt the 15000 paid before it and dedamt
        // that payment's 100 deduction; the seller and purchaser fields carry the bank and payment
        // mode.
        Assert.Equal("20000 Wheat Gold 40 50000 15000 100 SBI Cheque", $"{x["amt"]} {x["item"]} {x["brand"]} {x["qty"]} {x["bamt"]} {x["paidamt"]} {x["dedamt"]} {x["seller"]} {x["purchaser"]}");
    }

    [Fact]
    public void Reminders_give_the_discount_by_days_since_the_bill()
    {
        var c = Company("s");
        Db.Exec(B, "update party_master set GST_APPLICABLE='West Zone' where PA_NO=@p0", c.Buyer);
        // The disc_master rows give a discount of 2 for 0 to 7 days since the bill and 1 for 8 to
        // 30 days.
        Db.Exec(B, "insert into disc_master values('W1',@p0,'0','7','2'),('W1',@p0,'8','30','1')", c.Id);
        var t = Enter(c);
        var d1 = Deliver(c, t, "10", bdt: D(Today.AddDays(-5)));
        var d2 = Deliver(c, t, "20", bdt: D(Today.AddDays(-20)));
        Assert.Equal("OK", (string)Del("DELSAVE1", c, t, "30", "1", "1", T, ("remdt", T)));
        Assert.Equal("OK", (string)Del("DELSAVE1", c, t, "40", "1", "1", T, ("remdt", D(Today.AddDays(2)))));
        // Area "west" matches "West Zone", so the match ignores case and takes part of the area.
        // The first two rows give days since the bill in pbc and the discount in sbc: 5 days gives
        // 2, and 20 days gives 1.
        var r = Api.Get("paymentreminder", ("compid", c.Id), ("area", "west"));
        Assert.Equal($"{d1}:5:2:{c.SName}:{c.BName} {d2}:20:1:{c.SName}:{c.BName}", string.Join(" ", r.Take(2).Select(x => $"{x["SPANO"]}:{x["pbc"]}:{x["sbc"]}:{x["SPANM"]}:{x["PPANM"]}")));
        // Four rows: the two plain deliveries plus the two saved with a reminder date.
        Assert.Equal(4, r.Count());
        Assert.Empty(Api.Get("paymentreminder", ("compid", c.Id), ("area", "East")));
        var today = Api.Get("todayspaymentreminder", ("compid", c.Id)).Single();
        // Only the reminder dated today is listed: bill B30 at 0 days, which falls in the 0 to 7
        // band and gets 2.
        Assert.Equal("B30 0 2", $"{today["oid"]} {today["pbc"]} {today["sbc"]}");
    }

    [Fact]
    public void Pwdchng_refuses_a_wrong_old_password()
    {
        var c = Company("t");
        // A wrong old password answers Invalid and leaves pw1 stored; the right one answers ok and
        // stores the new password.
        Assert.Equal("Invalid", (string)Api.Get("pwdchng", ("oldpwd", "nope"), ("newpwd", "x"), ("compid", c.Id))[0]["name"]);
        Assert.Equal("pw1", Db.Scalar(B, "select pwd from comp_master where cid=@p0", c.Id));
        Assert.Equal("ok", (string)Api.Get("pwdchng", ("oldpwd", "pw1"), ("newpwd", "pw2"), ("compid", c.Id))[0]["name"]);
        Assert.Equal("pw2", Db.Scalar(B, "select pwd from comp_master where cid=@p0", c.Id));
    }
}
