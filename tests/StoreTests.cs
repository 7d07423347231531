/*
 * Exercises the store endpoints against the storedb catalog. Each test deletes and reseeds rows
 * under its own numeric id prefix, calls GET actions through Api, and compares named JSON fields.
 * Many actions reuse one record shape, so fields such as impcat, mrp and id carry different values
 * depending on the action. Tag makes usernames, addresses and mail subjects unique to a run, and
 * Mail then finds the one message the server wrote for a test.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

// The store app (storedb).
public class StoreTests
{
    /// <summary>
    /// S is the catalog name; Img is the base that image URLs in responses are expected to start
    /// with.
    /// </summary>
    const string S = "storedb", Img = "http://127.0.0.1:8081/";
    /// <summary>
    /// Hex of the UTC tick count, fixed once for the class, so every test in one run shares it and
    /// separate runs differ.
    /// </summary>
    static readonly string Tag = DateTime.UtcNow.Ticks.ToString("x");

    static void Sql(string sql, params object[] v) => Db.Exec(S, sql, v);
    /// <summary>
    /// Removes rows whose key starts with the prefix from all six tables; for example,
    /// Clear("8810") removes 8810001 through 8810007. Only the prefix is a bound parameter, and the
    /// table and column names come from this fixed list.
    /// </summary>
    static void Clear(string p)
    {
        foreach (var (t, c) in new[] { ("CategoryMaster", "id"), ("Productmaster", "pid"), ("Productdet_master", "id"),
            ("vendorCategory_master", "vid"), ("order_master", "oid"), ("vendor_Master", "vid") })
            Sql($"delete from {t} where {c} like @p0", p + "%");
    }
    /// <summary>
    /// Inserts are positional, so the argument order must match the table's column order.
    /// </summary>
    static void Cat(string id, string nm, string imp = "No") => Sql("insert into CategoryMaster values(@p0,@p1,@p2)", id, nm, imp);
    /// <summary>
    /// The product code is "PC" followed by the pid, and several tests expect it back in impcat or
    /// id.
    /// </summary>
    static void Prd(string pid, string nm, string cat, string mrp = "10", string qty = "1", string unit = "pc", string gst = "", string desc = "") =>
        Sql("insert into Productmaster values(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8)", pid, nm, "PC" + pid, cat, mrp, qty, unit, gst, desc);
    static void Var(string id, string cat, string nm, string size, string metal, string finish, string qty, string price, string unit) =>
        Sql("insert into Productdet_master values(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8)", id, cat, nm, size, metal, finish, qty, price, unit);
    static void Disc(string vid, string cid, string disc) => Sql("insert into vendorCategory_master values(@p0,@p1,@p2)", vid, cid, disc);
    /// <summary>
    /// Keeps the response order, so assertions on the result also check the order.
    /// </summary>
    static string[] F(IEnumerable<JToken> a, string f) => a.Select(x => (string)x[f]).ToArray();
    /// <summary>
    /// Single fails when no message or more than one message contains the text, so the text must be
    /// unique to this run.
    /// </summary>
    static string Mail(string text) =>
        Directory.GetFiles(Path.Combine(Api.RunDir, "mail"), "*.eml").Select(File.ReadAllText).Single(m => m.Contains(text));

    [Fact] // categories by name with their position, pages of 6, the important ones by id desc
    public void Categories_front_pages_of_six_and_important()
    {
        Clear("8810");
        for (int i = 1; i <= 7; i++) Cat("881000" + i, "zzCat" + i, i == 1 || i == 3 ? "Yes" : "No");
        // n counts every category, including rows that other data put there, so the seeded rows
        // are located relative to the total.
        int n = Convert.ToInt32(Db.Scalar(S, "select count(*) from CategoryMaster"));
        var all = Api.Get("frontcatfetch");
        // Expects the seven seeded names to be the last seven entries of the list.
        Assert.Equal(Enumerable.Range(1, 7).Select(i => "zzCat" + i), F(all, "name").Skip(n - 7));
        // With n rows in the table, the last entry is expected to carry n + 1 in impcat.
        Assert.Equal((n + 1).ToString(), (string)all.Last()["impcat"]);
        // An offset of n - 7 lands on the first seeded category, and a page holds six. With n =
        // 20, offset 13 returns entries 14 to 19, which are 8810001 to 8810006.
        Assert.Equal(Enumerable.Range(1, 6).Select(i => "881000" + i), F(Api.Get("catlistfetch", ("cnt", n - 7)), "id"));
        // An offset of n - 1 leaves only the last entry, so just the seventh category comes back.
        Assert.Equal(new[] { "8810007" }, F(Api.Get("catlistfetch", ("cnt", n - 1)), "id"));
        // Only categories 1 and 3 were flagged Yes. They come id-descending, and the filter
        // ignores important categories from other data.
        Assert.Equal(new[] { "8810003", "8810001" }, F(Api.Get("impcatfetch"), "id").Where(x => x.StartsWith("8810")));
    }

    [Fact] // the three newest products by pid
    public void Frontprdfetch_lists_the_three_highest_pids()
    {
        Clear("8899");
        // c - 'A' + 1 maps A, B and C to 1, 2 and 3, giving pids 8899001 to 8899003.
        foreach (var c in "ABC") Prd("889900" + (c - 'A' + 1), "Top " + c, "8899000");
        var top = Api.Get("frontprdfetch");
        // The three seeded pids must be the highest in the table for this to hold, and they come
        // highest first.
        Assert.Equal(new[] { "8899003", "8899002", "8899001" }, F(top, "id"));
        Assert.Equal(new[] { "Top C", "Top B", "Top A" }, F(top, "name"));
        Assert.Equal("PC8899003", (string)top[0]["impcat"]);
    }

    [Fact] // category lists page by 6 (all products by 5), the category list by id, counts
    public void Product_lists_page_by_six_and_counts()
    {
        Clear("8812");
        Cat("8812001", "Lamps 8812");
        var names = Enumerable.Range(0, 7).Select(i => "zzLamp " + (char)('A' + i)).ToArray();
        // Seeds seven products, zzLamp A to zzLamp G, with pids 8812100 to 8812106.
        for (int i = 0; i < 7; i++) Prd("881210" + i, names[i], "8812001");
        var p0 = Api.Get("guestprdlistfetch", ("id", "8812001"), ("cnt", 0));
        // Offset 0 returns the first six names.
        Assert.Equal(names.Take(6), F(p0, "name"));
        Assert.Equal("PC8812100", (string)p0[0]["impcat"]);
        // Offset 6 leaves only the seventh product.
        Assert.Equal(new[] { "8812106" }, F(Api.Get("guestprdlistfetch", ("id", "8812001"), ("cnt", 6)), "id"));
        // Called with recnt and no uid, this is expected to return all seven products, each
        // carrying the category name in impcat.
        var rec = Api.Get("regprdlistfetch", ("id", "8812001"), ("recnt", 0));
        Assert.Equal(names, F(rec, "name"));
        Assert.All(F(rec, "impcat"), c => Assert.Equal("Lamps 8812", c));
        // Counts come back as a string in the first element's impcat.
        Assert.Equal("7", (string)Api.Get("productcnt", ("id", "8812001"))[0]["impcat"]);
        int n = Convert.ToInt32(Db.Scalar(S, "select count(*) from Productmaster"));
        Assert.Equal(n.ToString(), (string)Api.Get("allproductcnt")[0]["impcat"]);
        // This list pages by five; starting at n - 7 it is expected to return the first five
        // seeded products.
        Assert.Equal(names.Take(5), F(Api.Get("allguestprdlistfetch", ("cnt", n - 7)), "name"));
    }

    [Fact] // registered prices take off the vendor's category discount, as prddetfetch does; another vendor gets none
    public void Registered_prices_take_off_the_vendor_category_discount()
    {
        Clear("8822");
        Cat("8822001", "Taps 8822"); Cat("8822002", "Sinks 8822");
        Prd("8822101", "Tap", "8822001", "200", "", "pc");
        Prd("8822102", "Tap Pro", "8822001", "150.5", "4", "box");
        Prd("8822103", "Sink", "8822002", "300");
        // Gives vendor 8822900 a 10 percent discount on category 8822001 only.
        Disc("8822900", "8822001", "10");
        Var("8822101", "8822001", "Tap", "", "", "", "", "250", "pc");
        var reg = Api.Get("regprdlistfetch", ("id", "8822001"), ("cnt", 0), ("uid", "8822900"));
        // 200 less 10 percent is 180.00 and 150.5 less 10 percent is 135.45, both with two
        // decimals; Sink is in another category and is not listed.
        Assert.Equal(new[] { "180.00", "135.45" }, F(reg, "mrp"));
        // Tap was seeded with an empty quantity and is expected back as "1".
        Assert.Equal(new[] { "1", "4" }, F(reg, "qty"));
        Assert.Equal(new[] { "pc", "box" }, F(reg, "unit"));
        // Vendor 8822901 has no discount row, so the full prices come back, formatted as 200.00
        // and 150.50.
        Assert.Equal(new[] { "200.00", "150.50" }, F(Api.Get("regprdlistfetch", ("id", "8822001"), ("cnt", 0), ("uid", "8822901")), "mrp"));
        var all = Api.Get("allregprdlistfetch", ("cnt", 0), ("uid", "8822900"));
        // Expected to hold exactly the two products of the discounted category.
        Assert.Equal(new[] { "8822101", "8822102" }, F(all, "id"));
        Assert.Equal(new[] { "180.00", "135.45" }, F(all, "mrp"));
        Assert.Equal("180.00", (string)Api.Get("regproductdet", ("id", "8822101"), ("cid", "8822001"), ("uid", "8822900"))[0]["price"]);
        // Row 1 is the variant: its price of 250 less 10 percent gives 225, shown without decimals
        // and followed by " / " and the unit.
        Assert.Equal("225 / pc", (string)Api.Get("prddetfetch", ("id", "8822101"), ("uid", "8822900"))[1]["price"]);
        Assert.Equal("250 / pc", (string)Api.Get("prddetfetch", ("id", "8822101"), ("uid", "8822901"))[1]["price"]);
    }

    [Fact] // search on product name or category name, regardless of case
    public void Search_matches_name_or_category_regardless_of_case()
    {
        Clear("8813");
        Cat("8813001", "Garden Q8813"); Cat("8813002", "Misc 8813");
        Prd("8813101", "Spade", "8813001", "100"); Prd("8813102", "Rake", "8813001", "40");
        Prd("8813103", "hose q8813", "8813002"); Prd("8813104", "Bucket", "8813002");
        Disc("8813900", "8813001", "5");
        // "Q8813" matches the category "Garden Q8813", which holds Spade and Rake, and the product
        // "hose q8813" despite the case difference, so the count is 3.
        Assert.Equal("3", (string)Api.Get("prdsearchlistcnt", ("crieteria", "Q8813"))[0]["impcat"]);
        // The order ignores case: hose, then Rake, then Spade.
        Assert.Equal(new[] { "hose q8813", "Rake", "Spade" }, F(Api.Get("guestprdsearchlistfetch", ("crieteria", "q8813"), ("cnt", 0)), "name"));
        var reg = Api.Get("prdsearchlistfetch", ("crieteria", "Q8813"), ("cnt", 0), ("uid", "8813900"));
        // The registered search is expected to return only Rake and Spade, with the 5 percent
        // discount taken off: 40 becomes 38.00 and 100 becomes 95.00.
        Assert.Equal(new[] { "Rake", "Spade" }, F(reg, "name"));
        Assert.Equal(new[] { "38.00", "95.00" }, F(reg, "mrp"));
        // Lists matching category names and product names together.
        Assert.Equal(new[] { "Garden Q8813", "hose q8813" }, F(Api.Get("searchlistfetch", ("crieteria", "q8813")), "name"));
    }

    [Fact] // variant flags and rows of prddetfetch; details list exactly the images the server has
    public void Product_details_variant_flags_and_images()
    {
        Clear("8814");
        Cat("8814001", "Fasteners 8814");
        Prd("8814101", "Bolt", "8814001", "120", "3", "box", "GST 12%", "Hex bolt");
        Prd("8814102", "Nut", "8814001", "5", "1", "pc", "Select GST status");
        Var("8814101", "8814001", "Bolt", "M6", "", "zinc", "", "50", "pc");
        // Both variant rows carry the name Bolt although their ids differ, and both are expected
        // under product 8814101.
        Var("8814102", "8814001", "Bolt", "M8", "", "", "", "", "");
        var dir = Path.Combine(Api.RunDir, "files/images/Product/8814101");
        // The image folder is rebuilt so that it holds exactly 1.jpg and 2.jpg.
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "1.jpg"), "1"); File.WriteAllText(Path.Combine(dir, "2.jpg"), "2");
        var d = Api.Get("prddetfetch", ("id", "8814101"), ("uid", "8814999"));
        // Row 0 is a header: id holds the product code and name holds the GST text. Each flag is
        // True when some variant has that field filled: size (M6, M8) and finish (zinc) yes; metal
        // and qty no; price yes (50).
        Assert.Equal(new[] { "PC8814101", "GST 12%", "True", "False", "True", "False", "True" },
            new[] { "id", "name", "size", "metal", "finish", "qty", "price" }.Select(f => (string)d[0][f]));
        Assert.Equal(new[] { "M6", "M8" }, F(d.Skip(1), "size"));
        Assert.Equal(new[] { "zinc", "" }, F(d.Skip(1), "finish"));
        // A filled price is shown with its unit, for example "50 / pc"; an empty price shows as
        // "0".
        Assert.Equal(new[] { "50 / pc", "0" }, F(d.Skip(1), "price"));
        var nut = Api.Get("prddetfetch", ("id", "8814102"), ("uid", "8814999"));
        // Nut has no variants, so only the header comes back, with all flags False, and its
        // "Select GST status" text appears as an empty name.
        Assert.Equal(new[] { "", "False", "False", "False", "False", "False" },
            new[] { "name", "size", "metal", "finish", "qty", "price" }.Select(f => (string)nut.Single()[f]));
        var urls = new[] { Img + "images/Product/8814101/1.jpg", Img + "images/Product/8814101/2.jpg" };
        var g = Api.Get("guestproductdet", ("id", "8814101"), ("cid", "8814001"));
        // A guest sees a price of 0.00, and unit combines quantity and unit as "3 box".
        Assert.Equal(new[] { "Bolt", "PC8814101", "0.00", "3 box", "Hex bolt" },
            new[] { "name", "id", "price", "unit", "description" }.Select(f => (string)g[0][f]));
        Assert.Equal(urls, F(g.Skip(1), "imgurl"));
        var r = Api.Get("regproductdet", ("id", "8814101"), ("cid", "8814001"), ("uid", "8814999"));
        // Vendor 8814999 has no discount row, so the registered view shows the full 120.00 and the
        // quantity 3.
        Assert.Equal(new[] { "120.00", "3" }, new[] { (string)r[0]["price"], (string)r[0]["qty"] });
        Assert.Equal(urls, F(r.Skip(1), "imgurl"));
    }

    [Fact] // exactly the banners the image server has
    public void Banfetch_lists_the_banners_on_the_server()
    {
        var dir = Path.Combine(Api.RunDir, "files/images/Banner");
        Directory.CreateDirectory(dir);
        // Keeps the current banner files with their bytes so the finally block can restore them.
        var saved = Directory.GetFiles(dir).ToDictionary(f => f, File.ReadAllBytes);
        try
        {
            foreach (var f in saved.Keys) File.Delete(f);
            File.WriteAllText(Path.Combine(dir, "2.jpg"), "b"); File.WriteAllText(Path.Combine(dir, "5.jpg"), "b");
            // Expects one URL per file present, in file-name order.
            Assert.Equal(new[] { Img + "images/Banner/2.jpg", Img + "images/Banner/5.jpg" }, F(Api.Get("banfetch"), "imgurl"));
        }
        finally
        {
            // Removes the test files, then writes back every saved original.
            foreach (var f in Directory.GetFiles(dir)) File.Delete(f);
            foreach (var kv in saved) File.WriteAllBytes(kv.Key, kv.Value);
        }
    }

    [Fact] // reguser stores 'Otp Pending' and the username, mails the OTP; otpchk confirms it once; the mobile is then refused
    public void Reguser_mails_otp_otpchk_confirms_once_and_mobile_is_then_refused()
    {
        const string mob = "8816000001";
        // The mobile number is fixed, so its earlier row is removed; otherwise the first
        // registration would already be refused.
        Sql("delete from vendor_Master where mobileno=@p0", mob);
        var to = "st" + Tag + "@shop.example";
        var r = Api.Get("reguser", ("nm", "Meera"), ("mobno", mob), ("email", to), ("fulladd", "12 MG Road"), ("unm", "meera" + Tag), ("pwd", "pw1"))[0];
        // "Sucess" is the exact text the server returns.
        Assert.Equal("Sucess", (string)r["name"]);
        var vid = (string)r["id"];
        Assert.Equal("meera" + Tag, Db.Scalar(S, "select unm from vendor_Master where vid=@p0", vid));
        // Reads the status only when the id, mobile number and name all match the registration.
        object Stat() => Db.Scalar(S, "select stat from vendor_Master where vid=@p0 and mobileno=@p1 and vname=@p2", vid, mob, "Meera");
        Assert.Equal("Otp Pending", Stat());
        var eml = Mail("To: " + to);
        Assert.Contains("Subject: Northwind Store - Otp For Registration", eml);
        // Captures the token that follows "App is" in the mail body.
        var otp = Regex.Match(eml, @"App is (\S+)").Groups[1].Value;
        Assert.Matches("^[0-9]{6}$", otp);
        Assert.Equal(Db.Scalar(S, "select otp from otp_master where uid=@p0", vid), otp);
        // Adds one modulo a million and pads to six digits, so the result always differs from the
        // OTP and stays six digits; 999999 becomes 000000.
        var wrong = ((int.Parse(otp) + 1) % 1000000).ToString("000000");
        Assert.Equal("false", (string)Api.Get("otpchk", ("uid", vid), ("otp", wrong))[0]["id"]);
        Assert.Equal("Otp Pending", Stat());
        Assert.Equal("true", (string)Api.Get("otpchk", ("uid", vid), ("otp", otp))[0]["id"]);
        // A correct OTP moves the status from Otp Pending to Pending.
        Assert.Equal("Pending", Stat());
        // The same OTP is refused a second time.
        Assert.Equal("false", (string)Api.Get("otpchk", ("uid", vid), ("otp", otp))[0]["id"]);
        var again = Api.Get("reguser", ("nm", "Other"), ("mobno", mob), ("email", "x" + to), ("fulladd", "x"), ("unm", "other"), ("pwd", "p"))[0];
        Assert.Equal("Mobile Number Allready Registered", (string)again["name"]);
        // The refused registration must not add a second row.
        Assert.Equal(1, Convert.ToInt32(Db.Scalar(S, "select count(*) from vendor_Master where mobileno=@p0", mob)));
    }

    [Fact] // a failure is answered as one, with a plain text: an OTP mail that can't be sent, a failing query
    public void Failures_are_answered_with_a_plain_error()
    {
        const string mob = "8816000003";
        Sql("delete from vendor_Master where mobileno=@p0", mob);
        // An address with no @ cannot be mailed, so the registration is expected to answer with id
        // 3 and the error text.
        var r = Api.Get("reguser", ("nm", "Chitra"), ("mobno", mob), ("email", "chitra-at-shop.example"), ("fulladd", "3 Hill Rd"), ("unm", "c" + Tag), ("pwd", "pw3"))[0];
        Assert.Equal("3 Error: the request failed", r["id"] + " " + r["name"]);
        // A negative cnt is expected to make the query fail; the reply is then a single element
        // that carries the error.
        Assert.Equal("Error: the request failed", (string)Api.Get("guestprdlistfetch", ("id", "8812001"), ("cnt", -1)).Single()["name"]);
    }

    [Fact] // the business enquiry is mailed with the fields given, HTML-encoded
    public void Benq_mails_the_enquiry()
    {
        // The tag makes the subject unique, so Mail finds exactly this message.
        var nm = "Kiran" + Tag;
        Api.Get("benq", ("nm", nm), ("mobno", "9812345678"), ("email", "kiran@biz.example"), ("fulladd", "4 & 5 Park St"), ("msg", "Need 40 hinges, < 50"), ("gstno", "27ABCDE1234F1Z5"));
        var eml = Mail("Subject: Business Enquiery From " + nm);
        Assert.Contains("To: enquiry@store.example", eml);
        // The & and < in the input must appear encoded as &amp; and &lt;.
        Assert.Contains("<b>Name :</b> " + nm + "<br/><b>Mobile : </b>9812345678<br/><b>Email : </b> kiran@biz.example<br/><b>Address : </b> 4 &amp; 5 Park St" +
            "<br/><b>Message : </b> Need 40 hinges, &lt; 50<br/><b>Gst No. : </b>27ABCDE1234F1Z5", eml);
    }

    [Fact] // a vendor's orders with totals, and one order's lines
    public void Getorder_totals_and_orddet_lines()
    {
        Clear("8818");
        Prd("8818101", "Hinge 8818", "8818000"); Prd("8818102", "Latch 8818", "8818000");
        void O(string oid, string ono, DateTime dt, string pid, string qty, string price, string amt, string stat) =>
            Sql("insert into order_master values(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8)", oid, ono, "8818900", dt, pid, qty, price, amt, stat);
        // Two rows share order 8818001, so that order's total is 200 + 50.5 = 250.5.
        O("8818001", "41", new DateTime(2024, 5, 6), "8818101", "2", "100", "200", "Placed");
        O("8818001", "41", new DateTime(2024, 5, 6), "8818102", "1", "50.5", "50.5", "Placed");
        O("8818002", "42", new DateTime(2024, 6, 7), "8818101", "1", "80", "80", "Done");
        var o = Api.Get("getorder", ("uid", "8818900"));
        Assert.Equal(new[] { "8818001", "8818002" }, F(o, "id"));
        // Dates are formatted day-month-year.
        Assert.Equal(new[] { "06-05-2024", "07-06-2024" }, F(o, "name"));
        Assert.Equal(new[] { "250.5", "80" }, F(o, "mrp"));
        Assert.Equal(new[] { "Placed", "Done" }, F(o, "impcat"));
        // Sorting by pid keeps the assertions independent of the order the lines come back in.
        var d = Api.Get("orddet", ("ono", "8818001")).OrderBy(x => (string)x["pid"]);
        Assert.Equal(new[] { "Hinge 8818", "Latch 8818" }, F(d, "name"));
        // For each line, id holds the amount, mrp the unit price and impcat the quantity.
        Assert.Equal(new[] { "200", "50.5" }, F(d, "id"));
        Assert.Equal(new[] { "100", "50.5" }, F(d, "mrp"));
        Assert.Equal(new[] { "2", "1" }, F(d, "impcat"));
    }

    [Fact] // vendor profile read and updated
    public void Vendordet_and_updateuser()
    {
        Clear("8819");
        // A positional insert, with empty strings placed in the sixth and ninth columns.
        Sql("insert into vendor_Master values(@p0,@p1,@p2,@p3,@p4,'',@p5,@p6,'',@p7)", "8819001", "Arun", "arun@v.example", "9800019001", "Old Lane 1", "9800019001", "pw", "Pending");
        var v = Api.Get("vendordet", ("vid", "8819001")).Single();
        // In this shape, id carries the mobile number, impcat the address and mrp the email.
        Assert.Equal(new[] { "Arun", "9800019001", "Old Lane 1", "arun@v.example" }, new[] { "name", "id", "impcat", "mrp" }.Select(f => (string)v[f]));
        Assert.Equal("1", (string)Api.Get("updateuser", ("nm", "Arun K"), ("fulladd", "New Road 9"), ("uid", "8819001"))[0]["id"]);
        v = Api.Get("vendordet", ("vid", "8819001")).Single();
        Assert.Equal(new[] { "Arun K", "New Road 9" }, new[] { (string)v["name"], (string)v["impcat"] });
    }

    [Fact] // tokeninsert keeps one token per user; tokeninsert1 stores a token without a user
    public void Tokeninsert_replaces_the_users_token()
    {
        const string uid = "8820900";
        // The uid is fixed, and a second insert for the same uid must leave just one row holding
        // the newer token.
        Api.Get("tokeninsert", ("token", "old" + Tag), ("uid", uid));
        Api.Get("tokeninsert", ("token", "new" + Tag), ("uid", uid));
        Assert.Equal(1, Convert.ToInt32(Db.Scalar(S, "select count(*) from token_master where uid=@p0", uid)));
        Assert.Equal("new" + Tag, Db.Scalar(S, "select token from token_master where uid=@p0", uid));
        Api.Get("tokeninsert1", ("token", "anon" + Tag));
        // The anonymous token is stored with an empty uid, not a NULL one.
        Assert.Equal("", Db.Scalar(S, "select uid from token_master where token=@p0", "anon" + Tag));
    }
}
