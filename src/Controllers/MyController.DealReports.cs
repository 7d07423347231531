/*
 * Serves HTTP GET actions that read a ledger and deal registers from SQL Server and return them as
 * lists of string-only objects, plus two actions that delete a deal and change a company password.
 * Each action opens its own SqlConnection from a named connection string, runs parameterized
 * queries, fills a DataSet or runs scalar commands, and copies row values field by field. Date
 * arguments have "/", "-" and "." removed and are parsed as Int64 before binding, so "2023-04-01"
 * is sent as 20230401. An exception caught inside the try becomes an extra entry whose id or oid
 * holds Fault(e), placed after any rows already copied.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Data.SqlClient;
using System.Data;
using iTextSharp.text;
using iTextSharp.text.pdf;
using WebApplication2.Models;
using System.Net.Http.Headers;
namespace WebApplication2.Controllers
{
    public partial class MyController : ApiController
    {
        /// <summary>
        /// Returns ledger entries of party pa_no with tdate between det and det1 inclusive, ordered
        /// by date and then by numeric transaction number. Here the connection opens before the
        /// try, so a missing connection string or a failed Open throws out of the action instead of
        /// producing the Fault entry.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> achistory(string pa_no, string det,string det1)
        {
            List<Myclass> entries = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            con.ConnectionString = ConfigurationManager.ConnectionStrings["obvirixledger"].ConnectionString;
            cmd.Connection = con;
            con.Open();
            int cnt = 1;
            try
            {
                // The separators are removed inside the try, so a null or non-numeric date ends up
                // as the Fault entry. For example "01/04/2023" becomes "01042023", which
                // Convert.ToInt64 reads as 1042023, dropping the leading zero.
                det1 = det1.Replace("/", "");
                det1 = det1.Replace("-", "");
                det1 = det1.Replace(".", "");
                

                det = det.Replace("/", "");
                det = det.Replace("-", "");
                det = det.Replace(".", "");

                DataSet ds = new DataSet();
                // ORDER BY converts t_NO to INT so that transaction 10 sorts after 9 rather than
                // after 1. A non-numeric t_NO makes the query fail, and the Fault entry is
                // returned.
                SqlDataAdapter da = new SqlDataAdapter("SELECT * FROM ledger where PA_NO=@pano and tdate>=convert(varchar,@frdt,1) and tdate<=convert(varchar,@todt,1) ORDER BY  tdate, CONVERT(INT,t_NO)", con);
                da.SelectCommand.Parameters.AddWithValue("@pano", pa_no ?? "");
                da.SelectCommand.Parameters.AddWithValue("@frdt", Convert.ToInt64(det));
                da.SelectCommand.Parameters.AddWithValue("@todt", Convert.ToInt64(det1));

                da.Fill(ds, "tab");
                foreach (DataRow dt in ds.Tables["tab"].Rows)
                {
                    
                    // Both amounts start at 0 and each parse has its own empty catch. A NULL
                    // column, which ToString renders as "", or non-numeric text therefore counts
                    // as 0 instead of stopping the loop.
                    double cr = 0, dr = 0;
                    
                    try
                    {

                        cr = Convert.ToDouble(dt["cr_Amt"].ToString());
                    }
                    catch
                    {

                    }
                    try
                    {

                        dr = Convert.ToDouble(dt["dr_Amt"].ToString());
                    }
                    catch
                    {

                    }
                    // A row is listed only when exactly one side is positive. For example cr 500
                    // with dr 0 gives a "Credit" entry with mrp "500". Rows with both amounts
                    // positive, both zero, or a negative amount are left out. impcat holds the
                    // side, mrp the amount, and unit the date as dd-MMM-yy.
                    if (cr > 0 && dr == 0)
                    {
                        // A tdate that Convert.ToDateTime cannot parse throws here and ends the
                        // loop. Entries added so far stay in the list, and the Fault entry follows
                        // them.
                        entries.Add(new Myclass { id = dt["t_no"].ToString(), name = dt["narration"].ToString(), impcat = "Credit", mrp = cr.ToString(), unit = Convert.ToDateTime(dt["tdate"].ToString()).ToString("dd-MMM-yy") });
                    }
                    if (dr > 0 && cr == 0)
                    {
                        entries.Add(new Myclass { id = dt["t_no"].ToString(), name = dt["narration"].ToString(), impcat = "Debit", mrp = dr.ToString(), unit = Convert.ToDateTime(dt["tdate"].ToString()).ToString("dd-MMM-yy") });
                    }
                }
                // Calling Close here and again in finally is harmless, because SqlConnection.Close
                // accepts an already closed connection. The finally call covers the exception
                // path.
                con.Close();
            }
            catch (Exception e)
            {
                entries.Add(new Myclass { id = Fault(e) });
            }
            finally
            {
                con.Close();
            }
            return entries.ToList();
        }
        /// <summary>
        /// Lists sale deals of party pano in company compid within the date range. Each sale is
        /// joined to its purchase counterpart by tno and compid, to itemmaster for the product
        /// name, and to party_master for the opposite party named by opno. The joins are inner, so
        /// a sale with no matching purchase, item or party row is left out.
        /// </summary>
        [HttpGet]
        public IEnumerable<Orderdet> saleorder(string frdt, string todt, string pano,string compid)
        {
            List<Orderdet> deals = new List<Orderdet>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int cnt = 0;
            // These Replace calls run before the try, so a null frdt or todt throws out of the
            // action instead of producing the Fault entry. Non-numeric text fails later, inside
            // the try, at Convert.ToInt64.
            frdt = frdt.Replace("/", "");
            frdt = frdt.Replace("-", "");
            frdt = frdt.Replace(".", "");
            todt = todt.Replace("/", "");
            todt = todt.Replace("-", "");
            todt = todt.Replace(".", "");

            try
            {
                bool rec = false;
                con.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = con;
                con.Open();
                string st;
                // The purchase side's bkg_rate is aliased pbkgrt so it does not clash with the
                // sale's own bkg_rate from sr.*. Both are read by name below.
                st = "SELECT sr.*,im.pname,pm.PA_NAME,pm.PA_NO,im.pno, pr.bkg_rate as pbkgrt, pr.pbc   FROM sale_register sr, purchase_register pr, party_master pm, itemmaster im WHERE im.pno=sr.pid AND pm.PA_NO=sr.opno and im.compid=sr.compid AND pr.tno=sr.tno AND pr.compid=sr.compid AND pm.compid=sr.compid  and sr.pano=@pano  and sr.compid=@compid and sr.tdate<=convert(varchar,@todt,1) and sr.tdate>=convert(varchar,@frdt,1) order by sr.tdate";
                da = new SqlDataAdapter(st, con);
                da.SelectCommand.Parameters.AddWithValue("@pano", pano ?? "");
                da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                da.SelectCommand.Parameters.AddWithValue("@todt", Convert.ToInt64(todt));
                da.SelectCommand.Parameters.AddWithValue("@frdt", Convert.ToInt64(frdt));
                cnt++;
                // cnt is 1 at this point, so the table is named "tab1". The Rows lookup must build
                // the same name.
                da.Fill(ds, "tab" + cnt.ToString());
                foreach (DataRow dt in ds.Tables["tab" + cnt.ToString()].Rows)
                {
                    // sdt stays "NA" when the column is NULL or not a date. Otherwise it is
                    // reformatted as yyyy-MM-dd, for example 2023-04-15.
                    string sdt = "NA";
                    try
                    {
                        sdt = Convert.ToDateTime(dt["sdt"].ToString()).ToString("yyyy-MM-dd");
                    }
                    catch
                    {
                    }
                    // PPANM and PPANO hold the opposite party's name and number, taken from opno.
                    // Both sides' booking rates are returned, as sbkg and pbkg, and tdate is
                    // formatted as dd-MM-yy.
                    deals.Add(new Orderdet { oid = dt["tno"].ToString(), stat = dt["stat"].ToString(), pid = dt["pid"].ToString(), PNM = dt["pname"].ToString(), PPANM = dt["PA_NAME"].ToString(), PPANO = dt["OPNO"].ToString(), qty = dt["QTY"].ToString(), price = dt["RATE"].ToString(), pkg = dt["PACKAGING_in_qlt"].ToString(),sbc=dt["sbc"].ToString(),sbkg=dt["bkg_rate"].ToString(),pbkg=dt["pbkgrt"].ToString(),pbc=dt["pbc"].ToString(), det = Convert.ToDateTime(dt["tdate"].ToString()).ToString("dd-MM-yy"), brand = dt["brand"].ToString(), wt = dt["wt"].ToString(), remark = dt["terms"].ToString(), sdt = sdt });
                }
                con.Close();
            }
            catch (Exception e)
            {
                deals.Add(new Orderdet { oid = Fault(e) });

            }
            finally
            {
                con.Close();
            }
            return deals.ToList();
        }
        /// <summary>
        /// Totals, for each item sold by company compid within the date range, the quantity and
        /// weight that are Pending and those that are Confirm. The outer query gives one row per
        /// distinct pname and pid, and four correlated subqueries sum the matching sale_register
        /// rows for that pid. Rows with any other stat put the item on the list without adding to
        /// either total.
        /// </summary>
        [HttpGet]
        public IEnumerable<Orderdet> itemorder(string frdt, string todt, string compid)
        {
            List<Orderdet> items = new List<Orderdet>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int cnt = 0;
            frdt = frdt.Replace("/", "");
            frdt = frdt.Replace("-", "");
            frdt = frdt.Replace(".", "");
            todt = todt.Replace("/", "");
            todt = todt.Replace("-", "");
            todt = todt.Replace(".", "");

            try
            {
                bool rec = false;
                con.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = con;
                con.Open();
                string qty1, qty2, wt1, wt2;
                // All four subqueries use the same @compid, @frdt and @todt as the outer query, so
                // one binding of each serves the whole statement. qty and wt are cast to float
                // before summing.
                qty1 = "(select sum(Convert(float,qty)) from sale_register where pid=sr.pid and stat='Pending'  and compid=@compid and tdate<=convert(varchar,@todt,1) and tdate>=convert(varchar,@frdt,1))";
                qty2 = "(select sum(Convert(float,qty)) from sale_register where pid=sr.pid and stat='Confirm'  and compid=@compid and tdate<=convert(varchar,@todt,1) and tdate>=convert(varchar,@frdt,1))";
                wt1 = "(select sum(Convert(float,wt)) from sale_register where pid=sr.pid and stat='Pending'  and compid=@compid and tdate<=convert(varchar,@todt,1) and tdate>=convert(varchar,@frdt,1))";
                wt2 = "(select sum(Convert(float,wt)) from sale_register where pid=sr.pid and stat='Confirm'  and compid=@compid and tdate<=convert(varchar,@todt,1) and tdate>=convert(varchar,@frdt,1))";
                string st;
                st = "SELECT distinct im.pname, sr.pid, "+qty1+" as Pending, "+qty2+" as Confirm, "+wt1+" as Pendingwt, "+wt2+" as Confirmwt  FROM sale_register sr, itemmaster im WHERE im.pno=sr.pid and im.compid=sr.compid    and sr.compid=@compid and sr.tdate<=convert(varchar,@todt,1) and sr.tdate>=convert(varchar,@frdt,1) order by im.pname";
                da = new SqlDataAdapter(st, con);
                da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                da.SelectCommand.Parameters.AddWithValue("@todt", Convert.ToInt64(todt));
                da.SelectCommand.Parameters.AddWithValue("@frdt", Convert.ToInt64(frdt));
                cnt++;
                da.Fill(ds, "tab" + cnt.ToString());
                foreach (DataRow dt in ds.Tables["tab" + cnt.ToString()].Rows)
                {
                    double pnd = 0, con1=0,pndwt=0,conwt=0;
                    try
                    {
                        pnd = Convert.ToDouble(dt["Pending"].ToString());
                    }
                    catch { }
                    try
                    {
                        con1 = Convert.ToDouble(dt["Confirm"].ToString());
                    }
                    catch { }
                    try
                    {
                        pndwt = Convert.ToDouble(dt["Pendingwt"].ToString());
                    }
                    catch { }
                    try
                    {
                        conwt = Convert.ToDouble(dt["Confirmwt"].ToString());
                    }
                    catch { }
                    // The totals are stored in fields with unrelated names, and callers must read
                    // them this way: PPANM holds the pending quantity, qty the confirmed quantity,
                    // brand the pending weight and wt the confirmed weight.
                    items.Add(new Orderdet { pid = dt["pid"].ToString(), PNM = dt["pname"].ToString(), PPANM = pnd.ToString(), qty = con1.ToString(), brand= pndwt.ToString(), wt = conwt.ToString()});
                }
                con.Close();
            }
            catch (Exception e)
            {
                items.Add(new Orderdet { oid = Fault(e) });

            }
            finally
            {
                con.Close();
            }
            return items.ToList();
        }
        /// <summary>
        /// Mirrors saleorder from the purchase side. It lists purchase deals of party pano, joined
        /// to the sale with the same tno and compid, to itemmaster through the sale's pid, and to
        /// party_master for the party named by the purchase's opno. The sale's bkg_rate is aliased
        /// sbkgrt and its sbc is selected, so both sides' rates are returned; the opposite party
        /// goes into SPANM and SPANO.
        /// </summary>
        [HttpGet]
        public IEnumerable<Orderdet> purchaseorder(string frdt, string todt, string pano,string compid)
        {
            List<Orderdet> deals = new List<Orderdet>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int cnt = 0;
            frdt = frdt.Replace("/", "");
            frdt = frdt.Replace("-", "");
            frdt = frdt.Replace(".", "");
            todt = todt.Replace("/", "");
            todt = todt.Replace("-", "");
            todt = todt.Replace(".", "");

            try
            {
                bool rec = false;
                con.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = con;
                con.Open();
                string st;
                st = "SELECT pr.*,im.pname,pm.PA_NAME,pm.PA_NO,im.pno, sr.bkg_rate as sbkgrt, sr.sbc   FROM sale_register sr, purchase_register pr, party_master pm, itemmaster im WHERE im.pno=sr.pid AND pm.PA_NO=pr.opno and im.compid=pr.compid AND sr.tno=pr.tno AND sr.compid=pr.compid AND pm.compid=pr.compid  and pr.pano=@pano  and pr.compid=@compid and pr.tdate<=convert(varchar,@todt,1) and pr.tdate>=convert(varchar,@frdt,1) order by pr.tdate";
                da = new SqlDataAdapter(st, con);
                da.SelectCommand.Parameters.AddWithValue("@pano", pano ?? "");
                da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                da.SelectCommand.Parameters.AddWithValue("@todt", Convert.ToInt64(todt));
                da.SelectCommand.Parameters.AddWithValue("@frdt", Convert.ToInt64(frdt));
                cnt++;
                da.Fill(ds, "tab" + cnt.ToString());
                foreach (DataRow dt in ds.Tables["tab" + cnt.ToString()].Rows)
                {
                    string sdt = "NA";
                    try
                    {
                        sdt = Convert.ToDateTime(dt["sdt"].ToString()).ToString("yyyy-MM-dd");
                    }
                    catch
                    {
                    }
                    deals.Add(new Orderdet { oid = dt["tno"].ToString(), stat = dt["stat"].ToString(), pid = dt["pid"].ToString(), PNM = dt["pname"].ToString(), SPANM = dt["PA_NAME"].ToString(), SPANO = dt["OPNO"].ToString(), qty = dt["QTY"].ToString(), price = dt["RATE"].ToString(), pkg = dt["PACKAGING_in_qtl"].ToString(), sbc = dt["sbc"].ToString(), sbkg = dt["sbkgrt"].ToString(), pbkg = dt["bkg_rate"].ToString(), pbc = dt["pbc"].ToString(),det = Convert.ToDateTime(dt["tdate"].ToString()).ToString("dd-MM-yy"), brand = dt["brand"].ToString(), wt = dt["wt"].ToString(), remark = dt["terms"].ToString(), sdt = sdt });
                }
                con.Close();
            }
            catch (Exception e)
            {
                deals.Add(new Orderdet { oid = Fault(e) });

            }
            finally
            {
                con.Close();
            }
            return deals.ToList();
        }
        /// <summary>
        /// Deletes deal oid of company compid only when item_ledger has no row with ono equal to
        /// oid and a non-null cr_qty, and then returns remark "OK". Otherwise it returns "NO" and
        /// deletes nothing.
        /// </summary>
        [HttpGet]
        public IEnumerable<Orderdet> orderdel(string oid,string compid)
        {
            List<Orderdet> result = new List<Orderdet>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int cnt = 0;

            try
            {
                bool rec = false;
                con.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = con;
                con.Open();
                // Queued rows are stamped with the current date in India Standard Time.
                // FindSystemTimeZoneById throws if the host lacks this zone id, which produces the
                // Fault entry before anything is read or deleted.
                var istTimeZone = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
                DateTime ist = TimeZoneInfo.ConvertTime(DateTime.Now, istTimeZone);

                // @oid and @compid are bound once and reused by each following statement as
                // CommandText changes, up to the Parameters.Clear below.
                cmd.Parameters.AddWithValue("@oid", oid ?? "");
                cmd.Parameters.AddWithValue("@compid", compid ?? "");

                string r1="";
                try
                {
                    cmd.CommandText = "SELECT tno FROM item_ledger where ono=@oid and cr_qty is not null";
                    // ExecuteScalar returns null when no row matches, and Convert.ToString turns
                    // null or DBNull into "". An empty r1 therefore means the order has no such
                    // ledger row. The catch only rethrows.
                    r1 = Convert.ToString(cmd.ExecuteScalar());
                }
                catch
                {
                    throw;
                }
                if(r1=="")
                {
                    string r2 = "";
                    try
                    {
                        // offtno has to be read before the deletes below, because the sale row
                        // that holds it is removed next. An empty r2 means there is no linked
                        // transaction.
                        cmd.CommandText = "Select offtno FROM sale_Register where tno=@oid and compid=@compid";
                        r2 = Convert.ToString(cmd.ExecuteScalar());
                    }
                    catch
                    {
                        throw;
                    }
                    // The sale and purchase halves of the deal share the tno, so both are deleted
                    // here. ExecuteScalar runs each DELETE, and its return value is ignored.
                    cmd.CommandText = "Delete from sale_Register where tno=@oid and compid=@compid";
                    cmd.ExecuteScalar();
                    cmd.CommandText = "Delete from purchase_Register where tno=@oid and compid=@compid";
                    cmd.ExecuteScalar();
                    // The linked transaction's two deletes are not run here. They are stored as
                    // statement text in onquerymaster, with the IST date as yyyyMMdd and the
                    // status 'Pending'. The VALUES list is positional, so it must match that
                    // table's column order.
                    if (r2 != "")
                    {
                        string r3, r4;
                        r3 = "Delete from purchase_Register where tno='" + r2 + "'";
                        r4 = "Delete from sale_Register where tno='" + r2 + "'";
                        cmd.CommandText = "insert into onquerymaster values(@a,convert(varchar," + ist.ToString("yyyyMMdd") +"),'Pending',@compid)";
                        cmd.Parameters.AddWithValue("@a", r3);
                        cmd.ExecuteNonQuery();
                        // Clear removes @oid and @compid along with @a. That is why the second
                        // insert binds @compid again before adding @a for r4.
                        cmd.Parameters.Clear();

                        cmd.CommandText = "insert into onquerymaster values(@a,convert(varchar," + ist.ToString("yyyyMMdd") + "),'Pending',@compid)";
                        cmd.Parameters.AddWithValue("@compid", compid ?? "");
                        cmd.Parameters.AddWithValue("@a", r4);
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                    }
                    result.Add(new Orderdet { remark = "OK"});
                }
                else
                {
                    result.Add(new Orderdet { remark = "NO" });
                }
                con.Close();
            }
            catch (Exception e)
            {
                result.Add(new Orderdet { oid = Fault(e) });

            }
            finally
            {
                con.Close();
            }
            return result.ToList();
        }
        /// <summary>
        /// Changes company compid's password. It reads comp_master.pwd for that cid, and only when
        /// it exactly matches oldpwd (case-sensitive) does it write newpwd and return name "ok";
        /// otherwise it returns "Invalid".
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> pwdchng(string oldpwd,string newpwd, string compid)
        {
            List<Myclass> result = new List<Myclass>();
            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int cnt = 0;
            bool rec = false;

            try
            {
              
                con.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = con;
                con.Open();
                string pd = "";
                cmd.Parameters.AddWithValue("@compid", compid ?? "");
                cmd.CommandText = "SELECT pwd FROM comp_master where cid=@compid";
                // ExecuteScalar returns null for an unknown compid, so ToString throws. The caller
                // then gets the Fault entry with empty id and impcat instead of "Invalid".
                pd = cmd.ExecuteScalar().ToString();
                if (pd == oldpwd)
                {
                    cmd.CommandText = "update comp_master set pwd=@a where cid=@compid";
                    // @compid is still bound from the SELECT, so the UPDATE changes the same row
                    // whose password was checked.
                    cmd.Parameters.AddWithValue("@a", newpwd);
                    cmd.ExecuteScalar();

                    result.Add(new Myclass { name = "ok"   });
                }
                else
                {
                    result.Add(new Myclass {name="Invalid" });
                }
                con.Close();
            }
            catch (Exception e)
            {
                result.Add(new Myclass { name=Fault(e), id="" ,impcat=""});

            }
            finally
            {
                con.Close();
            }
            return result.ToList();
        }

        private List<Myclass> emp = new List<Myclass>();
    }
}
