/*
 * Serves HTTP GET endpoints that list, show, save, update and delete rows of a payment register,
 * and that look up parties, GST applicability values and items for one company (compid). Each
 * action builds its own SqlConnection from the "Brokers" connection string and runs parameterised
 * SQL. It maps the rows into Del_Details, Orderdet or Myclass objects and returns them as a list.
 * The save and update actions write the payment_register row and, when the bill balance is
 * covered, a bill_payment settlement row in one transaction. The delete action removes the
 * bill_payment rows before the payment_register rows they are found through. Errors come back as
 * an extra list entry holding the Fault result, get swallowed into a partial or empty list in the
 * lookups, or propagate out of the delete action.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Data;
using System.Net.Http.Headers;
using System.Web.Http;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Data.SqlClient;
using System.Web;
using WebApplication2.Models;

namespace WebApplication2.Controllers
{
    public partial class MyController : ApiController
    {
        /// <summary>
        /// Returns the payments whose opno equals sid, dated between frdt and todt inclusive. Each
        /// entry carries the name of the party on the pano side as seller.
        /// </summary>
        [HttpGet]
        public IEnumerable<Del_Details> purchaserpaymentlist(string compid, string frdt, string todt,string sid)
        {

            List<Del_Details> ob = new List<Del_Details>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter adap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            bool chk = false;
            try
            {

                con.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = con;
                con.Open();
                DateTime ymd;
                TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
                ymd = TimeZoneInfo.ConvertTime(DateTime.Now, INDIAN_ZONE);
                // Removing "/", "-" and "." means a year-month-day input such as yyyy-MM-dd
                // reduces to the same yyyyMMdd shape that paymentsave writes into tdate. Inputs in
                // other field orders are not reordered.
                frdt = frdt.Replace("/", "");
                frdt = frdt.Replace("-", "");
                frdt = frdt.Replace(".", "");
                todt = todt.Replace("/", "");
                todt = todt.Replace("-", "");
                todt = todt.Replace(".", "");
                // A correlated scalar subquery. When no party matches it yields NULL, which
                // DataRow ToString turns into an empty seller name.
                string seller = "(SELECT PA_NAME FROM party_master where PA_NO=pr.pano and compid=@compid)";
                string purchaser = "(SELECT PA_NAME FROM party_master where PA_NO=pr.opno and compid=@compid)";
                string item = "(SELECT pname FROM itemmaster where PNO=il.pno and compid=@compid)";
                // Both date bounds are inclusive (<= and >=), so a payment dated exactly on frdt
                // or todt is listed.
                adap = new SqlDataAdapter("SELECT pr.tdate, pr.tno, pr.pano, pr.opno,pr.bdt, pr.bno, pr.amount,  (" + seller + ") as Seller  FROM payment_register pr where pr.Tdate<=Convert(varchar,@todt,1) and pr.Tdate>=Convert(varchar,@frdt,1) and pr.compid=@compid and pr.opno=@sid", con);
                adap.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                adap.SelectCommand.Parameters.AddWithValue("@todt", todt);
                adap.SelectCommand.Parameters.AddWithValue("@frdt", frdt);
                adap.SelectCommand.Parameters.AddWithValue("@sid", sid ?? "");
                adap.Fill(ds, "tab");
                // Tdate is re-parsed and shown as dd-MMM-yy. If one row fails to parse, the rows
                // added before it stay in the list and the Fault entry is appended after them.
                // purchaser is always left empty here.
                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {
                    ob.Add(new Del_Details
                    {

                        tno = dr["tno"].ToString(),
                        tdate = Convert.ToDateTime(dr["Tdate"].ToString()).ToString("dd-MMM-yy"),
                                            billno = dr["bno"].ToString(),
                        amt = dr["amount"].ToString(),
                        seller = dr["Seller"].ToString(),
                        purchaser = "",
                        billdate = dr["bdt"].ToString()
                    });
                }

                con.Close();
            }
            catch (Exception exx)
            {
                // Failures are reported in-band: callers receive a list whose last entry has the
                // Fault text in tno instead of an HTTP error.
                ob.Add(new Del_Details
                {

                    tno = Fault(exx)
                });
            }
            finally
            {
                // Runs after the explicit Close in the try as well. SqlConnection.Close may be
                // called on an already closed connection without error.
                con.Close();
            }

            return ob.ToList();
        }


        /// <summary>
        /// Deletes the payment with the given tno for the company and the bill_payment rows linked
        /// to it. There is no catch, so a SQL error propagates to the caller once finally has
        /// closed the connection.
        /// </summary>
        [HttpGet]
        public IEnumerable<Del_Details> paymentdelete(string compid, string tno)
        {

            List<Del_Details> ob = new List<Del_Details>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter adap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            bool chk = false;
            try
            {
            con.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
            cmd.Connection = con;
            con.Open();
            DateTime ymd;
            TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
            ymd = TimeZoneInfo.ConvertTime(DateTime.Now, INDIAN_ZONE);
            string bhada = "";
            

                // Both parameters are added once and serve both delete statements below.
                cmd.Parameters.AddWithValue("@tno", tno ?? "");
                cmd.Parameters.AddWithValue("@compid", compid ?? "");
                // Must run before the payment_register delete: its subquery finds the linked vno
                // values in payment_register, and after that delete it would match nothing.
                cmd.CommandText = "Delete from bill_payment where ono in (select vno from payment_register where  tno=@tno and compid=@compid)";
                // ExecuteScalar runs the DELETE and returns null because there is no result set.
                // The two deletes are not in a transaction, so each takes effect on its own.
                cmd.ExecuteScalar();

                cmd.CommandText = "Delete from payment_register where tno=@tno and compid=@compid";
                cmd.ExecuteScalar();

                // Success is signalled by a single entry with bhada set to "OK".
                ob.Add(new Del_Details

                {

                    bhada = "OK"
                });
            


            con.Close();
            }
            finally
            {
                con.Close();
            }
            return ob.ToList();
        }


        /// <summary>
        /// Returns the detail of one payment joined to its item_ledger entry. It adds the sale
        /// brand and the amounts already paid and deducted by the other payments on the same
        /// item-ledger entry and voucher.
        /// </summary>
        [HttpGet]
        public IEnumerable<Del_Details> paymentdetails(string compid, string tno)
        {

            List<Del_Details> ob = new List<Del_Details>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter adap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            bool chk = false;
            try
            {

                con.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = con;
                con.Open();
                DateTime ymd;
                TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
                ymd = TimeZoneInfo.ConvertTime(DateTime.Now, INDIAN_ZONE);
                string seller = "(SELECT PA_NAME FROM party_master where PA_NO=pr.pano and compid=@compid)";
                string purchaser = "(SELECT PA_NAME FROM party_master where PA_NO=pr.opno and compid=@compid)";
                string item = "(SELECT pname FROM itemmaster where PNO=il.pno and compid=@compid)";
                // Inner join on il.tno = pr.itno, so a payment with no matching item_ledger row
                // yields no entries. pr.* supplies Vno, Itno, pmode, cno, bank, vatav, freight,
                // otherdisc and remark, which are read below.
                adap = new SqlDataAdapter("SELECT pr.*, il.pno, il.cr_qty, il.weight, il.netamt, il.bhada, il.bhadatype, (" + item + ") as Item, il.netamt, pr.remark  FROM payment_register pr, item_ledger il where il.compid=pr.compid and il.tno=pr.itno and pr.tno=@tno and pr.compid=@compid", con);
                adap.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                adap.SelectCommand.Parameters.AddWithValue("@tno", tno ?? "");
                adap.Fill(ds, "tab");
                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {
                    string brand = "";
                    // If sale_register has no row for the voucher, ExecuteScalar returns null and
                    // ToString throws. The catch then leaves brand empty.
                    try {
                        // The same command is reused for every row and every lookup, so its
                        // parameters are cleared before each query re-adds its own names.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@vno", dr["Vno"].ToString());
                        cmd.Parameters.AddWithValue("@compid", compid ?? "");
                        cmd.CommandText = "SELECT brand FROM sale_register where tno=@vno  and compid=@compid";
                        brand = cmd.ExecuteScalar().ToString();
                    }
                    catch{
                    }
                    // paidamt and dedamt default to 0 and keep that value whenever their query
                    // fails or returns NULL.
                    double paidamt = 0, dedamt = 0;
                        try
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@itno", dr["Itno"].ToString());
                            cmd.Parameters.AddWithValue("@compid", compid ?? "");
                            cmd.Parameters.AddWithValue("@vno", dr["Vno"].ToString());
                            cmd.Parameters.AddWithValue("@tno", dr["Tno"].ToString());
                            cmd.CommandText = "SELECT SUM(Convert(float,AMOUNT))  FROM payment_register WHERE iTNO=@itno  and compid=@compid and vno=@vno AND TNO!=@tno";
                            paidamt = Convert.ToDouble(cmd.ExecuteScalar());
                        }
                        catch
                        {

                        }
                        try
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@itno", dr["Itno"].ToString());
                            cmd.Parameters.AddWithValue("@compid", compid ?? "");
                            cmd.Parameters.AddWithValue("@vno", dr["Vno"].ToString());
                            cmd.Parameters.AddWithValue("@tno", dr["Tno"].ToString());
                            // Adds the three column sums. If any one of them is NULL the whole
                            // expression is NULL, and dedamt stays 0. For example, vatav 10 and
                            // 20, freight 5 and 0, and otherdisc 0 and 0 give 30 + 5 + 0 = 35.
                            cmd.CommandText = "SELECT (SUM(Convert(float,vatav))+SUM(Convert(float,freight))+SUM(Convert(float,otherdisc)) ) as deduction FROM payment_register WHERE iTNO=@itno  and compid=@compid and vno=@vno  AND TNO!=@tno";
                            dedamt = Convert.ToDouble(cmd.ExecuteScalar());
                        }
                        catch
                        {

                        }
                        // Several fields are reused for other data: purchaser holds the payment
                        // mode, vno holds cno, seller holds the bank and bamt holds the item
                        // ledger netamt. Callers must read them that way.
                        ob.Add(new Del_Details

                {

                    tno = dr["tno"].ToString(),
                    tdate = Convert.ToDateTime(dr["Tdate"].ToString()).ToString("dd-MMM-yy"),
                    billno = dr["bno"].ToString(),
                    billdate = dr["bdt"].ToString(),
                    item = dr["ITEM"].ToString(),
                    brand = brand,
                    qty = dr["cr_qty"].ToString(),
                    wt = dr["weight"].ToString(),
                    bhada = dr["bhada"].ToString(),
                    bhadatype = dr["bhadatype"].ToString(),
                    bamt = dr["netamt"].ToString(),
                    purchaser = dr["pmode"].ToString(),
                    vno = dr["cno"].ToString(),
                    seller = dr["bank"].ToString(),
                    amt = dr["amount"].ToString(),
                    vatav = dr["vatav"].ToString(),
                    freight = dr["freight"].ToString(),
                    other = dr["otherdisc"].ToString(),
                    paidamt = paidamt.ToString(),
                    dedamt=dedamt.ToString(),
                    remark= dr["remark"].ToString()
                });
                }

                con.Close();
            }
            catch (Exception exx)
            {
                ob.Add(new Del_Details
                {

                    tno = Fault(exx)
                });
            }
            finally
            {
                con.Close();
            }

            return ob.ToList();
        }


        /// <summary>
        /// Creates a payment row. The passed ono is ignored and replaced by the ono of the
        /// item_ledger entry itno. If the payment leaves nothing owing on balamt, a bill_payment
        /// row is also added to mark the bill as settled.
        /// </summary>
        [HttpGet]
        public IEnumerable<Orderdet> paymentsave(string pano, string opano, string ono, string bno, string bamt, string bdt, string pmode, string cno, string bank, string vatav, string fr, string odisc, string amt,string itno, string compid, string balamt,string paydt,string remark)
        {

            List<Orderdet> ob = new List<Orderdet>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter adap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            bool chk = false;
            try
            {

                con.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = con;
                con.Open();
                DateTime ymd;
                TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
                ymd = TimeZoneInfo.ConvertTime(DateTime.Now, INDIAN_ZONE);
                // Today's date in India Standard Time is the fallback, so the stored date does not
                // depend on the server's zone. If that zone id is missing, FindSystemTimeZoneById
                // throws and the call returns a Fault entry.
                string tdate = ymd.ToString("yyyyMMdd");
                try {
                    // A paydt that Convert.ToDateTime cannot parse under the current culture keeps
                    // today's date.
                    tdate = Convert.ToDateTime(paydt).ToString("yyyyMMdd");
                }
                catch
                {

                }

                int tno;
                    try
                    {
                        // The maximum is taken over the whole table, not per compid, so payment
                        // numbers are shared across companies. The number is obtained before the
                        // transaction begins.
                        cmd.CommandText = "select max(Convert(int,tno)) from payment_register";
                        tno = NextNumber(cmd);
                    }
                    catch
                    {

                        // Rethrowing sends the failure to the outer catch, so nothing is inserted
                        // and a Fault entry is returned.
                        throw;

                    }
                // The ono argument is discarded here. If item_ledger has no row for itno,
                // ExecuteScalar returns null, the ToString throws, and ono stays empty.
                ono = "";
                // These two parameters stay on the command and are reused by the insert below,
                // which does not add @itno or @compid again.
                cmd.Parameters.AddWithValue("@itno", itno ?? "");
                cmd.Parameters.AddWithValue("@compid", compid ?? "");
                try
                {
                    cmd.CommandText = "Select ono  from item_ledger where  tno=@itno and compid=@compid ";
                    ono = cmd.ExecuteScalar().ToString();
                }
                catch
                {

                }
                // Only the writes are inside the transaction. A failure before Commit leaves it
                // uncommitted, and closing the connection in finally rolls it back, so no partial
                // payment is kept.
                SqlTransaction tr = con.BeginTransaction();
                cmd.Transaction = tr;
                // The values are positional, so they must follow the table's column order exactly.
                // The second-to-last column is always written as an empty string and remark goes
                // last.
                cmd.CommandText = "insert into payment_register values(Convert(varchar,@tdate,1),@tno,@pano,@opano,@ono,@bno,@bamt,@bdt,@pmode,@cno,@bank,@vatav,@fr,@odisc,@amt,@itno,@compid,'',@a)";
                cmd.Parameters.AddWithValue("@tdate", tdate);
                cmd.Parameters.AddWithValue("@tno", tno.ToString());
                cmd.Parameters.AddWithValue("@pano", pano ?? "");
                cmd.Parameters.AddWithValue("@opano", opano ?? "");
                cmd.Parameters.AddWithValue("@ono", ono);
                cmd.Parameters.AddWithValue("@bno", bno ?? "");
                cmd.Parameters.AddWithValue("@bamt", bamt ?? "");
                cmd.Parameters.AddWithValue("@bdt", bdt ?? "");
                cmd.Parameters.AddWithValue("@pmode", pmode ?? "");
                cmd.Parameters.AddWithValue("@cno", cno ?? "");
                cmd.Parameters.AddWithValue("@bank", bank ?? "");
                cmd.Parameters.AddWithValue("@vatav", vatav ?? "");
                cmd.Parameters.AddWithValue("@fr", fr ?? "");
                cmd.Parameters.AddWithValue("@odisc", odisc ?? "");
                cmd.Parameters.AddWithValue("@amt", amt ?? "");
                cmd.Parameters.AddWithValue("@a", remark ?? "");
                cmd.ExecuteNonQuery();
                // Clears the insert's parameters so that the bill_payment insert can add @itno,
                // @compid and @ono again without duplicating names.
                cmd.Parameters.Clear();
                double balamt1 = 0.0, amt1 = 0, vatav1 = 0, odisc1 = 0, fr1 = 0;
                try
                {
                    // balamt is required. A null or non-numeric value throws, the transaction is
                    // rolled back, and the caller gets a Fault entry.
                    balamt1 = double.Parse(balamt);
                }
                catch
                { throw; }
                try
                {
                    amt1 = Convert.ToDouble(amt);
                }
                catch
                { }
                try
                {
                    vatav1 = Convert.ToDouble(vatav);
                }
                catch
                { }
                try
                {
                    fr1 = Convert.ToDouble(fr);
                }
                catch
                { }
                try
                {
                    odisc1 = Convert.ToDouble(odisc);
                }
                catch
                { }
                // Everything paid and deducted counts against the balance. For example, balamt
                // 1000 with amt 950, vatav 30, fr 20 and odisc 0 gives 1000. Then 1000 - 1000 = 0,
                // so the bill is marked settled. With amt 900 the remainder is 50 and no row is
                // added.
                amt1 = amt1 + vatav1 + fr1 + odisc1;
                if (balamt1-amt1<=0)
                {

                
                    cmd.CommandText = "insert into bill_payment values(@itno,@compid,@ono)";
                    cmd.Parameters.AddWithValue("@itno", itno ?? "");
                    cmd.Parameters.AddWithValue("@compid", compid ?? "");
                    cmd.Parameters.AddWithValue("@ono", ono);
                    cmd.ExecuteNonQuery();
                }
                // Commits the payment row and any settlement row together, before the "OK" entry
                // is built.
                tr.Commit();
                ob.Add(new Orderdet
                {

                    oid = "OK"
                });

                con.Close();
            }
            catch (Exception exx)
            {
                // The error entry carries the Fault text in oid instead of "OK".
                ob.Add(new Orderdet
                {

                    oid = Fault(exx)
                });
            }
            finally
            {
                con.Close();
            }
            return ob.ToList();
        }

        /// <summary>
        /// Replaces an existing payment in place. It keeps the stored tno, date, parties and
        /// item-ledger entry, and takes the amounts, bill data, mode, bank and remark from the
        /// arguments. The settlement row is then re-evaluated against the new amounts.
        /// </summary>
        [HttpGet]
        public IEnumerable<Orderdet> paymentupdate( String tno, string pano, string opano, string ono, string bno, string bamt, string bdt, string pmode, string cno, string bank, string vatav, string fr, string odisc, string amt, string itno, string compid, string balamt, string remark)
        {

            List<Orderdet> ob = new List<Orderdet>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter adap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            bool chk = false;
            try
            {

                con.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = con;
                con.Open();
                DateTime ymd;
                TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
                ymd = TimeZoneInfo.ConvertTime(DateTime.Now, INDIAN_ZONE);
                string tdate = ymd.ToString("yyyyMMdd");
                // These two parameters are added once and serve every lookup, both deletes and the
                // reinsert, which does not add @tno again.
                cmd.Parameters.AddWithValue("@tno", tno ?? "");
                cmd.Parameters.AddWithValue("@compid", compid ?? "");
                try
                {
                    cmd.CommandText = "SELECT tdate FROM payment_register where tno=@tno and compid=@compid ";
                    // If the stored date cannot be read, tdate falls back to today in India
                    // Standard Time.
                    tdate = Convert.ToDateTime(cmd.ExecuteScalar().ToString()).ToString("yyyyMMdd");
                }
                catch
                {

                }
                try
                {
                    cmd.CommandText = "SELECT pano FROM payment_register where tno=@tno and compid=@compid ";
                    // When the lookup fails, ToString throws before the assignment, so the
                    // caller's pano is kept. The same applies to opano and itno below.
                    pano = cmd.ExecuteScalar().ToString();
                }
                catch
                {

                }
                try
                {
                    cmd.CommandText = "SELECT opno FROM payment_register where tno=@tno and compid=@compid ";
                    opano = cmd.ExecuteScalar().ToString();
                }
                catch
                {

                }
                try
                {
                    cmd.CommandText = "SELECT itno FROM payment_register where tno=@tno and compid=@compid ";
                    itno = cmd.ExecuteScalar().ToString();
                }
                catch
                {

                }
               
                // Added after the lookups, so @itno carries the stored item-ledger entry when that
                // lookup succeeded.
                cmd.Parameters.AddWithValue("@itno", itno ?? "");
                SqlTransaction tr = con.BeginTransaction();
                cmd.Transaction = tr;
                    // The delete is inside the transaction, so a later failure rolls it back and
                    // the old row survives.
                    cmd.CommandText = "Delete FROM payment_register where tno=@tno and compid=@compid";
                    cmd.ExecuteScalar();
                ono = "";
                try
                {
                    cmd.CommandText = "Select ono  from item_ledger where  tno=@itno and compid=@compid ";
                    // As in paymentsave, ono always comes from item_ledger. It is empty when no
                    // entry is found.
                    ono = cmd.ExecuteScalar().ToString();
                }
                catch
                {

                }
                cmd.Parameters.AddWithValue("@ono", ono);
                // Clears any settlement row for this item-ledger entry, so the check below decides
                // afresh with the new amounts.
                cmd.CommandText = "Delete FROM bill_payment where tno=@itno and compid=@compid and ono=@ono";
                cmd.ExecuteScalar();
                // Reuses the original tno and tdate, so the payment keeps its number and date
                // after the update.
                cmd.CommandText = "insert into payment_register values(Convert(varchar,@tdate,1),@tno,@pano,@opano,@ono,@bno,@bamt,@bdt,@pmode,@cno,@bank,@vatav,@fr,@odisc,@amt,@itno,@compid,'',@a)";
                cmd.Parameters.AddWithValue("@tdate", tdate);
                cmd.Parameters.AddWithValue("@pano", pano ?? "");
                cmd.Parameters.AddWithValue("@opano", opano ?? "");
                cmd.Parameters.AddWithValue("@bno", bno ?? "");
                cmd.Parameters.AddWithValue("@bamt", bamt ?? "");
                cmd.Parameters.AddWithValue("@bdt", bdt ?? "");
                cmd.Parameters.AddWithValue("@pmode", pmode ?? "");
                cmd.Parameters.AddWithValue("@cno", cno ?? "");
                cmd.Parameters.AddWithValue("@bank", bank ?? "");
                cmd.Parameters.AddWithValue("@vatav", vatav ?? "");
                cmd.Parameters.AddWithValue("@fr", fr ?? "");
                cmd.Parameters.AddWithValue("@odisc", odisc ?? "");
                cmd.Parameters.AddWithValue("@amt", amt ?? "");
                cmd.Parameters.AddWithValue("@a", remark ?? "");
                cmd.ExecuteNonQuery();
                // Clearing lets the settlement insert re-add @itno, @compid and @ono without
                // duplicate names.
                cmd.Parameters.Clear();
                double balamt1 = 0.0, amt1 = 0,vatav1=0,fr1=0,odisc1=0;
                try
                {
                    // As in paymentsave, a missing or invalid balamt aborts the update. The
                    // uncommitted delete and reinsert are rolled back when the connection closes.
                    balamt1 = double.Parse(balamt);
                }
                catch
                { throw; }
                try
                {
                    amt1 = Convert.ToDouble(amt);
                }
                catch
                { }
                try
                {
                    vatav1 = Convert.ToDouble(vatav);
                }
                catch
                { }
                try
                {
                    fr1 = Convert.ToDouble(fr);
                }
                catch
                { }
                try
                {
                    odisc1 = Convert.ToDouble(odisc);
                }
                catch
                { }
                // Uses the same settlement rule as paymentsave: the bill counts as settled when
                // balamt minus amt, vatav, fr and odisc is zero or less.
                amt1 = amt1 + vatav1 + fr1 + odisc1;
                if (balamt1 - amt1 <= 0)
                {


                    cmd.CommandText = "insert into bill_payment values(@itno,@compid,@ono)";
                    cmd.Parameters.AddWithValue("@itno", itno ?? "");
                    cmd.Parameters.AddWithValue("@compid", compid ?? "");
                    cmd.Parameters.AddWithValue("@ono", ono);
                    cmd.ExecuteNonQuery();
                }
                // Commits the delete, the reinsert and any settlement row as one unit.
                tr.Commit();

                ob.Add(new Orderdet
                {

                    oid = "OK"
                });

                con.Close();
            }
            catch (Exception exx)
            {
                ob.Add(new Orderdet
                {

                    oid = Fault(exx)
                });
            }
            finally
            {
                con.Close();
            }
            return ob.ToList();
        }
        /// <summary>
        /// Lists the distinct GST_Applicable values of the company's parties in sorted order, each
        /// as a Myclass name.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> partyareasearch(string compid)
        {

            List<Myclass> ob = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter adap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            bool chk = false;
            try
            {

                con.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = con;


                // There is no explicit Open: SqlDataAdapter.Fill opens a closed connection itself
                // and closes it again afterwards.
                adap = new SqlDataAdapter("SELECT distinct GST_Applicable FROM party_master where  compid=@compid order by GST_Applicable", con);
                adap.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                adap.Fill(ds, "tab");
                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {
                    ob.Add(new Myclass
                    {

                        name = dr["GST_Applicable"].ToString()
                    });



                }

            }
            catch
            {

            }
            return ob.ToList();
        }

            /// <summary>
            /// Lists the parties whose actype is Sale or Both, sorted by name. Address and contact
            /// number travel in the impcat and mrp fields.
            /// </summary>
            [HttpGet]
        public IEnumerable<Myclass> salepartysearch(string compid)
        {

            List<Myclass> ob = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter adap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            bool chk = false;
            try
            {

                con.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = con;


                adap = new SqlDataAdapter("SELECT * FROM party_master where  compid=@compid and (actype='Sale' or actype='Both') order by PA_NAME", con);
                adap.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                adap.Fill(ds, "tab");
                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {
                    ob.Add(new Myclass
                    {
                        id = dr["PA_NO"].ToString(),
                        name = dr["PA_NAME"].ToString(),
                        impcat = dr["CPA_ADDRESS"].ToString(),
                        mrp = dr["Contactno"].ToString()
                    });



                }

            }
            catch
            {

            }
            return ob.ToList();
        }


        /// <summary>
        /// Lists the company's items as id (pno) and name (pname), ordered by item name. Any error
        /// gives an empty list.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> itemsearch(string compid)
        {

            List<Myclass> ob = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter adap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            bool chk = false;
            try
            {

                con.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = con;


                adap = new SqlDataAdapter("SELECT pno,pname FROM itemmaster where  compid=@compid  order by Pname", con);
                adap.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                adap.Fill(ds, "tab");
                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {
                    ob.Add(new Myclass
                    {

                        id = dr["Pno"].ToString(),
                        name = dr["Pname"].ToString()
                    });



                }

            }
            catch
            {

            }
            return ob.ToList();
        }

        /// <summary>
        /// Returns the stored figures for one item. Fields are reused: qty holds sopen, mrp holds
        /// srate, name holds prate, pid holds sbc and unit holds pbc.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> iteminfo(string compid, string pno)
        {

            List<Myclass> ob = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter adap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            bool chk = false;
            try
            {

                con.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = con;


                // An unknown pno gives an empty list, as does any error caught below.
                adap = new SqlDataAdapter("SELECT sopen,srate, prate,sbc,pbc FROM itemmaster where  compid=@compid and pno=@pno  order by Pname", con);
                adap.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                adap.SelectCommand.Parameters.AddWithValue("@pno", pno ?? "");
                adap.Fill(ds, "tab");
                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {
                    ob.Add(new Myclass
                    {
                        qty = dr["sopen"].ToString(),
                            mrp= dr["srate"].ToString(),
                            name = dr["prate"].ToString(),
                            pid= dr["sbc"].ToString(),
                            unit= dr["pbc"].ToString()
                    });



                }

            }
            catch
            {

            }
            return ob.ToList();
        }

    }
}
