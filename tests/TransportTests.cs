/*
 * Exercises the transport endpoints on the quareto catalog. Each test makes its own user id with U
 * and its own trip number with T, so tests need no cleanup and do not share rows. Trip and Del
 * derive fields from the stop number: stop 1 gives Up1, Addr1, quantity 11 and freight 5001.
 * Responses come back as col1, col2 and so on, and Max predicts the next ledger number the server
 * will assign.
 */
using Newtonsoft.Json.Linq;
using Xunit;

// The transport app (quareto).
public class TransportTests
{
    const string Q = "quareto";
    /// <summary>
    /// "tr" plus the first ten hex digits of a new GUID.
    /// </summary>
    static string U() => "tr" + Guid.NewGuid().ToString("N")[..10];
    /// <summary>
    /// The upper bound is exclusive, so trip numbers are nine or ten digits.
    /// </summary>
    static string T() => Random.Shared.Next(100000000, 2000000000).ToString();
    static DateTime D(string s) => DateTime.Parse(s);
    static object S(string sql, params object[] v) => Db.Scalar(Q, sql, v);
    /// <summary>
    /// Converting to int orders the numbers numerically, so "10" ranks above "9".
    /// </summary>
    static int Max() => Convert.ToInt32(S("SELECT max(Convert(int,t_no)) FROM ledger"));
    /// <summary>
    /// The vehicle number is "GJ5-" plus the trip number, and PA_no holds the user id.
    /// </summary>
    static void Trip(string tno, string srno, string uid, string stat) =>
        Db.Exec(Q, "insert into Vehicle_Tripmaster(tno,srno,tripfrm,up,uadd,qty,punit,frght,advance,vno,PA_no,stat) values(@p0,@p1,'Surat','Up'+@p1,'Addr'+@p1,'1'+@p1,'Bag','500'+@p1,'50',@p3,@p2,@p4)", tno, srno, uid, "GJ5-" + tno, stat);
    static void Del(string tno, string srno, string uid, string frght, string dt) =>
        Db.Exec(Q, "insert into Vehicle_delmaster values(@p0,@p1,@p2,'Up'+@p1,'Addr'+@p1,'GJ5','1'+@p1,@p3,'',@p4,'10:00:00')", tno, srno, uid, frght, D(dt));
    static void Led(string uid, string tno, string dt, string dr, string cr, string vtype, string descr) =>
        Db.Exec(Q, "insert into ledger values(@p0,@p1,@p2,@p3,@p4,@p5,@p6,'')", tno, D(dt), uid, descr, dr, cr, vtype);
    /// <summary>
    /// Post wraps this object in an array, so the body is [{col1…col8}], where col8 is the paid
    /// freight.
    /// </summary>
    static JToken Deliver(string tno, string srno, string uid, string paid) =>
        Api.Post("deliveryinsert", new { col1 = tno, col2 = srno, col3 = uid, col4 = "Up" + srno, col5 = "Addr" + srno, col6 = "GJ5-" + tno, col7 = "1" + srno, col8 = paid });

    [Fact]
    public void Login_answers_True_with_user_or_False()
    {
        var unm = U();
        Db.Exec(Q, "insert into user_master values(@p0,@p1,'pw1','1','Driver',@p2)", unm + "id", unm, "Ramesh " + unm);
        var ok = Api.Get("logindata", ("unm", unm), ("pwd", "pw1"))[0];
        // On success, name is "True", id holds the user id, impcat the full name and mrp the role.
        Assert.Equal(new[] { "True", unm + "id", "Ramesh " + unm, "Driver" }, new[] { (string)ok["name"], (string)ok["id"], (string)ok["impcat"], (string)ok["mrp"] });
        Assert.Equal("False", (string)Api.Get("logindata", ("unm", unm), ("pwd", "pw2"))[0]["name"]);
    }

    [Fact]
    public void Pendingtrip_lists_pending_stops_in_order()
    {
        var uid = U(); var t = T();
        // Stops are inserted out of order; the Confirmed stop must not be listed.
        Trip(t, "2", uid, "Pending"); Trip(t, "1", uid, "Pending"); Trip(t, "3", uid, "Confirmed");
        var r = Api.Get("mypendingtrip", ("uid", uid));
        Assert.Equal(new[] { "1", "2" }, r.Select(x => (string)x["col2"]));
        // Checks col1 to col8, leaving out col2 (the stop number): trip, up, address, quantity
        // with unit ("11 Bag"), freight 5001, advance 50 and vehicle.
        Assert.Equal(new[] { t, "Up1", "Addr1", "11 Bag", "5001", "50", "GJ5-" + t }, Enumerable.Range(1, 8).Where(i => i != 2).Select(i => (string)r[0]["col" + i]));
    }

