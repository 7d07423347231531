/*
 * Serves HTTP GET endpoints that list, detail and delete delivery entries in item_ledger and work
 * out what is still unpaid on bills, all through the connection string named Brokers. Each method
 * makes its own connection and adapter, fills a DataSet table named tab, and copies each row into
 * Del_Details, Myclass or Orderdet objects with every value turned into a string. The two party
 * searches and the two pending-payment fetches share one rule for an unpaid entry: its tno is
 * absent from bill_payment for the same ono. Within each pair the seller (sid) and purchaser (pid)
 * roles are swapped. Error handling differs per method: a sentinel row, whatever rows were already
 * collected, or the exception passed to the caller.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Web.Http;
using System.Collections.Generic;
using WebApplication2.Models;
using System.Linq;

namespace WebApplication2.Controllers
{
    public partial class MyController : ApiController
    {
        /// <summary>
        /// Lists credit-side ledger entries for one company between two dates, with seller,
        /// purchaser and item names resolved by correlated subqueries. Any failure, including a
        /// null frdt or todt, ends in the catch. The caller then gets the rows collected so far
        /// plus one sentinel entry whose tno is empty.
        /// </summary>
        [HttpGet]
        public IEnumerable<Del_Details> dellist(string compid,string frdt,string todt)
        {
            List<Del_Details> deliveries = new List<Del_Details>();
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter();
            System.Data.DataSet ds = new System.Data.DataSet();
            int i = 0;
            bool st = false;
            try
            {
                // A missing Brokers entry throws NullReferenceException here, which the catch
                // below turns into the sentinel row.
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;
                conn.Open();
                TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
                DateTime indianTime = TimeZoneInfo.ConvertTime(System.DateTime.Now, INDIAN_ZONE);
                // Separators are stripped so only digits reach the @frdt and @todt parameters; for
                // example 12.34.56 and 12/34/56 both become 123456. The query compares that text
                // against T_date through Convert(varchar, …, 1).
                frdt = frdt.Replace("/", "");
                frdt = frdt.Replace("-", "");
                frdt = frdt.Replace(".", "");
                todt = todt.Replace("/", "");
                todt = todt.Replace("-", "");
                todt = todt.Replace(".", "");
                // Each lookup is also filtered by compid, so a party or item number is matched
                // only within the same company; a number with no master row yields a null name and
                // an empty string below.
                string seller = "(SELECT PA_NAME FROM party_master where PA_NO=il.sid and compid=@compid)";
                string purchaser = "(SELECT PA_NAME FROM party_master where PA_NO=il.pid and compid=@compid)";
                string impcat = "(SELECT pname FROM itemmaster where PNO=il.pno and compid=@compid)";
                // The dr_qty and ISNUMERIC(cr_qty) conditions keep only rows that carry a numeric
                // credit quantity and no debit quantity.
                da = new System.Data.SqlClient.SqlDataAdapter("SELECT il.tno,il.T_date, il.ono, il.sid, il.pid, il.pno, il.cr_qty, il.rate, il.billno, il.netamt, il.vno, il.weight, (" + seller + ") as Seller, (" + purchaser + ") as Purchaser, (" + impcat + ") as Item FROM item_ledger il where il.T_date<=Convert(varchar,@todt,1) and il.T_date>=Convert(varchar,@frdt,1) and il.compid=@compid and (il.dr_qty is null or il.dr_qty='') and ISNUMERIC(il.cr_qty)=1", conn);
                da.SelectCommand.Parameters.AddWithValue("@todt", todt);
                da.SelectCommand.Parameters.AddWithValue("@frdt", frdt);
                // A null compid is sent as an empty string, which matches only rows whose compid
                // is empty.
                da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
 da.Fill(ds, "tab");
                foreach (System.Data.DataRow dr in ds.Tables["tab"].Rows)
                {
                    // T_date is round-tripped through its string form and reformatted as
                    // dd-MMM-yy. A value that will not parse throws and lands in the catch. The
                    // lookup dr["purchaser"] finds the Purchaser alias because DataRow column
                    // lookup falls back to a case-insensitive match.
                    deliveries.Add(new Del_Details()
                    {
                        tno = dr["tno"].ToString(),
                    tdate=Convert.ToDateTime(dr["T_date"].ToString()).ToString("dd-MMM-yy"),
                    ono = dr["ono"].ToString(),
                    vno = dr["vno"].ToString(),
                        rate = dr["rate"].ToString(),
                        qty = dr["cr_qty"].ToString(),
                        wt = dr["weight"].ToString(),
                        amt = dr["netamt"].ToString(),
                        purchaser = dr["purchaser"].ToString(),
                        seller = dr["Seller"].ToString(),
                        item = dr["Item"].ToString(),
                        billno = dr["billno"].ToString()
                    });
                }
                // Close is called here and again in finally; closing an already closed
                // SqlConnection does nothing, so the second call is harmless.
                conn.Close();
            }
            catch (Exception ex)
            {
                // The sentinel is appended after any rows already added, so a failure partway
                // through the loop returns a partial list ending in an entry with an empty tno.
                deliveries.Add(new Del_Details() {tno="" });
            }
            finally
            {
                conn.Close();
            }

            return deliveries.ToList();
        }
        /// <summary>
        /// Same query, mapping and sentinel behaviour as dellist, narrowed to entries whose seller
        /// id (sid) equals pano.
        /// </summary>
        [HttpGet]
        public IEnumerable<Del_Details> partydellist(string compid, string frdt, string todt,string pano)
        {
            List<Del_Details> deliveries = new List<Del_Details>();
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter();
            System.Data.DataSet ds = new System.Data.DataSet();
            int i = 0;
            bool st = false;
            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;
                conn.Open();
                TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
                DateTime indianTime = TimeZoneInfo.ConvertTime(System.DateTime.Now, INDIAN_ZONE);
                frdt = frdt.Replace("/", "");
                frdt = frdt.Replace("-", "");
                frdt = frdt.Replace(".", "");
                todt = todt.Replace("/", "");
                todt = todt.Replace("-", "");
                todt = todt.Replace(".", "");
                string seller = "(SELECT PA_NAME FROM party_master where PA_NO=il.sid and compid=@compid)";
                string purchaser = "(SELECT PA_NAME FROM party_master where PA_NO=il.pid and compid=@compid)";
                string impcat = "(SELECT pname FROM itemmaster where PNO=il.pno and compid=@compid)";
                da = new System.Data.SqlClient.SqlDataAdapter("SELECT il.tno,il.T_date, il.ono, il.sid, il.pid, il.pno, il.cr_qty, il.rate, il.billno, il.netamt, il.vno, il.weight, (" + seller + ") as Seller, (" + purchaser + ") as Purchaser, (" + impcat + ") as Item FROM item_ledger il where il.T_date<=Convert(varchar,@todt,1) and il.T_date>=Convert(varchar,@frdt,1) and il.compid=@compid and (il.dr_qty is null or il.dr_qty='') and il.sid=@pano and ISNUMERIC(il.cr_qty)=1", conn);
                da.SelectCommand.Parameters.AddWithValue("@todt", todt);
                da.SelectCommand.Parameters.AddWithValue("@frdt", frdt);
                da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                // A null pano becomes an empty string and so matches only ledger rows whose sid is
                // empty.
                da.SelectCommand.Parameters.AddWithValue("@pano", pano ?? "");
 da.Fill(ds, "tab");
                foreach (System.Data.DataRow dr in ds.Tables["tab"].Rows)
                {
                    deliveries.Add(new Del_Details()
                    {
                        tno = dr["tno"].ToString(),
                        tdate = Convert.ToDateTime(dr["T_date"].ToString()).ToString("dd-MMM-yy"),
                        ono = dr["ono"].ToString(),
                        vno = dr["vno"].ToString(),
                        rate = dr["rate"].ToString(),
                        qty = dr["cr_qty"].ToString(),
                        wt = dr["weight"].ToString(),
                        amt = dr["netamt"].ToString(),
                        purchaser = dr["purchaser"].ToString(),
                        seller = dr["Seller"].ToString(),
                        item = dr["Item"].ToString(),
                        billno = dr["billno"].ToString()
                    });
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                deliveries.Add(new Del_Details() { tno = "" });
            }
            finally
            {
                conn.Close();
            }

            return deliveries.ToList();
        }
        /// <summary>
        /// Returns the full detail of one delivery entry joined to its sale_register order (sr.tno
        /// = il.ono). It also gives the quantity and weight already delivered against the same
        /// order and item by other entries. There is no catch here, so any error other than the
        /// guarded conversions reaches the caller after finally closes the connection.
        /// </summary>
        [HttpGet]
        public IEnumerable<Del_Details> deldet(string compid, string tno)
        {
            List<Del_Details> deliveries = new List<Del_Details>();
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter();
            System.Data.DataSet ds = new System.Data.DataSet();
            int i = 0;
            bool st = false;
            try
            {
            conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
            cmd.Connection = conn;
            conn.Open();
            TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
            DateTime indianTime = TimeZoneInfo.ConvertTime(System.DateTime.Now, INDIAN_ZONE);
            string seller = "(SELECT PA_NAME FROM party_master where PA_NO=il.sid and compid=@compid)";
            string purchaser = "(SELECT PA_NAME FROM party_master where PA_NO=il.pid and compid=@compid)";
            string impcat = "(SELECT pname FROM itemmaster where PNO=il.pno and compid=@compid)";
            // This is used as a scalar subquery, so it must find at most one pay_reminder row per
            // tno; more than one makes SQL Server raise an error for the whole query.
            string schdt = "(SELECT schdt FROM  pay_reminder where tno=il.tno and compid=@compid)";

            // Bill date style 103 is day/month/year. The comma join with sale_register yields no
            // rows when the entry's ono has no matching order, and then the method returns an
            // empty list.
            da = new System.Data.SqlClient.SqlDataAdapter("SELECT il.tno,il.T_date, il.ono, il.sid, il.pid, il.pno, il.cr_qty, il.rate, il.billno, il.netamt, il.vno, il.weight,  (" + impcat + ") as Item, Convert(datetime,il.billdt,103) as billdt, il.bhada, il.bhadatype, il.othexp, sr.tdate as odt, sr.brand, sr.packaging_in_qlt as pkg, sr.qty, sr.wt, ("+schdt+") as schdt FROM item_ledger il, sale_register sr where   sr.tno=il.ono and il.tno=@tno  and il.compid=@compid and (il.dr_qty is null or il.dr_qty='') and ISNUMERIC(il.cr_qty)=1", conn);
            da.SelectCommand.Parameters.AddWithValue("@tno", tno ?? "");
            da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
 da.Fill(ds, "tab");
            foreach (System.Data.DataRow dr in ds.Tables["tab"].Rows)
            {
                double rettot = 0, retwt = 0;
                // The single cmd is reused for every row, so its parameters are cleared first;
                // adding @ono again without clearing would throw for a duplicate parameter name.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@ono", dr["ono"].ToString());
                cmd.Parameters.AddWithValue("@compid", compid ?? "");
                cmd.Parameters.AddWithValue("@pno", dr["pno"].ToString());
                cmd.Parameters.AddWithValue("@tno", tno ?? "");
                try
                {
                    cmd.CommandText = "select sum(convert(float,CR_qty)) from item_ledger where ono=@ono  and compid=@compid and pno=@pno and ISNUMERIC(cr_qty)=1 and tno!=@tno  ";
                    rettot = Convert.ToDouble(cmd.ExecuteScalar().ToString());
                }
                catch
                {
                }
                try
                {
                    // Same pattern for weight; rows still qualify by a numeric cr_qty. A weight
                    // value SQL cannot convert to float fails the whole statement and leaves retwt
                    // at 0.
                    cmd.CommandText = "select sum(convert(float,wEIGHt)) from item_ledger where ono=@ono  and compid=@compid and pno=@pno and ISNUMERIC(cr_qty)=1  and tno!=@tno";
                    retwt = Convert.ToDouble(cmd.ExecuteScalar().ToString());
                }
                catch
                {
                }
                // A null billdt becomes "" and fails Convert.ToDateTime, so billdate is sent as an
                // empty string rather than stopping the row.
                string billdt = "";
                try
                {
                    billdt = Convert.ToDateTime(dr["billdt"].ToString()).ToString("yyyy-MM-dd");
                }
                catch
                {
                    
                }
                // An empty schedule date is passed through untouched. A non-empty one is
                // reformatted as yyyy-MM-dd, or kept as the raw text if it does not parse.
                string schdte = dr["schdt"].ToString();
                if(schdte!="")
                {
                    try {
                        schdte = Convert.ToDateTime(schdte).ToString("yyyy-MM-dd");
                    }
                    catch
                    {
                    }
                }
                    // Unlike billdt and schdt, T_date and the order date odt are converted without
                    // a guard, so one unparsable value throws out of the method. qty1/wt1 come
                    // from the sale_register order and qty2/wt2 from the other entries summed
                    // above.
                    deliveries.Add(new Del_Details()
                    {
                        tno = dr["tno"].ToString(),
                        tdate = Convert.ToDateTime(dr["T_date"].ToString()).ToString("dd-MMM-yy"),
                        ono = dr["ono"].ToString(),
                        odate = Convert.ToDateTime(dr["odt"].ToString()).ToString("dd-MMM-yy"),
                        vno = dr["vno"].ToString(),
                        rate = dr["rate"].ToString(),
                        pkg = dr["pkg"].ToString(),
                        qty = dr["cr_qty"].ToString(),
                        wt = dr["weight"].ToString(),
                        qty1 = dr["qty"].ToString(),
                        wt1 = dr["wt"].ToString(),
                        qty2 =rettot.ToString(),
                        wt2 = retwt.ToString(),
                        bhada = dr["bhada"].ToString(),
                        bhadatype = dr["bhadatype"].ToString(),
                        oexp = dr["othexp"].ToString(),
                        billdate = billdt,
                        amt = dr["netamt"].ToString(),
                        item = dr["Item"].ToString(),
                        billno = dr["billno"].ToString(),
                        brand = dr["brand"].ToString(),
                        schdt= schdte
                    });
                
                }
                conn.Close();
            }
            finally
            {
                conn.Close();
            }
            
            return deliveries.ToList();
        }
        /// <summary>
        /// Deletes one delivery entry and its dependent tot_bill and pay_reminder rows unless
        /// payment_register already has a row whose itno equals the tno. The outcome comes back in
        /// the bhada field of a single Del_Details, as "Allready" or "OK". Errors propagate to the
        /// caller.
        /// </summary>
        [HttpGet]
        public IEnumerable<Del_Details> deldeldeta(string compid, string tno)
        {
            List<Del_Details> result = new List<Del_Details>();
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter();
            System.Data.DataSet ds = new System.Data.DataSet();
            int i = 0;
            bool st = false;
            try
            {
            conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
            cmd.Connection = conn;
            conn.Open();
            TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
            DateTime indianTime = TimeZoneInfo.ConvertTime(System.DateTime.Now, INDIAN_ZONE);
            string pyid = "";
            // Both parameters are added once and serve the lookup and all three delete statements
            // that follow.
            cmd.Parameters.AddWithValue("@tno", tno ?? "");
            cmd.Parameters.AddWithValue("@compid", compid ?? "");
            try
            {
                // ExecuteScalar returns null when no payment row exists, and
                // Convert.ToString(null) gives "", so an unpaid entry leaves pyid empty.
                cmd.CommandText = "SELECT itno FROM payment_register where itno=@tno and compid=@compid";
                pyid = Convert.ToString(cmd.ExecuteScalar());
            }
            catch
            {
                throw;
            }
            // The check is an exact string match. When tno is an empty string, pyid "" equals it
            // and the method answers "Allready" without deleting. When tno is null, the comparison
            // fails and the deletes run with @tno set to "".
            if (pyid == tno)
            {

                result.Add(new Del_Details() { bhada = "Allready" });
            }
            else
            {
                // tot_bill must be cleared first because its subquery reads ono values from
                // item_ledger; deleting the ledger rows earlier would leave the subquery empty and
                // orphan the tot_bill rows. This filter also removes tot_bill rows of the same ono
                // for every company.
                cmd.CommandText = "Delete from tot_bill where ono in (select ono from item_ledger where  tno=@tno and compid=@compid)";
                cmd.ExecuteScalar();
                
                cmd.CommandText = "Delete from pay_reminder where tno=@tno and compid=@compid";
                cmd.ExecuteScalar();
                // Each delete runs as its own statement; if one throws, the earlier ones have
                // already taken effect.
                cmd.CommandText = "Delete from item_ledger where tno=@tno and compid=@compid";
                cmd.ExecuteScalar();
                result.Add(new Del_Details() { bhada = "OK" });

            }
            conn.Close();
            }
            finally
            {
                conn.Close();
            }
            return result.ToList();
        }
        /// <summary>
        /// Returns the Sale or Both parties who appear as seller (sid) on ledger entries bought by
        /// party opano that have no bill_payment row for their order. Any error is swallowed and
        /// the rows collected so far, possibly none, are returned.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> paymentsellerpartysearch(string compid, string opano)
        {
            List<Myclass> parties = new List<Myclass>();
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter();
            System.Data.DataSet ds = new System.Data.DataSet();
            int i = 0;
            bool st = false;
            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                // The connection is never opened explicitly; DataAdapter.Fill opens a closed
                // connection itself and closes it again afterwards.
                cmd.Connection = conn;

                // The NOT IN subquery is correlated on ono, so an entry counts as unpaid only if
                // its tno is missing from bill_payment rows for that same order.
                string query = "Select sid  from item_ledger where pid=@opano and compid=@compid  and tno NOT IN(select TNO from bill_payment where ono=item_ledger.ono)";

                
                 // IN removes duplicates, so a seller with many unpaid entries is listed once, and
                 // results are sorted by name.
                 da = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM party_master where  compid=@compid and (actype='Sale' or actype='Both') and PA_NO IN("+query+") order by PA_NAME", conn);
                da.SelectCommand.Parameters.AddWithValue("@opano", opano ?? "");
                da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                da.Fill(ds, "tab");
                foreach (System.Data.DataRow dr in ds.Tables["tab"].Rows)
                {
                    // The Myclass fields are reused as carriers: impcat holds the address and mrp
                    // the contact number.
                    parties.Add(new Myclass()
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
            return parties.ToList();
        }
        /// <summary>
        /// Mirror of paymentsellerpartysearch: parties of type Purchase or Both who appear as
        /// purchaser (pid) on unpaid ledger entries sold by party opano.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> paymentpurchasepartysearch(string compid, string opano)
        {
            List<Myclass> parties = new List<Myclass>();
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter();
            System.Data.DataSet ds = new System.Data.DataSet();
            int i = 0;
            bool st = false;
            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;

                // Here opano is matched against sid, the reverse of the seller search, and pid is
                // collected.
                string query = "Select pid  from item_ledger where sid=@opano and compid=@compid  and tno NOT IN(select TNO from bill_payment where ono=item_ledger.ono)";


                da = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM party_master where  compid=@compid and (actype='Purchase' or actype='Both') and PA_NO IN(" + query + ") order by PA_NAME", conn);
                da.SelectCommand.Parameters.AddWithValue("@opano", opano ?? "");
                da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                da.Fill(ds, "tab");
                foreach (System.Data.DataRow dr in ds.Tables["tab"].Rows)
                {
                    parties.Add(new Myclass()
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
            return parties.ToList();
        }
        /// <summary>
        /// Lists unpaid ledger bills where pano is the seller and opano the purchaser, each with
        /// its net amount and the balance left after payments and deductions in payment_register. A
        /// tno that Convert(int, …) cannot handle, or any other failure, is swallowed and the rows
        /// built so far are returned.
        /// </summary>
        [HttpGet]
        public IEnumerable<Orderdet> delpendingpaymentfetch(string compid, string opano, string pano)
        {
            List<Orderdet> pendingBills = new List<Orderdet>();
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter();
            System.Data.DataSet ds = new System.Data.DataSet();
            int i = 0;
            bool st = false;
            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;
                conn.Open();
                string sono = "Select distinct opno  from sale_register where pano=@opano  and compid=@compid  and tno NOT IN(select ono from tot_bill)";

                // DISTINCT applies to all five columns, so one tno whose rows differ in billdt,
                // billno, ono or netamt is returned once for each distinct combination.
                da = new System.Data.SqlClient.SqlDataAdapter("Select distinct Convert(int,tno) as tno ,billdt,billno,ono,netamt  from item_ledger where sid=@pano and pid=@opano and compid=@compid  and tno NOT IN(select TNO from bill_payment where ono=item_ledger.ono) order by Convert(int,tno)", conn);
                da.SelectCommand.Parameters.AddWithValue("@pano", pano ?? "");
                da.SelectCommand.Parameters.AddWithValue("@opano", opano ?? "");
                da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                da.Fill(ds, "tab");
                foreach (System.Data.DataRow dr in ds.Tables["tab"].Rows)
                {
                    // Both values start from netamt; net keeps it and paid becomes the balance. If
                    // netamt is not a number, both stay 0.
                    double paid = 0,net=0;
                    try {
                        paid = (Convert.ToDouble(dr["netamt"].ToString()));
                        net = (Convert.ToDouble(dr["netamt"].ToString()));
                    }
                    catch
                    {
                    }
                    // Parameters are reset per bill because the shared cmd carries the previous
                    // bill's values.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@tno", dr["tno"].ToString());
                    cmd.Parameters.AddWithValue("@compid", compid ?? "");
                    cmd.Parameters.AddWithValue("@ono", dr["ono"].ToString());
                    try
                    {
                        // Payments are matched by iTNO against the ledger tno and by vno against
                        // the ledger ono.
                        cmd.CommandText = "SELECT SUM(Convert(float,AMOUNT)) FROM payment_register WHERE iTNO=@tno  and compid=@compid and vno=@ono";
                        paid -= Convert.ToDouble(cmd.ExecuteScalar());
                    }
                    catch
                    {
                    }
                    try {
                        // Adds the three deduction sums in SQL. If any one of them is NULL, the
                        // whole sum is NULL and no deduction is taken. Example: netamt 1000,
                        // payments 600, deductions 30 + 20 + 0 gives price 350 and qty 1000.
                        cmd.CommandText = "SELECT (SUM(Convert(float,vatav))+SUM(Convert(float,freight))+SUM(Convert(float,otherdisc)) ) as deduction FROM payment_register WHERE iTNO=@tno  and compid=@compid and vno=@ono";
                        paid -=Convert.ToDouble( cmd.ExecuteScalar());
                    }
                    catch
                    {
                    }
                    string pa = "";
                    double amt3 = 0, famt = 0;
                    // Orderdet fields are reused: oid is the tno, det the raw bill date text,
                    // price the balance, qty the net amount and brand the bill number. Fully
                    // settled bills are still listed, with a balance of 0 or below.
                    pendingBills.Add(new Orderdet()
                    {
                        oid = dr["tno"].ToString(),
                        det = dr["billdt"].ToString(),
                        price = paid.ToString(),
                        qty = net.ToString(),
                        brand = dr["billno"].ToString()
                    
                });
                }
                conn.Close();
            }
            catch
            {
            }
            finally
            {
                conn.Close();
            }
            return pendingBills.ToList();
        }
        /// <summary>
        /// Same balance calculation and output as delpendingpaymentfetch with the roles swapped:
        /// pano is the purchaser (pid) and opano the seller (sid).
        /// </summary>
        [HttpGet]
        public IEnumerable<Orderdet> delpendingpaymentfetch1(string compid, string opano, string pano)
        {
            List<Orderdet> pendingBills = new List<Orderdet>();
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter();
            System.Data.DataSet ds = new System.Data.DataSet();
            int i = 0;
            bool st = false;
            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;
                conn.Open();
                string sono = "Select distinct pano  from sale_register where opno=@opano  and compid=@compid  and tno NOT IN(select ono from tot_bill)";

                // Filters pid=@pano and sid=@opano; otherwise identical to the query in
                // delpendingpaymentfetch, including the tno-to-int ordering that fails the whole
                // list on a non-numeric tno.
                da = new System.Data.SqlClient.SqlDataAdapter("Select distinct Convert(int,tno) as tno ,billdt,billno,ono,netamt  from item_ledger where pid=@pano and sid=@opano and compid=@compid  and tno NOT IN(select TNO from bill_payment where ono=item_ledger.ono) order by Convert(int,tno)", conn);
                da.SelectCommand.Parameters.AddWithValue("@pano", pano ?? "");
                da.SelectCommand.Parameters.AddWithValue("@opano", opano ?? "");
                da.SelectCommand.Parameters.AddWithValue("@compid", compid ?? "");
                da.Fill(ds, "tab");
                foreach (System.Data.DataRow dr in ds.Tables["tab"].Rows)
                {
                    double paid = 0, net = 0;
                    try
                    {
                        paid = (Convert.ToDouble(dr["netamt"].ToString()));
                        net = (Convert.ToDouble(dr["netamt"].ToString()));
                    }
                    catch
                    {
                    }
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@tno", dr["tno"].ToString());
                    cmd.Parameters.AddWithValue("@compid", compid ?? "");
                    cmd.Parameters.AddWithValue("@ono", dr["ono"].ToString());
                    try
                    {
                        // As above, a bill with no payments keeps its full net amount because the
                        // DBNull conversion throws and is ignored.
                        cmd.CommandText = "SELECT SUM(Convert(float,AMOUNT)) FROM payment_register WHERE iTNO=@tno  and compid=@compid and vno=@ono";
                        paid -= Convert.ToDouble(cmd.ExecuteScalar());
                    }
                    catch
                    {
                    }
                    try
                    {
                        cmd.CommandText = "SELECT (SUM(Convert(float,vatav))+SUM(Convert(float,freight))+SUM(Convert(float,otherdisc)) ) as deduction FROM payment_register WHERE iTNO=@tno  and compid=@compid and vno=@ono";
                        // The deduction is applied only when all three sums are non-NULL; a
                        // failure leaves the balance after payments only.
                        paid -= Convert.ToDouble(cmd.ExecuteScalar());
                    }
                    catch
                    {
                    }
                    string pa = "";
                    double amt3 = 0, famt = 0;
                    pendingBills.Add(new Orderdet()
                    {
                        oid = dr["tno"].ToString(),
                        det = dr["billdt"].ToString(),
                        price = paid.ToString(),
                        qty = net.ToString(),
                        brand = dr["billno"].ToString()

                    });
                }
                conn.Close();
            }
            catch
            {
            }
            finally
            {
                conn.Close();
            }
            return pendingBills.ToList();
        }
    }
}
