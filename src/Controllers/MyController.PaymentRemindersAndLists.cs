/*
 * These HTTP GET actions read bills and payments for one company (compid) from the database behind
 * the "Brokers" connection string and return them as Orderdet or Del_Details lists. The three
 * reminder-style actions share one pattern. A data adapter first loads candidate item_ledger rows.
 * Then, for each row, one reusable SqlCommand runs lookups for the amount paid, the deductions and
 * a discount band keyed on how many days old the bill is, and the results are folded into one
 * output object. The two list actions only filter payment_register by a date range. Any exception
 * that escapes adds one entry carrying Fault(ex) after the rows already built.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Web.Http;
using WebApplication2.Models;

namespace WebApplication2.Controllers
{
    public partial class MyController : ApiController
    {
       /// <summary>
       /// Returns one Orderdet per distinct item_ledger row whose tno equals oid, enriched with the
       /// item name, the brand, the total paid, the deductions and a discount percentage chosen by
       /// the bill's age in days.
       /// </summary>
       [HttpGet]
        public IEnumerable<Orderdet> delpendingpaymentdetfetch(string compid,string oid)
        {
            List<Orderdet> query = new List<Orderdet>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection conn = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;
                conn.Open();

                // Style 103 makes SQL Server read billdt text as dd/mm/yyyy, and Convert(int,tno)
                // makes the ordering numeric rather than textual.
                da = new SqlDataAdapter("Select distinct Convert(int,tno) as tno ,Convert(datetime,billdt,103) as billdt, billno,ono,netamt,pno,cr_qty, weight, bhada, bhadatype  from item_ledger where  tno=@oid and compid=@compid  order by Convert(int,tno)", conn);
                da.SelectCommand.Parameters.AddWithValue("@oid", oid ?? "");
                da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                da.Fill(ds, "tab");
                // The parameters are added once with placeholder values, so the loop can overwrite
                // them by name; each lookup below only swaps CommandText on the same command.
                cmd.Parameters.AddWithValue("@compid", compid ?? "");
                cmd.Parameters.AddWithValue("@pno", "");
                cmd.Parameters.AddWithValue("@ono", "");
                cmd.Parameters.AddWithValue("@tno", "");
                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {
                    cmd.Parameters["@pno"].Value = dr["pno"].ToString();
                    cmd.Parameters["@ono"].Value = dr["ono"].ToString();
                    cmd.Parameters["@tno"].Value = dr["tno"].ToString();

                    string item = "";
                    try
                    {
                        cmd.CommandText = "select pname+' '+ptype from itemmaster where pno=@pno and compid=@compid";
                        // When itemmaster has no row, ExecuteScalar returns null, the ToString
                        // call throws, and the empty catch leaves item as "".
                        item = cmd.ExecuteScalar().ToString();
                    }
                    catch { }

                    string brand = "";
                    try
                    {
                        cmd.CommandText = "SELECT brand FROM sale_register where tno=@ono  and compid=@compid";
                        brand = cmd.ExecuteScalar().ToString();
                    }
                    catch { }

                    double tpaid = 0;
                    try
                    {
                        cmd.CommandText = "SELECT SUM(Convert(float,AMOUNT))  FROM payment_register WHERE iTNO=@tno  and compid=@compid and vno=@ono";
                        tpaid = Convert.ToDouble(cmd.ExecuteScalar());
                    }
                    catch { }

                    double pprice = 0;
                    try
                    {
                        // The deduction adds the sums of vatav, freight and otherdisc, so 10, 5
                        // and 2 give 17. If any one sum is NULL, the whole expression is NULL and
                        // pprice falls back to 0.
                        cmd.CommandText = "SELECT (SUM(Convert(float,vatav))+SUM(Convert(float,freight))+SUM(Convert(float,otherdisc)) ) as deduction FROM payment_register WHERE iTNO=@tno  and compid=@compid and vno=@ono";
                        pprice = Convert.ToDouble(cmd.ExecuteScalar());
                    }
                    catch { }

                    // The zone is looked up again for every row, so "now" is India Standard Time
                    // whatever the server's own zone.
                    TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
                    DateTime localServerTime = System.TimeZoneInfo.ConvertTime(System.DateTime.Now, INDIAN_ZONE);

                    // Formatting as MM-dd-yyyy and parsing back with the invariant culture drops
                    // the time of day. billtime starts equal to nowtime, so a billdt that cannot
                    // be converted gives 0 days.
                    DateTime billtime = Convert.ToDateTime(localServerTime.ToString("MM-dd-yyyy"), CultureInfo.InvariantCulture);
                    DateTime nowtime = Convert.ToDateTime(localServerTime.ToString("MM-dd-yyyy"), CultureInfo.InvariantCulture);
                    try
                    {
                        billtime = Convert.ToDateTime(Convert.ToDateTime(dr["billdt"].ToString()).ToString("MM-dd-yyyy"), CultureInfo.InvariantCulture);
                    }
                    catch { }
                    // Both values are midnights, so the span is whole days: a bill 14 days old
                    // gives t of 14.00:00:00 and days of 14.
                    TimeSpan t = (nowtime) - (billtime);
                    int days = t.Days;


                    double discper = 0;
                    try
                    {
                        // days is spliced into the SQL as an integer and matched against a
                        // frday..today band for this pno. With days of 14, a band from 11 to 20
                        // would supply the disc value. No matching band leaves discper at 0.
                        cmd.CommandText = "select disc from disc_master where Convert(float,frday)<=" + days + "   and Convert(float,today)>=" + days + " and pno=@pno  and compid=@compid";
                        discper = Convert.ToDouble(cmd.ExecuteScalar());
                    }
                    catch { }

                    // The det conversion of billdt sits outside any per-row try, so a value that
                    // cannot be converted here ends the whole loop through the outer catch. Days
                    // go to pbc, the TimeSpan text to pbkg, the discount to sbc and the deductions
                    // to price.
                    query.Add(new Orderdet() { oid = dr["billno"].ToString(), det = Convert.ToDateTime(dr["billdt"].ToString()).ToString("dd-MM-yyyy"), qty = dr["cr_qty"].ToString(), wt = dr["weight"].ToString(), PNM = item, brand = brand, amt = dr["netamt"].ToString(), ppaid = tpaid.ToString(), spaid = dr["bhada"].ToString(), SPANM = dr["bhadatype"].ToString(), SPANO = dr["tno"].ToString(), sbc = discper.ToString(), pbc = days.ToString(), sbkg = nowtime.ToString(), pbkg = t.ToString(), price = pprice.ToString() });
                }

                conn.Close();
            }
            catch (Exception ex) { query.Add(new Orderdet() { oid = Fault(ex) }); }
            finally
            {
                // This runs on success and on failure; closing an already closed SqlConnection has
                // no effect, so the earlier Close does not conflict with it.
                conn.Close();
            }
            // The list holds the rows built so far, followed by the Fault entry if an exception
            // escaped.
            return query.ToList();
        }
        

        /// <summary>
        /// Lists every bill for compid that has no bill_payment entry, restricted to purchasers
        /// whose GST_APPLICABLE text contains area, using the same paid, deduction and age-based
        /// discount lookups as above.
        /// </summary>
        [HttpGet]
        public IEnumerable<Orderdet> paymentreminder(string compid,string area)
        {
            List<Orderdet> query = new List<Orderdet>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection conn = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;
                conn.Open();

                string seller = "(SELECT PA_NAME FROM party_master where PA_NO=il.sid and compid=@compid)";
                string purchaser = "(SELECT PA_NAME FROM party_master where PA_NO=il.pid and compid=@compid)";
                // The seller and purchaser names come from correlated subqueries on party_master
                // by sid and pid. An empty area turns the LIKE pattern into '%%', which matches
                // any non-null GST_APPLICABLE. Only rows with dr_qty null and a numeric cr_qty are
                // kept.
                da = new SqlDataAdapter("Select distinct Convert(int,il.tno) as tno ,Convert(datetime,il.billdt,103) as billdt, il.billno, il.ono, il.netamt, il.pno, (" + seller  +") as Seller,("+ purchaser +") as Purchaser,  il.bhada, il.bhadatype, il.vno  from item_ledger il where   il.compid=@compid  and il.pid in(select PA_NO from party_master where GST_APPLICABLE like '%' + @area + '%' ) and il.tno NOT IN(select TNO from bill_payment where ono=il.ono) and dr_qty is null and ISNUMeric(cr_qty)=1  order by Convert(int,il.tno)", conn);
                da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                da.SelectCommand.Parameters.AddWithValue("@area", area ?? "");
                da.Fill(ds, "tab");
                cmd.Parameters.AddWithValue("@compid", compid ?? "");
                cmd.Parameters.AddWithValue("@pno", "");
                cmd.Parameters.AddWithValue("@ono", "");
                cmd.Parameters.AddWithValue("@tno", "");
                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {
                    // Only tno, ono and pno change per row; @compid keeps the value set before the
                    // loop.
                    cmd.Parameters["@pno"].Value = dr["pno"].ToString();
                    cmd.Parameters["@ono"].Value = dr["ono"].ToString();
                    cmd.Parameters["@tno"].Value = dr["tno"].ToString();

                    double tpaid = 0;
                    try
                    {
                        cmd.CommandText = "SELECT SUM(Convert(float,AMOUNT))  FROM payment_register WHERE iTNO=@tno  and compid=@compid and vno=@ono";
                        tpaid = Convert.ToDouble(cmd.ExecuteScalar());
                    }
                    catch { }

                    double pprice = 0;
                    try
                    {
                        cmd.CommandText = "SELECT (SUM(Convert(float,vatav))+SUM(Convert(float,freight))+SUM(Convert(float,otherdisc)) ) as deduction FROM payment_register WHERE iTNO=@tno  and compid=@compid and vno=@ono";
                        pprice = Convert.ToDouble(cmd.ExecuteScalar());
                    }
                    catch { }

                    TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
                    DateTime localServerTime = System.TimeZoneInfo.ConvertTime(System.DateTime.Now, INDIAN_ZONE);
                    // tt is only used to seed billtime with today's date, so an unconvertible
                    // billdt again yields 0 days.
                    string tt = localServerTime.ToString("MM-dd-yyyy");

                    DateTime billtime = Convert.ToDateTime(tt, CultureInfo.InvariantCulture);
                    DateTime nowtime = Convert.ToDateTime(localServerTime.ToString("MM-dd-yyyy"), CultureInfo.InvariantCulture);
                    try
                    {
                        billtime = Convert.ToDateTime(Convert.ToDateTime(dr["billdt"].ToString()).ToString("MM-dd-yyyy"), CultureInfo.InvariantCulture);
                    }
                    catch { }
                    TimeSpan t = (nowtime) - (billtime);
                    int days = t.Days;


                    double discper = 0;
                    try
                    {
                        cmd.CommandText = "select disc from disc_master where Convert(float,frday)<=" + days + "   and Convert(float,today)>=" + days + " and pno=@pno  and compid=@compid";
                        discper = Convert.ToDouble(cmd.ExecuteScalar());
                    }
                    catch { }

                    // Compared with the single-bill fetch, this entry carries the seller name in
                    // SPANM, the purchaser name in PPANM and vno in PPANO, and leaves out the
                    // item, brand, quantity, weight and bhada fields.
                    query.Add(new Orderdet()
                    {
                        oid = dr["billno"].ToString(),
                        det = Convert.ToDateTime(dr["billdt"].ToString()).ToString("dd-MM-yyyy"),
                        amt = dr["netamt"].ToString(),
                        ppaid = tpaid.ToString(),
                        SPANO = dr["tno"].ToString(),
                        sbc = discper.ToString(),
                        pbc = days.ToString(),
                        sbkg = nowtime.ToString(),
                        pbkg = t.ToString(),
                        price = pprice.ToString(),
                        SPANM = dr["seller"].ToString(),
                        PPANM = dr["purchaser"].ToString(),
                        PPANO = dr["vno"].ToString()
                    });
                }

                conn.Close();
            }
            catch (Exception ex) { query.Add(new Orderdet() { oid = Fault(ex) }); }
            finally
            {
                conn.Close();
            }
            return query.ToList();
        }


        /// <summary>
        /// Returns the same unpaid-bill entries as paymentreminder, but only for bills whose tno
        /// appears in pay_reminder with a schdt on or before today's India date, and without the
        /// area filter.
        /// </summary>
        [HttpGet]
        public IEnumerable<Orderdet> todayspaymentreminder(string compid)
        {
            List<Orderdet> query = new List<Orderdet>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection conn = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            DateTime localServerTime;
            // "Now" is computed once, before the try, so every row and the pay_reminder filter
            // share the same date.
            TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
            localServerTime = System.TimeZoneInfo.ConvertTime(System.DateTime.Now, INDIAN_ZONE);
            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;
                conn.Open();

                string seller = "(SELECT PA_NAME FROM party_master where PA_NO=il.sid and compid=@compid)";
                string purchaser = "(SELECT PA_NAME FROM party_master where PA_NO=il.pid and compid=@compid)";
                // Today's date is spliced in as yyyyMMdd digits and converted to varchar, so the
                // comparison with schdt is textual and only orders correctly if schdt is stored in
                // the same digit layout.
                da = new SqlDataAdapter("Select distinct Convert(int,il.tno) as tno ,Convert(datetime,il.billdt,103) as billdt, il.billno, il.ono, il.netamt, il.pno, (" + seller + ") as Seller,(" + purchaser + ") as Purchaser,  il.bhada, il.bhadatype, il.vno  from item_ledger il where   il.compid=@compid   and il.tno NOT IN(select TNO from bill_payment where ono=il.ono) and il.tno  IN(select TNO from pay_reminder where schdt<=convert(varchar," + localServerTime.ToString("yyyyMMdd") + ",1)) and dr_qty is null and ISNUMeric(cr_qty)=1  order by Convert(int,il.tno)", conn);
                da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                da.Fill(ds, "tab");
                cmd.Parameters.AddWithValue("@compid", compid ?? "");
                cmd.Parameters.AddWithValue("@pno", "");
                cmd.Parameters.AddWithValue("@ono", "");
                cmd.Parameters.AddWithValue("@tno", "");
                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {
                    cmd.Parameters["@pno"].Value = dr["pno"].ToString();
                    cmd.Parameters["@ono"].Value = dr["ono"].ToString();
                    cmd.Parameters["@tno"].Value = dr["tno"].ToString();

                    double tpaid = 0;
                    try
                    {
                        cmd.CommandText = "SELECT SUM(Convert(float,AMOUNT))  FROM payment_register WHERE iTNO=@tno  and compid=@compid and vno=@ono";
                        tpaid = Convert.ToDouble(cmd.ExecuteScalar());
                    }
                    catch { }

                    double pprice = 0;
                    try
                    {
                        cmd.CommandText = "SELECT (SUM(Convert(float,vatav))+SUM(Convert(float,freight))+SUM(Convert(float,otherdisc)) ) as deduction FROM payment_register WHERE iTNO=@tno  and compid=@compid and vno=@ono";
                        pprice = Convert.ToDouble(cmd.ExecuteScalar());
                    }
                    catch { }

                    // This gives the same midnight for every row because localServerTime was fixed
                    // at the start of the method.
                    string tt = localServerTime.ToString("MM-dd-yyyy");

                    DateTime billtime = Convert.ToDateTime(tt, CultureInfo.InvariantCulture);
                    DateTime nowtime = Convert.ToDateTime(localServerTime.ToString("MM-dd-yyyy"), CultureInfo.InvariantCulture);
                    try
                    {
                        billtime = Convert.ToDateTime(Convert.ToDateTime(dr["billdt"].ToString()).ToString("MM-dd-yyyy"), CultureInfo.InvariantCulture);
                    }
                    catch { }
                    TimeSpan t = (nowtime) - (billtime);
                    int days = t.Days;


                    double discper = 0;
                    try
                    {
                        cmd.CommandText = "select disc from disc_master where Convert(float,frday)<=" + days + "   and Convert(float,today)>=" + days + " and pno=@pno  and compid=@compid";
                        discper = Convert.ToDouble(cmd.ExecuteScalar());
                    }
                    catch { }

                    query.Add(new Orderdet()
                    {
                        oid = dr["billno"].ToString(),
                        det = Convert.ToDateTime(dr["billdt"].ToString()).ToString("dd-MM-yyyy"),
                        amt = dr["netamt"].ToString(),
                        ppaid = tpaid.ToString(),
                        SPANO = dr["tno"].ToString(),
                        sbc = discper.ToString(),
                        pbc = days.ToString(),
                        sbkg = nowtime.ToString(),
                        pbkg = t.ToString(),
                        price = pprice.ToString(),
                        SPANM = dr["seller"].ToString(),
                        PPANM = dr["purchaser"].ToString(),
                        PPANO = dr["vno"].ToString()
                    });
                }

                conn.Close();
            }
            catch (Exception ex) { query.Add(new Orderdet() { oid = Fault(ex) }); }
            finally
            {
                conn.Close();
            }
            return query.ToList();
        }

        /// <summary>
        /// Lists payment_register entries for compid whose Tdate lies between frdt and todt,
        /// inclusive, with the seller name looked up from pano and the purchaser name from opno.
        /// </summary>
        [HttpGet]
        public IEnumerable<Del_Details> paymentlist(string compid, string frdt, string todt)
        {
            List<Del_Details> query = new List<Del_Details>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection conn = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;
                conn.Open();

                // Slashes, dashes and dots are removed, so dates written with any of these
                // separators become plain digit strings before being compared with Tdate. A null
                // frdt or todt makes Replace throw, which the outer catch turns into a single
                // error entry.
                frdt = frdt.Replace("/", "");
                frdt = frdt.Replace("-", "");
                frdt = frdt.Replace(".", "");
                todt = todt.Replace("/", "");
                todt = todt.Replace("-", "");
                todt = todt.Replace(".", "");
                string seller = "(SELECT PA_NAME FROM party_master where PA_NO=pr.pano and compid=@compid)";
                string purchaser = "(SELECT PA_NAME FROM party_master where PA_NO=pr.opno and compid=@compid)";
                // Both bounds are compared as strings. The range filter therefore works only when
                // the caller's digits follow the same field order as the stored Tdate text.
                da = new SqlDataAdapter("SELECT pr.tdate, pr.tno, pr.pano, pr.opno,pr.bdt, pr.bno, pr.amount, (" + seller + ") as Seller, (" + purchaser + ") as Purchaser  FROM payment_register pr where pr.Tdate<=Convert(varchar,@todt,1) and pr.Tdate>=Convert(varchar,@frdt,1) and pr.compid=@compid", conn);
                da.SelectCommand.Parameters.AddWithValue("@todt", todt);
                da.SelectCommand.Parameters.AddWithValue("@frdt", frdt);
                da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                da.Fill(ds, "tab");
                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {

                    // Tdate is reformatted as dd-MMM-yy using the server's current culture for the
                    // month name, while bdt is passed through unchanged. A Tdate that cannot be
                    // converted ends the loop through the outer catch.
                    query.Add(new Del_Details() { tno = dr["tno"].ToString(), tdate = Convert.ToDateTime(dr["Tdate"].ToString()).ToString( "dd-MMM-yy"), billno = dr["bno"].ToString(), amt = dr["amount"].ToString(), seller = dr["seller"].ToString(), purchaser = dr["Purchaser"].ToString(), billdate = dr["bdt"].ToString() });
                }

                conn.Close();
            }
            catch (Exception ex) { query.Add(new Del_Details() { tno = Fault(ex) }); }
            finally
            {
                conn.Close();
            }
            return query.ToList();
        }



        /// <summary>
        /// Works like paymentlist, but is restricted to payments whose pano equals sid, so only the
        /// purchaser name is looked up.
        /// </summary>
        [HttpGet]
        public IEnumerable<Del_Details> sellerpaymentlist(string compid, string frdt, string todt, string sid)
        {
            List<Del_Details> query = new List<Del_Details>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection conn = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;
                conn.Open();

                frdt = frdt.Replace("/", "");
                frdt = frdt.Replace("-", "");
                frdt = frdt.Replace(".", "");
                todt = todt.Replace("/", "");
                todt = todt.Replace("-", "");
                todt = todt.Replace(".", "");
                string purchaser = "(SELECT PA_NAME FROM party_master where PA_NO=pr.opno and compid=@compid)";
                // A null sid is sent as "", which only matches rows whose pano is an empty string.
                da = new SqlDataAdapter("SELECT pr.tdate, pr.tno, pr.pano, pr.opno,pr.bdt, pr.bno, pr.amount,  (" + purchaser + ") as Purchaser  FROM payment_register pr where pr.Tdate<=Convert(varchar,@todt,1) and pr.Tdate>=Convert(varchar,@frdt,1) and pr.compid=@compid and pr.pano=@sid", conn);
                da.SelectCommand.Parameters.AddWithValue("@todt", todt);
                da.SelectCommand.Parameters.AddWithValue("@frdt", frdt);
                da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                da.SelectCommand.Parameters.AddWithValue("@sid", sid ?? "");
                da.Fill(ds, "tab");
                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {

                    // seller is set to "" because every row already belongs to the single party
                    // given by sid.
                    query.Add(new Del_Details() { tno = dr["tno"].ToString(), tdate = Convert.ToDateTime(dr["Tdate"].ToString()).ToString("dd-MMM-yy"), billno = dr["bno"].ToString(), amt = dr["amount"].ToString(), seller = "", purchaser = dr["Purchaser"].ToString(), billdate = dr["bdt"].ToString() });
                }

                conn.Close();
            }
            catch (Exception ex) { query.Add(new Del_Details() { tno = Fault(ex) }); }
            finally
            {
                conn.Close();
            }
            return query.ToList();
        }


    }
}