    [Fact]
    public void Completedtrip_lists_deliveries_in_range_by_date()
    {
        var uid = U(); var t = T();
        Del(t, "1", uid, "300", "2023-03-10"); Del(t, "2", uid, "x", "2023-03-05"); Del(t, "3", uid, "9", "2023-04-01");
        var r = Api.Get("mycompletedtrip", ("uid", uid), ("frdt", "2023-03-01"), ("todt", "2023-03-31"));
        // April's stop falls outside the range, and the rest come by date, so stop 2 (5 March)
        // comes first. Dates are shown as dd-MM-yy, and the non-numeric freight "x" shows as 0.
        Assert.Equal(new[] { "2|12|05-03-23|0", "1|11|10-03-23|300" }, r.Select(x => $"{x["col2"]}|{x["col4"]}|{x["col5"]}|{x["col6"]}"));
    }

    [Fact]
    public void Delinfo_joins_delivery_with_its_trip()
    {
        var uid = U(); var t = T();
        Trip(t, "1", uid, "Confirmed"); Del(t, "1", uid, "450", "2023-03-10");
        var r = Api.Get("delinfo", ("uid", uid), ("tno", t), ("srno", "1"));
        // GJ5 comes from the delivery row and Surat from the trip; col9 is the delivered freight
        // of 450, separate from the trip freight 5001 in col7.
        Assert.Equal(new[] { t, "1", "GJ5", "Surat", "Up1", "Addr1", "5001", "50", "450", "11" }, Enumerable.Range(1, 10).Select(i => (string)r.Single()["col" + i]));
    }

    [Fact]
    public void Ledgerstmt_gives_opening_balance_then_entries_in_date_order()
    {
        var uid = U();
        Led(uid, "1", "2023-01-05", "100", null, "Adv", "a"); Led(uid, "2", "2023-01-20", null, "30", "Diesel", "b");
        Led(uid, "4", "2023-02-10", null, "140", "Toll", "c"); Led(uid, "3", "2023-02-03", "25", null, "", "d");
        Led(uid, "5", "2023-03-01", "7", null, "Adv", "e");
        var r = Api.Get("ledgerstmt", ("uid", uid), ("frdt", "2023-02-01"), ("todt", "2023-02-28"));
        // Entries before 1 February give a debit of 100 and a credit of 30, so the opening is 70
        // on the debit side. February entries follow date order, not t_no order, and a type is put
        // before the description only where one is shown ("Toll - c").
        Assert.Equal(new[] { "&nbsp;|Opening Balance|70|", "03-02-23|d|25|", "10-02-23|Toll - c||140" }, r.Select(x => $"{x["col1"]}|{x["col2"]}|{x["col3"]}|{x["col4"]}"));
        var o = Api.Get("ledgerstmt", ("uid", uid), ("frdt", "2023-03-01"), ("todt", "2023-03-01"))[0];
        // The opening for 1 March is 100 - 30 + 25 - 140 = -45, shown as 45 in the credit column.
        Assert.Equal(new[] { "", "45" }, new[] { (string)o["col3"], (string)o["col4"] });
    }

    [Fact]
    public void Acccatdetails_lists_distinct_categories()
    {
        var c = U();
        // The same category is inserted twice but must be listed once.
        for (int i = 0; i < 2; i++) Db.Exec(Q, "insert into accat_master values(@p0)", c);
        Assert.Single(Api.Get("acccatdetails"), x => (string)x["col1"] == c);
    }

    [Fact]
    public void Deliveryinsert_confirms_stop_completes_trip_and_books_paid_freight()
    {
        var uid = U(); var t = T();
        Trip(t, "1", uid, "Pending");
        // The number is predicted before the call. The assembly turns off parallel tests, so no
        // other test writes to the ledger in between.
        var n = Max() + 1;
        Assert.Equal("Ok", (string)Deliver(t, "1", uid, "1200"));
        Assert.Equal("Confirmed", S("select stat from Vehicle_Tripmaster where tno=@p0", t));
        // The only stop was delivered, so the trip is completed once.
        Assert.Equal(1L, Convert.ToInt64(S("select count(*) from vehicle_compmaster where tno=@p0", t)));
        Assert.Equal(n.ToString(), S("select ltno from Vehicle_delmaster where tno=@p0", t));
        // The paid freight is booked as a debit under the new ledger number, and that number is
        // also stored on the delivery as ltno.
        Assert.Equal("Trip Freight Vno. GJ5-" + t + "|1200|Adv", S("select description+'|'+dr_amt+'|'+vtype from ledger where t_no=@p0 and pa_no=@p1", n.ToString(), uid));
    }

