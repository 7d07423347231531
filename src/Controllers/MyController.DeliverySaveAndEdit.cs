/*
 * Lists the lines of a sale bill that is still open, and records or replaces delivery rows against
 * such bills in item_ledger. Each action opens its own connection from the "Brokers" connection
 * string. Each action reuses one SqlCommand for several queries and clears its parameters between
 * them. The save and edit actions insert the bill number into tot_bill when the remaining weight
 * is zero, negative or unreadable. The listing action leaves out any bill found in tot_bill, so
 * those writes decide what the listing shows. The variants ending in 1 also keep a pay_reminder
 * row keyed by the ledger TNO. Results come back as a list of Orderdet: "OK" in PNM on success,
 * "Allready" when an edit is blocked, or text from Fault on failure.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Data;
using System.Data.SqlClient;
using WebApplication2.Models;
namespace WebApplication2.Controllers
{
    public partial class MyController : ApiController
    {
        /// <summary>
        /// Returns one Orderdet per distinct sale_register line of bill oid for company compid.
        /// Each row also carries the item name and the quantity and weight already booked for that
        /// bill and item in item_ledger. A bill whose number is in tot_bill yields an empty list.
        /// If the main query or a row conversion throws, rows already added stay in the list and
        /// one more entry is appended.
        /// </summary>
        [HttpGet]
        public IEnumerable<Orderdet> delpendingsaudadetfetch(string compid, string oid)
        {
            List<Orderdet> saudadet = new List<Orderdet>();
            // Shared by the three per-row lookups on the same open connection. Each lookup resets
            // CommandText and clears Parameters first, because a second @compid or @pno added to
            // the same command would make the next query fail.
            SqlCommand cmd = new SqlCommand();

            SqlConnection conn = new SqlConnection();

            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;
                conn.Open();

                // DISTINCT merges lines identical in every selected column. The NOT IN against
                // tot_bill.ono hides bills that a save or edit has marked as closed.
                da = new SqlDataAdapter("Select distinct convert(int,tno) as bill_Num ,tdate,pid,qty, packaging_in_qlt as pkg,rate,wt,brand  from sale_register where tno=@oid and compid=@compid  and tno NOT IN(select ono from tot_bill) order by convert(int,tno)", conn);
                da.SelectCommand.Parameters.AddWithValue("@oid", oid ?? "");
                da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                da.Fill(ds, "tab");
                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {
                    string pnm = "";
                    // No itemmaster row makes ExecuteScalar return null, whose ToString throws.
                    // The empty catch keeps pnm as "", so the line is still listed without a name.
                    try
                    {
                        cmd.CommandText = "select pname+' '+ptype from itemmaster where pno=@pno and compid=@compid";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@pno", dr["pid"].ToString());
                        cmd.Parameters.AddWithValue("@compid", compid ?? "");
                        pnm = cmd.ExecuteScalar().ToString();
                    }
                    catch
                    {
                    }

                    double qty = 0.0;
                    try
                    {
                        // ISNUMERIC skips ledger rows whose CR_qty cannot be converted rather than
                        // letting CONVERT fail the whole sum. For example, values "10", "5.5" and
                        // "x" total 15.5.
                        cmd.CommandText = "select sum(convert(float,CR_qty)) from item_ledger where ono=@ono  and compid=@compid and pno=@pno and ISNUMERIC(cr_qty)=1 ";
                        cmd.Parameters.Clear();
                        // The column was aliased bill_Num but is read as bill_num. DataRow lookup
                        // by name ignores case when no two columns differ only by case, so both
                        // refer to the same column.
                        cmd.Parameters.AddWithValue("@ono", dr["bill_num"].ToString());
                        cmd.Parameters.AddWithValue("@compid", compid ?? "");
                        cmd.Parameters.AddWithValue("@pno", dr["pid"].ToString());
                        qty = Convert.ToDouble(cmd.ExecuteScalar().ToString());
                    }
                    catch
                    {
                    }
                    double wt = 0.0;
                    try
                    {
                        // Weight counts only rows where both cr_qty and weight are numeric. A row
                        // with a numeric weight but a non-numeric quantity is therefore left out
                        // of both totals alike.
                        cmd.CommandText = "select sum(convert(float,wEIGHt)) from item_ledger where ono=@ono  and compid=@compid and pno=@pno and ISNUMERIC(cr_qty)=1 and ISNUMERIC(wEIGHt)=1 ";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@ono", dr["bill_num"].ToString());
                        cmd.Parameters.AddWithValue("@compid", compid ?? "");
                        cmd.Parameters.AddWithValue("@pno", dr["pid"].ToString());
                        wt = Convert.ToDouble(cmd.ExecuteScalar().ToString());
                    }
                    catch
                    {
                    }
                    // tdate is reformatted as two-digit day, month and year joined by dashes. An
                    // empty or unparseable tdate throws here, which ends the loop in the outer
                    // catch. sbc and sbkg carry the delivered totals; qty and wt carry the sale
                    // line's own figures.
                    saudadet.Add(new Orderdet() { oid = dr["bill_num"].ToString(), det = Convert.ToDateTime(dr["tdate"].ToString()).ToString("dd-MM-yy"), price = dr["rate"].ToString(), qty = dr["qty"].ToString(), wt = dr["wt"].ToString(), PNM = pnm, brand = dr["brand"].ToString(), sbc = qty.ToString(), sbkg = wt.ToString(), pkg = dr["pkg"].ToString(), pid = dr["pid"].ToString() });
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                // This action reports the failure in oid, whereas the save and edit actions put it
                // in PNM.
                saudadet.Add(new Orderdet() { oid = Fault(ex) });
            }
            finally
            {
                conn.Close();
            }
            return saudadet.ToList();
        }

        /// <summary>
        /// Adds one delivery for bill oid as a new item_ledger row under a freshly numbered TNO. It
        /// then closes the bill in tot_bill when remwt reads as zero or less. The two inserts are
        /// separate commands with no transaction. If the second throws, the ledger row stays
        /// written while the caller gets the fault text in PNM.
        /// </summary>
        [HttpGet]

        public IEnumerable<Orderdet> DELSAVE(string compid, string oid, string pano, string opano, string pid,string qty, string wt, string rate, string bhada,string bhadatype,string netamt, string bdt, string bno,string vno,string oexp, string remwt)
        {
            List<Orderdet> saudadet = new List<Orderdet>();
            SqlCommand cmd = new SqlCommand();

            SqlConnection conn = new SqlConnection();

            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;
                conn.Open();
                // Looks up the zone by its Windows id. If the host lacks that id, the lookup
                // throws and the outer catch runs before anything is written.
                TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");

                DateTime indianTime = TimeZoneInfo.ConvertTime(DateTime.Now, INDIAN_ZONE);
                try
                {
                    // A parseable bdt is rewritten as day-month-year with dashes, using the
                    // server's current culture to read it. Text that does not parse is stored
                    // unchanged. A null bdt does not throw: it becomes DateTime.MinValue in that
                    // format.
                    bdt = Convert.ToDateTime(bdt).ToString("dd-MM-yyyy");
                }
                catch
                {

                }
                int tno = 1;
                try
                {
                    // This query text is what NextNumber receives with the command. Its result
                    // replaces the initial 1 as the new row's TNO, and any failure is rethrown to
                    // the outer catch.
                    cmd.CommandText = "select max(Convert(int,TNO)) from item_ledger";
                    tno = NextNumber(cmd);
                }
                catch
                {
                    throw;
                }
                // Parameter names do not follow the columns one to one: @pano goes to sid, @opano
                // to pid, and @pid to pno. Every value is sent as a string, with null replaced by
                // "". t_date receives the yyyyMMdd text of the Indian-zone date.
                cmd.CommandText = "insert into item_ledger(TNO,t_date,ono,sid,pid,pno,cr_qty,rate,bhada,bhadatype,netamt,billdt,billno,compid,vno,othexp,weight  ) values(@tno, convert(varchar,@tdate,1), @oid,@pano,@opano,@pid,@qty,@rate,@bhada,@bhadatype,@netamt,@bdt,@bno,@compid, @vno, @oexp,@wt)";
                cmd.Parameters.AddWithValue("@tno", tno.ToString());
                cmd.Parameters.AddWithValue("@tdate", indianTime.ToString("yyyyMMdd"));
                cmd.Parameters.AddWithValue("@oid", oid ?? "");
                cmd.Parameters.AddWithValue("@pano", pano ?? "");
                cmd.Parameters.AddWithValue("@opano", opano ?? "");
                cmd.Parameters.AddWithValue("@pid", pid ?? "");
                cmd.Parameters.AddWithValue("@qty", qty ?? "");
                cmd.Parameters.AddWithValue("@rate", rate ?? "");
                cmd.Parameters.AddWithValue("@bhada", bhada ?? "");
                cmd.Parameters.AddWithValue("@bhadatype", bhadatype ?? "");
                cmd.Parameters.AddWithValue("@netamt", netamt ?? "");
                cmd.Parameters.AddWithValue("@bdt", bdt ?? "");
                cmd.Parameters.AddWithValue("@bno", bno ?? "");
                cmd.Parameters.AddWithValue("@compid", compid ?? "");
                cmd.Parameters.AddWithValue("@vno", vno ?? "");
                cmd.Parameters.AddWithValue("@oexp", oexp ?? "");
                cmd.Parameters.AddWithValue("@wt", wt ?? "");
                cmd.ExecuteNonQuery();
                // Clearing is required because the tot_bill insert adds @oid and @compid again.
                cmd.Parameters.Clear();
                double remqty = 0.0;
                try
                {
                    remqty = Convert.ToDouble(remwt);
                }
                catch
                {

                }
                if (remqty <= 0)
                {
                    // The insert is positional: bill number, company and an empty third value.
                    // Once this row exists, delpendingsaudadetfetch no longer lists the bill.
                    // Nothing here checks whether the bill is already in tot_bill.
                    cmd.CommandText ="insert into tot_bill  values(@oid,@compid,'')";
                    cmd.Parameters.AddWithValue("@oid", oid ?? "");
                    cmd.Parameters.AddWithValue("@compid", compid ?? "");
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }



                conn.Close();
                // The client reads PNM "OK" as success; the list holds just this one entry.
                saudadet.Add(new Orderdet() { PNM="OK"});
            }
            catch (Exception ex)
            {
                saudadet.Add(new Orderdet() { PNM = Fault(ex) });
            }
            finally
            {
                conn.Close();
            }
            return saudadet.ToList();
        }

        /// <summary>
        /// Does the same two inserts as DELSAVE, then optionally adds a pay_reminder row tied to
        /// the new TNO when remdt is not empty. All three inserts run outside a transaction. A
        /// remdt that does not reduce to digits throws after the ledger and tot_bill rows are
        /// already written.
        /// </summary>
        [HttpGet]

        public IEnumerable<Orderdet> DELSAVE1(string compid, string oid, string pano, string opano, string pid, string qty, string wt, string rate, string bhada, string bhadatype, string netamt, string bdt, string bno, string vno, string oexp, string remwt,string remdt)
        {
            List<Orderdet> saudadet = new List<Orderdet>();
            SqlCommand cmd = new SqlCommand();

            SqlConnection conn = new SqlConnection();

            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;
                conn.Open();
                TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");

                DateTime indianTime = TimeZoneInfo.ConvertTime(DateTime.Now, INDIAN_ZONE);
                try
                {
                    bdt = Convert.ToDateTime(bdt).ToString("dd-MM-yyyy");
                }
                catch
                {

                }
                int tno = 1;
                try
                {
                    cmd.CommandText = "select max(Convert(int,TNO)) from item_ledger";
                    tno = NextNumber(cmd);
                }
                catch
                {
                    throw;
                }
                cmd.CommandText = "insert into item_ledger(TNO,t_date,ono,sid,pid,pno,cr_qty,rate,bhada,bhadatype,netamt,billdt,billno,compid,vno,othexp,weight  ) values(@tno, convert(varchar,@tdate,1), @oid,@pano,@opano,@pid,@qty,@rate,@bhada,@bhadatype,@netamt,@bdt,@bno,@compid, @vno, @oexp,@wt)";
                cmd.Parameters.AddWithValue("@tno", tno.ToString());
                cmd.Parameters.AddWithValue("@tdate", indianTime.ToString("yyyyMMdd"));
                cmd.Parameters.AddWithValue("@oid", oid ?? "");
                cmd.Parameters.AddWithValue("@pano", pano ?? "");
                cmd.Parameters.AddWithValue("@opano", opano ?? "");
                cmd.Parameters.AddWithValue("@pid", pid ?? "");
                cmd.Parameters.AddWithValue("@qty", qty ?? "");
                cmd.Parameters.AddWithValue("@rate", rate ?? "");
                cmd.Parameters.AddWithValue("@bhada", bhada ?? "");
                cmd.Parameters.AddWithValue("@bhadatype", bhadatype ?? "");
                cmd.Parameters.AddWithValue("@netamt", netamt ?? "");
                cmd.Parameters.AddWithValue("@bdt", bdt ?? "");
                cmd.Parameters.AddWithValue("@bno", bno ?? "");
                cmd.Parameters.AddWithValue("@compid", compid ?? "");
                cmd.Parameters.AddWithValue("@vno", vno ?? "");
                cmd.Parameters.AddWithValue("@oexp", oexp ?? "");
                cmd.Parameters.AddWithValue("@wt", wt ?? "");
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                double remqty = 0.0;
                try
                {
                    remqty = Convert.ToDouble(remwt);
                }
                catch
                {

                }
                if (remqty <= 0)
                {
                    cmd.CommandText = "insert into tot_bill  values(@oid,@compid,'')";
                    cmd.Parameters.AddWithValue("@oid", oid ?? "");
                    cmd.Parameters.AddWithValue("@compid", compid ?? "");
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }
                // Both null and "" skip the reminder.
                if ((remdt ?? "") != "")
                {
                    // Removing /, - and . leaves text that must parse as Int64; "1.2-3/4" becomes
                    // 1234. Spaces or letters throw FormatException into the outer catch. Leading
                    // zeros are lost, so "0512" is stored as 512.
                    remdt = remdt.Replace("/", "");
                    remdt = remdt.Replace("-", "");
                    remdt = remdt.Replace(".", "");
                    // convert(varchar,@remdt,1) turns the bigint back into its digit text.
                    // pay_reminder is filled positionally with that text, the TNO and the company.
                    cmd.CommandText = "insert into pay_reminder values(convert(varchar,@remdt,1),@tno,@compid)";
                    cmd.Parameters.AddWithValue("@remdt", Convert.ToInt64(remdt));
                    // The same tno just used for the ledger row links the reminder to it, and the
                    // edit actions later delete it by that tno.
                    cmd.Parameters.AddWithValue("@tno", tno.ToString());
                    cmd.Parameters.AddWithValue("@compid", compid ?? "");
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }

                conn.Close();
                saudadet.Add(new Orderdet() { PNM = "OK" });
            }
            catch (Exception ex)
            {
                saudadet.Add(new Orderdet() { PNM = Fault(ex) });
            }
            finally
            {
                conn.Close();
            }
            return saudadet.ToList();
        }

        /// <summary>
        /// Replaces the item_ledger row numbered tno with the supplied values, keeping the same
        /// TNO. If payment_register holds an itno equal to tno, it returns "Allready" and writes
        /// nothing. Otherwise it deletes and reinserts inside one transaction, reopening or closing
        /// the bill according to remwt.
        /// </summary>
        [HttpGet]
        public IEnumerable<Orderdet> DELEDIT(string tno,string compid, string oid, string pano, string opano, string pid, string qty, string wt, string rate, string bhada, string bhadatype, string netamt, string bdt, string bno, string vno, string oexp, string remwt)
        {
            List<Orderdet> saudadet = new List<Orderdet>();
            SqlCommand cmd = new SqlCommand();

            SqlConnection conn = new SqlConnection();

            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;
                conn.Open();
                string bno1 = "";
                try
                {
                    cmd.CommandText = "SELECT itno FROM payment_register where itno=@tno and compid=@compid";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@tno", tno ?? "");
                    cmd.Parameters.AddWithValue("@compid", compid ?? "");
                    // Convert.ToString of a null scalar gives "", so with no payment row bno1 is
                    // "". A tno of "57" with a matching payment row yields "57" and blocks the
                    // edit. A tno of "" also blocks, because "" equals "".
                    bno1 = Convert.ToString(cmd.ExecuteScalar());


                }
                catch
                {
                    throw;
                }
                if (bno1 == tno)
                {
                    saudadet.Add(new Orderdet() { PNM = "Allready" });
                }
                else
                {
                    try
                    {
                        // The stored SID, PID and PNO of the existing row replace the caller's
                        // pano, opano and pid. If no row has this tno, ExecuteScalar returns null,
                        // ToString throws, and the catch keeps the caller's value. The same
                        // applies to the next two lookups. When several rows share the tno, the
                        // first value returned is used.
                        cmd.CommandText = "SELECT SID FROM item_ledger where tno=@tno and compid=@compid";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@tno", tno ?? "");
                        cmd.Parameters.AddWithValue("@compid", compid ?? "");
                        pano = cmd.ExecuteScalar().ToString();
                    }
                    catch
                    {

                    }
                    try
                    {
                        cmd.CommandText = "SELECT PID FROM item_ledger where tno=@tno and compid=@compid";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@tno", tno ?? "");
                        cmd.Parameters.AddWithValue("@compid", compid ?? "");
                        opano = cmd.ExecuteScalar().ToString();
                    }
                    catch
                    {

                    }
                    try
                    {
                        cmd.CommandText = "SELECT PNO FROM item_ledger where tno=@tno and compid=@compid";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@tno", tno ?? "");
                        cmd.Parameters.AddWithValue("@compid", compid ?? "");
                        pid = cmd.ExecuteScalar().ToString();

                    }
                    catch
                    {

                    }
                    // From here every command runs inside the transaction. tot_bill is cleared
                    // first because its subquery finds the bill through the ledger rows that the
                    // next statement deletes. Swapping the two deletes would leave the tot_bill
                    // row behind. ExecuteScalar still executes each delete; its empty result is
                    // ignored.
                    SqlTransaction tr = conn.BeginTransaction();
                    cmd.Transaction = tr;
                    cmd.CommandText = "Delete from tot_bill where ono in (select ono from item_ledger where  tno=@tno and compid=@compid)";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@tno", tno ?? "");
                    cmd.Parameters.AddWithValue("@compid", compid ?? "");
                    cmd.ExecuteScalar();
                    cmd.CommandText = "Delete from item_ledger where tno=@tno and compid=@compid";
                    cmd.ExecuteScalar();
                    // Both deletes shared @tno and @compid, so these are cleared before the insert
                    // adds its own set.
                    cmd.Parameters.Clear();
                    TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");

                    DateTime indianTime = TimeZoneInfo.ConvertTime(DateTime.Now, INDIAN_ZONE);
                    try
                    {
                        bdt = Convert.ToDateTime(bdt).ToString("dd-MM-yyyy");
                    }
                    catch
                    {

                    }

                    cmd.CommandText = "insert into item_ledger(TNO,t_date,ono,sid,pid,pno,cr_qty,rate,bhada,bhadatype,netamt,billdt,billno,compid,vno,othexp,weight  ) values(@tno, convert(varchar,@tdate,1), @oid,@pano,@opano,@pid,@qty,@rate,@bhada,@bhadatype,@netamt,@bdt,@bno,@compid, @vno, @oexp,@wt)";
                    // The caller's tno string is reused rather than a new number, so
                    // payment_register and pay_reminder rows keyed by tno still match after the
                    // edit.
                    cmd.Parameters.AddWithValue("@tno", tno ?? "");
                    cmd.Parameters.AddWithValue("@tdate", indianTime.ToString("yyyyMMdd"));
                    cmd.Parameters.AddWithValue("@oid", oid ?? "");
                    cmd.Parameters.AddWithValue("@pano", pano ?? "");
                    cmd.Parameters.AddWithValue("@opano", opano ?? "");
                    cmd.Parameters.AddWithValue("@pid", pid ?? "");
                    cmd.Parameters.AddWithValue("@qty", qty ?? "");
                    cmd.Parameters.AddWithValue("@rate", rate ?? "");
                    cmd.Parameters.AddWithValue("@bhada", bhada ?? "");
                    cmd.Parameters.AddWithValue("@bhadatype", bhadatype ?? "");
                    cmd.Parameters.AddWithValue("@netamt", netamt ?? "");
                    cmd.Parameters.AddWithValue("@bdt", bdt ?? "");
                    cmd.Parameters.AddWithValue("@bno", bno ?? "");
                    cmd.Parameters.AddWithValue("@compid", compid ?? "");
                    cmd.Parameters.AddWithValue("@vno", vno ?? "");
                    cmd.Parameters.AddWithValue("@oexp", oexp ?? "");
                    cmd.Parameters.AddWithValue("@wt", wt ?? "");
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    double remqty = 0.0;
                    try
                    {
                        remqty = Convert.ToDouble(remwt);
                    }
                    catch
                    {

                    }
                    // The tot_bill row for the old bill was deleted above. A positive remwt
                    // therefore reopens the bill for delpendingsaudadetfetch, while zero or an
                    // unreadable value closes it again under oid. If oid differs from the old bill
                    // number, the old bill stays reopened.
                    if (remqty <= 0)
                    {
                        cmd.CommandText = "insert into tot_bill  values(@oid,@compid,'')";
                        cmd.Parameters.AddWithValue("@oid", oid ?? "");
                        cmd.Parameters.AddWithValue("@compid", compid ?? "");
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                    }
                    // The deletes and inserts become permanent together. If any statement since
                    // BeginTransaction throws, Commit is skipped. Closing the connection in
                    // finally then rolls back the open transaction, so the old ledger row
                    // survives.
                    tr.Commit();

                    conn.Close();
                    saudadet.Add(new Orderdet() { PNM = "OK" });
                }
            }
            catch (Exception ex)
            {
                saudadet.Add(new Orderdet() { PNM = Fault(ex) });
            }
            finally
            {
                conn.Close();
            }
            return saudadet.ToList();
        }

        /// <summary>
        /// Works like DELEDIT but also replaces the reminder. Inside the same transaction it
        /// deletes pay_reminder rows for tno and, when remdt is not empty, inserts a new one. An
        /// edit sent without remdt therefore drops any existing reminder.
        /// </summary>
        [HttpGet]
        public IEnumerable<Orderdet> DELEDIT1(string tno, string compid, string oid, string pano, string opano, string pid, string qty, string wt, string rate, string bhada, string bhadatype, string netamt, string bdt, string bno, string vno, string oexp, string remwt,string remdt)
        {
            List<Orderdet> saudadet = new List<Orderdet>();
            SqlCommand cmd = new SqlCommand();

            SqlConnection conn = new SqlConnection();

            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;
                conn.Open();
                string bno1 = "";
                try
                {
                    cmd.CommandText = "SELECT itno FROM payment_register where itno=@tno and compid=@compid";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@tno", tno ?? "");
                    cmd.Parameters.AddWithValue("@compid", compid ?? "");
                    bno1 = Convert.ToString(cmd.ExecuteScalar());


                }
                catch
                {
                    throw;
                }
                if (bno1 == tno)
                {
                    saudadet.Add(new Orderdet() { PNM = "Allready" });
                }
                else
                {
                    try
                    {
                        cmd.CommandText = "SELECT SID FROM item_ledger where tno=@tno and compid=@compid";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@tno", tno ?? "");
                        cmd.Parameters.AddWithValue("@compid", compid ?? "");
                        pano = cmd.ExecuteScalar().ToString();
                    }
                    catch
                    {

                    }
                    try
                    {
                        cmd.CommandText = "SELECT PID FROM item_ledger where tno=@tno and compid=@compid";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@tno", tno ?? "");
                        cmd.Parameters.AddWithValue("@compid", compid ?? "");
                        opano = cmd.ExecuteScalar().ToString();
                    }
                    catch
                    {

                    }
                    try
                    {
                        cmd.CommandText = "SELECT PNO FROM item_ledger where tno=@tno and compid=@compid";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@tno", tno ?? "");
                        cmd.Parameters.AddWithValue("@compid", compid ?? "");
                        pid = cmd.ExecuteScalar().ToString();

                    }
                    catch
                    {

                    }
                    SqlTransaction tr = conn.BeginTransaction();
                    cmd.Transaction = tr;
                    cmd.CommandText = "Delete from tot_bill where ono in (select ono from item_ledger where  tno=@tno and compid=@compid)";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@tno", tno ?? "");
                    cmd.Parameters.AddWithValue("@compid", compid ?? "");
                    cmd.ExecuteScalar();
                    // Runs with the @tno and @compid still attached from the tot_bill delete; both
                    // must precede the item_ledger delete that clears them.
                    cmd.CommandText = "Delete from pay_reminder where tno=@tno and compid=@compid";
                    cmd.ExecuteScalar();
                    cmd.CommandText = "Delete from item_ledger where tno=@tno and compid=@compid";
                    cmd.ExecuteScalar();
                    cmd.Parameters.Clear();
                    TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");

                    DateTime indianTime = TimeZoneInfo.ConvertTime(DateTime.Now, INDIAN_ZONE);
                    try
                    {
                        bdt = Convert.ToDateTime(bdt).ToString("dd-MM-yyyy");
                    }
                    catch
                    {

                    }

                    cmd.CommandText = "insert into item_ledger(TNO,t_date,ono,sid,pid,pno,cr_qty,rate,bhada,bhadatype,netamt,billdt,billno,compid,vno,othexp,weight  ) values(@tno, convert(varchar,@tdate,1), @oid,@pano,@opano,@pid,@qty,@rate,@bhada,@bhadatype,@netamt,@bdt,@bno,@compid, @vno, @oexp,@wt)";
                    cmd.Parameters.AddWithValue("@tno", tno ?? "");
                    cmd.Parameters.AddWithValue("@tdate", indianTime.ToString("yyyyMMdd"));
                    cmd.Parameters.AddWithValue("@oid", oid ?? "");
                    cmd.Parameters.AddWithValue("@pano", pano ?? "");
                    cmd.Parameters.AddWithValue("@opano", opano ?? "");
                    cmd.Parameters.AddWithValue("@pid", pid ?? "");
                    cmd.Parameters.AddWithValue("@qty", qty ?? "");
                    cmd.Parameters.AddWithValue("@rate", rate ?? "");
                    cmd.Parameters.AddWithValue("@bhada", bhada ?? "");
                    cmd.Parameters.AddWithValue("@bhadatype", bhadatype ?? "");
                    cmd.Parameters.AddWithValue("@netamt", netamt ?? "");
                    cmd.Parameters.AddWithValue("@bdt", bdt ?? "");
                    cmd.Parameters.AddWithValue("@bno", bno ?? "");
                    cmd.Parameters.AddWithValue("@compid", compid ?? "");
                    cmd.Parameters.AddWithValue("@vno", vno ?? "");
                    cmd.Parameters.AddWithValue("@oexp", oexp ?? "");
                    cmd.Parameters.AddWithValue("@wt", wt ?? "");
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    double remqty = 0.0;
                    try
                    {
                        remqty = Convert.ToDouble(remwt);
                    }
                    catch
                    {

                    }
                    if (remqty <= 0)
                    {
                        cmd.CommandText = "insert into tot_bill  values(@oid,@compid,'')";
                        cmd.Parameters.AddWithValue("@oid", oid ?? "");
                        cmd.Parameters.AddWithValue("@compid", compid ?? "");
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                    }
                    // Digits are handled as in DELSAVE1. Here a bad remdt throws before Commit, so
                    // the whole edit is undone rather than left half written.
                    if ((remdt ?? "") != "")
                    {
                        remdt = remdt.Replace("/", "");
                        remdt = remdt.Replace("-", "");
                        remdt = remdt.Replace(".", "");
                        cmd.CommandText = "insert into pay_reminder values(convert(varchar,@remdt,1),@tno,@compid)";
                        cmd.Parameters.AddWithValue("@remdt", Convert.ToInt64(remdt));
                        cmd.Parameters.AddWithValue("@tno", tno ?? "");
                        cmd.Parameters.AddWithValue("@compid", compid ?? "");
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                    }
                    // One commit covers the deletes, the ledger insert, the optional tot_bill row
                    // and the optional reminder.
                    tr.Commit();

                    conn.Close();
                    saudadet.Add(new Orderdet() { PNM = "OK" });
                }
            }
            catch (Exception ex)
            {
                saudadet.Add(new Orderdet() { PNM = Fault(ex) });
            }
            finally
            {
                conn.Close();
            }
            return saudadet.ToList();
        }
    }
}