    [Fact]
    public void Deliveryinsert_completes_trip_only_after_last_stop_and_books_nothing_unpaid()
    {
        var uid = U(); var t = T();
        Trip(t, "1", uid, "Pending"); Trip(t, "2", uid, "Pending");
        Assert.Equal("Ok", (string)Deliver(t, "1", uid, "0"));
        Assert.Equal(0L, Convert.ToInt64(S("select count(*) from vehicle_compmaster where tno=@p0", t)));
        // A paid amount of 0 books nothing, and the delivery's ltno stays empty.
        Assert.Equal("", S("select ltno from Vehicle_delmaster where tno=@p0", t));
        Assert.Equal(0L, Convert.ToInt64(S("select count(*) from ledger where pa_no=@p0", uid)));
        // Only stop 2 is still pending, so the trip is not yet complete.
        Assert.Equal("2", (string)Api.Get("mypendingtrip", ("uid", uid)).Single()["col2"]);
        // An empty paid amount is accepted, and the last stop completes the trip.
        Assert.Equal("Ok", (string)Deliver(t, "2", uid, ""));
        Assert.Equal(1L, Convert.ToInt64(S("select count(*) from vehicle_compmaster where tno=@p0", t)));
    }

    [Fact]
    public void Kharcha_credits_and_jama_debits_under_new_ledger_numbers()
    {
        var uid = U();
        var k = Api.Get("kharchainsert", ("uid", uid), ("vtype", "Diesel"), ("amt", "300"), ("descriptn", "fuel"))[0];
        // The returned col2 is the ledger number just used, which is now the maximum.
        Assert.Equal(new[] { "Ok", Max().ToString() }, new[] { (string)k["col1"], (string)k["col2"] });
        var j = Api.Get("jamainsert", ("uid", uid), ("vtype", "Adv"), ("amt", "500"), ("descriptn", "cash"))[0];
        // The next entry takes the following number.
        Assert.Equal((int.Parse((string)k["col2"]) + 1).ToString(), (string)j["col2"]);
        var r = Api.Get("ledgerstmt", ("uid", uid), ("frdt", "2000-01-01"), ("todt", "2100-01-01"));
        // Skip(1) drops the opening-balance row. The expense shows as a credit prefixed with its
        // type, and the receipt as a debit.
        Assert.Equal(new[] { "Diesel - fuel||300", "cash|500|" }, r.Skip(1).Select(x => $"{x["col2"]}|{x["col3"]}|{x["col4"]}"));
    }

    [Fact]
    public void Kharcha_and_jama_store_empty_description_and_type_as_null()
    {
        var uid = U();
        var k = (string)Api.Get("kharchainsert", ("uid", uid), ("vtype", ""), ("amt", "10"), ("descriptn", ""))[0]["col2"];
        var j = (string)Api.Get("jamainsert", ("uid", uid), ("vtype", ""), ("amt", "20"), ("descriptn", ""))[0]["col2"];
        // Empty type and description are stored as NULL, and so is the amount column the entry
        // does not use.
        Assert.Equal(1L, Convert.ToInt64(S("select count(*) from ledger where pa_no=@p0 and t_no=@p1 and cr_amt='10' and dr_amt is null and description is null and vtype is null", uid, k)));
        Assert.Equal(1L, Convert.ToInt64(S("select count(*) from ledger where pa_no=@p0 and t_no=@p1 and dr_amt='20' and cr_amt is null and description is null and vtype is null", uid, j)));
    }

    [Fact]
    public void Transimgadd_copies_the_stored_image_to_the_ftp_server()
    {
        var t = T();
        // 5000 bytes of fixed non-text content, so the copy can be compared byte for byte.
        var img = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7 % 256)).ToArray();
        // The server is expected to read ttimg plus the trip number from files/storage and write
        // it as <tno>.jpg in the Transaction folder.
        File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(Api.RunDir, "files/storage")).FullName, "ttimg" + t + ".jpg"), img);
        var dir = Path.Combine(Api.RunDir, "ftp/TULSITRADING/assets/Transaction");
        Assert.Equal("Ok", (string)Api.Get("transimgadd", ("tno", t))[0]["col1"]);
        Assert.Equal(img, File.ReadAllBytes(Path.Combine(dir, t + ".jpg")));
    }

    [Fact] // a stop sent without up, address and vehicle number is still recorded, with them empty
    public void Deliveryinsert_records_a_stop_sent_without_up_address_and_vehicle()
    {
        var uid = U(); var t = T();
        Trip(t, "1", uid, "Pending");
        // The omitted col4 to col6 are simply absent from the JSON body.
        Assert.Equal("Ok", (string)Api.Post("deliveryinsert", new { col1 = t, col2 = "1", col3 = uid, col7 = "11", col8 = "0" }));
        Assert.Equal(1L, Convert.ToInt64(S("select count(*) from Vehicle_delmaster where tno=@p0 and up='' and uadd='' and vno=''", t)));
        Assert.Equal("Confirmed", S("select stat from Vehicle_Tripmaster where tno=@p0", t));
    }
}
