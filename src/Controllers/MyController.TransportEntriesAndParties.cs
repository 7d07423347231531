/*
 * Exposes Web API actions for recording trip deliveries and ledger entries, copying a transaction
 * image from file storage to an FTP server, and looking up parties and unbilled sales. The
 * transport and ledger actions use the "quareto" connection string, and the party and sales
 * lookups use "Brokers". Each ledger write first sets the command text to a query for the highest
 * numeric t_no in ledger and passes the command to NextNumber. The result becomes the new voucher
 * number, stored with the current India Standard Time date formatted as yyyyMMdd. Each search
 * fills a DataSet through a parameterized adapter, maps the rows onto Myclass or Orderdet, and
 * swallows any exception, returning whatever rows were mapped before it.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using WebApplication2.Models;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;


namespace WebApplication2.Controllers
{

    
    public partial class MyController : ApiController
    {
        /// <summary>
        /// Returns one Trip_Deatails per distinct catnm in accat_master, with the name in col1.
        /// There is no catch, so a failure to open the connection or run the query reaches the
        /// caller as an exception.
        /// </summary>
        [HttpGet]
        public IEnumerable<Trip_Deatails> acccatdetails()
        {
            List<Trip_Deatails> columnsList = new List<Trip_Deatails>();

            SqlCommand cmd = new SqlCommand();

            SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["quareto"].ConnectionString);
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0; bool f = false;
            Order p = new Order();
            try {
            cmd.Connection = cn;
            cn.Open();

            {
                // DISTINCT gives each category name once, but with no ORDER BY the order of the
                // list is up to the server.
                cmd.CommandText = "SELECT distinct catnm FROM accat_master";
                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    columnsList.Add(new Trip_Deatails
                    {
                        col1 = reader["catnm"].ToString(),
                    });
                }
                // Closing the connection also ends the open reader. The Close in finally then
                // repeats it with no effect, because closing an already closed SqlConnection does
                // nothing.
                cn.Close();

            }



            } finally { cn.Close(); }
            return columnsList.ToList();
        }

        /// <summary>
        /// Records one delivery from the first element of the posted list and ignores any other
        /// elements. An empty or null list fails at ord[0] when the parameters are built; the catch
        /// then returns Fault(ex) instead of "Ok".
        /// </summary>
        [HttpPost]

        public string deliveryinsert([FromBody]List<Trip_Deatails> ord)
        {
            SqlCommand cmd = new SqlCommand();

            SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["quareto"].ConnectionString);

            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            try
            {
                cn.ConnectionString = ConfigurationManager.ConnectionStrings["quareto"].ConnectionString;
                
                cmd.Connection = cn;
                cn.Open();
                string tno = "";
                double paid = 0;
                DateTime localTime = DateTime.Now;
                // The id is the Windows time zone name, and FindSystemTimeZoneById throws if the
                // host has no such zone. Since this line is inside the try, that failure is
                // returned through Fault.
                TimeZoneInfo istZone = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
                DateTime istTime = TimeZoneInfo.ConvertTime(localTime, istZone);
                string date = istTime.ToString("yyyyMMdd");
                try
                {
                    // col8 holds the paid advance. A missing or non-numeric value is swallowed
                    // here and leaves paid at 0. For example, "1500" gives 1500 and a later ledger
                    // row, while "abc" gives 0 and no ledger row.
                    paid = Convert.ToDouble(ord[0].col8.ToString());


                }
                catch { }
                // A voucher number is fetched only for a paid delivery. Otherwise tno stays empty
                // and the delivery row is stored with an empty t_no.
                if (paid > 0)
                {
                    tno = "1";
                    try
                    {
                        // NextNumber receives the command with this max query already set. If it
                        // throws, the rethrow sends the exception to the outer catch before
                        // anything is inserted.
                        cmd.CommandText = "SELECT max(Convert(int,t_no)) FROM  ledger";
                        tno = NextNumber(cmd).ToString();
                    }
                    catch
                    { throw; }
                }
                // The transaction starts after the number lookup, so that query runs outside it.
                // Every later statement reuses cmd, which carries the transaction; SqlCommand
                // refuses to run on a connection with a pending transaction unless its Transaction
                // property is set.
                SqlTransaction tr = cn.BeginTransaction();
                cmd.Transaction = tr;
                // Supplies eleven values in Vehicle_delmaster column order: the eight posted
                // fields, then t_no, the yyyyMMdd date and the HH:mm:ss time.
                cmd.CommandText = "insert into Vehicle_delmaster values(@t,@s,@p,@a,@b,@c,@d,@e,'" + tno + "', convert(varchar," + istTime.ToString("yyyyMMdd") + ",1),'" + istTime.ToString("HH:mm:ss") + "')";
                {
                    cmd.Parameters.AddWithValue("@t", ord[0].col1 ?? "");
                    cmd.Parameters.AddWithValue("@s", ord[0].col2 ?? "");
                    cmd.Parameters.AddWithValue("@p", ord[0].col3 ?? "");
                    cmd.Parameters.AddWithValue("@a", ord[0].col4 ?? "");
                    cmd.Parameters.AddWithValue("@b", ord[0].col5 ?? "");
                    cmd.Parameters.AddWithValue("@c", ord[0].col6 ?? "");
                    cmd.Parameters.AddWithValue("@d", ord[0].col7 ?? "");
                    cmd.Parameters.AddWithValue("@e", ord[0].col8 ?? "");

                }
                // Clearing the parameters and rebinding only @t and @s leaves just the trip number
                // and serial bound for the update and the two counts.
                cmd.ExecuteNonQuery(); cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@t", ord[0].col1 ?? "");
                cmd.Parameters.AddWithValue("@s", ord[0].col2 ?? "");
                // Marks the trip row with this trip number and serial as Confirmed. ExecuteScalar
                // returns nothing useful for an UPDATE, and its result is discarded.
                cmd.CommandText = "update Vehicle_Tripmaster set stat='Confirmed' where tno=@t and srno=@s"; cmd.ExecuteScalar();
                // cnt2 counts the trip's rows and cnt1 counts its delivery rows. Because both
                // counts run in the same transaction, cnt1 already includes the row just inserted.
                int cnt1 = 0, cnt2 = 0;
                try
                {
                    cmd.CommandText = "Select count(*) from Vehicle_Tripmaster where tno=@t ";
                    cnt2 = Convert.ToInt32(cmd.ExecuteScalar().ToString());
                }
                catch { throw; }
                try
                {
                    cmd.CommandText = "Select count(*) from Vehicle_delmaster where tno=@t ";
                    cnt1 = Convert.ToInt32(cmd.ExecuteScalar().ToString());
                }
                catch { throw; }
                // The trip is recorded as complete once its deliveries reach its row count. For
                // example, with three trip rows, the third delivery makes cnt1 equal 3 and cnt2
                // equal 3, so the trip number is inserted into vehicle_compmaster.
                if (cnt1 >= cnt2)
                {
                    cmd.CommandText = "insert into vehicle_compmaster values(@t)";
                    cmd.ExecuteNonQuery();
                }
                if (paid > 0)
                {
                    // @p and @v join @t and @s, which are still bound. The ledger row debits party
                    // col3 for the paid amount with vtype 'Adv', and its description is "Trip
                    // Freight Vno. " followed by col6. For example, paid 1500 is written as
                    // '1500'.
                    cmd.Parameters.AddWithValue("@p", ord[0].col3 ?? "");
                    cmd.Parameters.AddWithValue("@v", ord[0].col6 ?? "");
                    cmd.CommandText = "insert into ledger(t_no, t_date, pa_no,description, dr_amt,  vtype,pmode) values('" + tno + "',convert(varchar," + istTime.ToString("yyyyMMdd") + ",1), @p, 'Trip Freight Vno. ' + @v,'" + paid + "','Adv','')"; cmd.ExecuteNonQuery();
                }
                // Commit is reached only when every statement succeeded. On any exception the
                // catch returns Fault(ex) without committing, and closing the connection in
                // finally rolls back the pending transaction.
                tr.Commit();


            }
            catch (Exception ex)
            {
                return Fault(ex);
            }
            finally
            {
                cn.Close();
            }
            return "Ok";
        }

        /// <summary>
        /// Writes one credit ledger row (cr_amt) for party uid, using a newly allocated voucher
        /// number and today's India Standard Time date. It returns a single item with col1 "Ok" and
        /// col2 holding the voucher number. There is no transaction and no catch, so an error
        /// reaches the caller as an exception.
        /// </summary>
        [HttpGet]
        public IEnumerable<Trip_Deatails> kharchainsert(string uid, string vtype, string amt, string descriptn)
        {
            List<Trip_Deatails> columnsList = new List<Trip_Deatails>();

            SqlCommand cmd = new SqlCommand();

            SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["quareto"].ConnectionString);
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0; bool f = false; string tno="";double adv = 0;
            DateTime localTime = DateTime.Now;
            TimeZoneInfo istZone = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
            DateTime istTime = TimeZoneInfo.ConvertTime(localTime, istZone);
            string date = istTime.ToString("yyyyMMdd");
            Order p = new Order();
            try {
            cmd.Connection = cn;
            cn.Open();
            tno = "1";
                try
                {
                    // Same allocation as in deliveryinsert: NextNumber gets the command with the
                    // max t_no query set, and any failure is rethrown.
                    cmd.CommandText = "SELECT max(Convert(int,t_no)) FROM  ledger";
                    tno = NextNumber(cmd).ToString();
                }
                catch
                { throw; }
            cmd.CommandText = "insert into ledger(t_no, t_date, pa_no,description, cr_amt,  vtype,pmode) values('"+tno+ "',convert(varchar,"+istTime.ToString("yyyyMMdd")+",1), @u, @a,@m,@b,'')";
            cmd.Parameters.AddWithValue("@u", uid ?? "");
            // amt is bound as the raw query-string text. A null amt becomes an empty string.
            cmd.Parameters.AddWithValue("@m", amt ?? "");
            // An empty or null description is stored as NULL. The code binds DBNull here because a
            // parameter added with a plain null value is treated as missing, and the insert would
            // then fail.
            if (descriptn != "" && descriptn != null)
            {
                cmd.Parameters.AddWithValue("@a", descriptn);
            }
            else
            { cmd.Parameters.AddWithValue("@a", DBNull.Value); }
            if (vtype != "" && vtype != null)
            {
                cmd.Parameters.AddWithValue("@b", vtype);
            }
            else
            { cmd.Parameters.AddWithValue("@b", DBNull.Value); }
            cmd.ExecuteNonQuery(); cmd.Parameters.Clear();
                // The connection is closed before the result is built, and finally closes it again
                // harmlessly.
                cn.Close();

            columnsList.Add(new Trip_Deatails
            {
                col1 = "Ok",col2=tno
            });


            } finally { cn.Close(); }
            return columnsList.ToList();
        }

        /// <summary>
        /// Downloads the image named "ttimg" + tno + ".jpg" from the configured file storage URL
        /// and uploads it over FTP as tno + ".jpg" under the assets Transaction folder. It returns
        /// a single "Ok" item, and any download or upload failure propagates as an exception.
        /// </summary>
        [HttpGet]
        public IEnumerable<Trip_Deatails> transimgadd(string tno)
        {
            List<Trip_Deatails> columnsList = new List<Trip_Deatails>();
            //Uploading the file
            String server = ConfigurationManager.AppSettings["FtpServer"];
            // Refusing slashes and ".." keeps tno from changing the FTP directory of the upload
            // path. A null tno passes this check and yields the names "ttimg.jpg" and ".jpg".
            if (tno != null && (tno.Contains("/") || tno.Contains("\\") || tno.Contains("..")))
                throw new ArgumentException("tno is not a file name");

            //Assigning the url of the imae to a string
            String url = ConfigurationManager.AppSettings["FileStorageUrl"] + "ttimg"+tno+".jpg?alt=media";

            //Creating the instances of webClient and webRequest
            WebClient wc = new WebClient();
            // The whole image is held in memory before the upload starts. A failed download throws
            // a WebException before any FTP connection is made.
            byte[] dt = wc.DownloadData(url);

            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(server + "/TULSITRADING/assets/Transaction/" + tno + ".jpg");
            // The request is set up as a binary upload in passive mode, without SSL.
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.Credentials = new NetworkCredential("<ftp_user>", "<ftp_password>");
            request.UsePassive = true;
            request.UseBinary = true;
            request.EnableSsl = false;
            // The bytes are written, then the stream is closed to finish the transfer. GetResponse
            // then collects the server's final status and throws a WebException if the upload was
            // rejected.
            Stream requestStream = request.GetRequestStream();
            requestStream.Write(dt, 0, dt.Length);
            requestStream.Close();
            FtpWebResponse response = (FtpWebResponse)request.GetResponse();
            // Closing the response releases the FTP connection held by the request.
            response.Close();
            columnsList.Add(new Trip_Deatails
            {
                col1 = "Ok"
            });


            return columnsList.ToList();
        }

        /// <summary>
        /// Same flow as kharchainsert, except the amount goes to dr_amt, so the ledger row is a
        /// debit instead of a credit. It returns "Ok" with the voucher number in col2.
        /// </summary>
        [HttpGet]
        public IEnumerable<Trip_Deatails> jamainsert(string uid, string vtype, string amt, string descriptn)
        {
            List<Trip_Deatails> columnsList = new List<Trip_Deatails>();

            SqlCommand cmd = new SqlCommand();

            SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["quareto"].ConnectionString);
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0; bool f = false; string tno = "";double adv=0;
            DateTime localTime = DateTime.Now;
            TimeZoneInfo istZone = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
            DateTime istTime = TimeZoneInfo.ConvertTime(localTime, istZone);
            string date = istTime.ToString("yyyyMMdd");
            Order p = new Order();
            try {
            cmd.Connection = cn;
            cn.Open();
            tno = "1";
            try
            {
                // NextNumber receives the command with the max t_no query set, and a failure is
                // rethrown before the insert.
                cmd.CommandText = "SELECT max(Convert(int,t_no)) FROM  ledger";
                tno = NextNumber(cmd).ToString();
            }
            catch
            { throw; }

            cmd.CommandText = "insert into ledger(t_no, t_date, pa_no,description, dr_amt,  vtype,pmode) values('" + tno + "',convert(varchar," + istTime.ToString("yyyyMMdd") + ",1), @u, @a,@m,@b,'')";
            cmd.Parameters.AddWithValue("@u", uid ?? "");
            cmd.Parameters.AddWithValue("@m", amt ?? "");
            // Empty or null description and vtype are bound as DBNull and stored as NULL, as in
            // the credit entry.
            if (descriptn != "" && descriptn != null)
            {
                cmd.Parameters.AddWithValue("@a", descriptn);
            }
            else
            { cmd.Parameters.AddWithValue("@a", DBNull.Value); }
            if (vtype != "" && vtype != null)
            {
                cmd.Parameters.AddWithValue("@b", vtype);
            }
            else
            { cmd.Parameters.AddWithValue("@b", DBNull.Value); }
            cmd.ExecuteNonQuery(); cmd.Parameters.Clear();
            // Closed early, and finally closes it again with no effect.
            cn.Close();

            columnsList.Add(new Trip_Deatails
            {
                col1 = "Ok",col2=tno
            });


            } finally { cn.Close(); }
            return columnsList.ToList();
        }
        /// <summary>
        /// Finds sale parties for a company whose name or number contains scrieteria, ordered by
        /// name. An empty or null criterion becomes '%%', which matches every party of type Sale or
        /// Both.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> sellerpartysearch(string scrieteria, string compid)
        {
            List<Myclass> columnsList = new List<Myclass>();

            SqlCommand cmd = new SqlCommand();

            SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString);
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0; bool f = false;

            try
            {
                cn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;

                cmd.Connection = cn;
                // Fill opens the connection itself and closes it afterwards, so the code never
                // calls Open.
                da = new SqlDataAdapter("SELECT * FROM party_master where (PA_NAME like '%' + @s + '%' or PA_NO like '%' + @s + '%') and compid=@c and (actype='Sale' or actype='Both') order by PA_NAME", cn);
                da.SelectCommand.Parameters.AddWithValue("@s", scrieteria ?? "");
                da.SelectCommand.Parameters.AddWithValue("@c", compid ?? "");
                da.Fill(ds, "tab");

                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {
                    // Myclass fields are reused for party data: id gets the party number, name the
                    // party name, impcat the address and mrp the contact number.
                    columnsList.Add(new Myclass
                    {
                        id = dr["PA_NO"].ToString(),
                        name = dr["PA_NAME"].ToString(),
                        impcat = dr["CPA_ADDRESS"].ToString(),
                        mrp=dr["Contactno"].ToString(),
                    });
                }
            }
            catch { }


            return columnsList.ToList();
        }
        /// <summary>
        /// Same search as sellerpartysearch, restricted to parties of type Purchase or Both.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> purchasepartysearch(string scrieteria, string compid)
        {
            List<Myclass> columnsList = new List<Myclass>();

            SqlCommand cmd = new SqlCommand();

            SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString);
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0; bool f = false;

            try
            {
                cn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;

                cmd.Connection = cn;
                da = new SqlDataAdapter("SELECT * FROM party_master where (PA_NAME like '%' + @s + '%' or PA_NO like '%' + @s + '%') and compid=@c and (actype='Purchase' or actype='Both') order by PA_NAME", cn);
                da.SelectCommand.Parameters.AddWithValue("@s", scrieteria ?? "");
                da.SelectCommand.Parameters.AddWithValue("@c", compid ?? "");
                da.Fill(ds, "tab");

                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {
                    columnsList.Add(new Myclass
                    {
                        id = dr["PA_NO"].ToString(),
                        name = dr["PA_NAME"].ToString(),
                        impcat = dr["CPA_ADDRESS"].ToString(),
                        mrp = dr["Contactno"].ToString(),
                    });
                }
            }
            catch { }


            return columnsList.ToList();
        }
        /// <summary>
        /// Lists every Purchase or Both party of the company with no text filter. Web API chooses
        /// between this overload and the one above by which query parameters the request supplies.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> purchasepartysearch( string compid)
        {
            List<Myclass> columnsList = new List<Myclass>();

            SqlCommand cmd = new SqlCommand();

            SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString);
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0; bool f = false;

            try
            {
                cn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;

                cmd.Connection = cn;
                da = new SqlDataAdapter("SELECT * FROM party_master where  compid=@c and (actype='Purchase' or actype='Both') order by PA_NAME", cn);
                da.SelectCommand.Parameters.AddWithValue("@c", compid ?? "");
                da.Fill(ds, "tab");

                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {
                    columnsList.Add(new Myclass
                    {
                        id = dr["PA_NO"].ToString(),
                        name = dr["PA_NAME"].ToString(),
                        impcat = dr["CPA_ADDRESS"].ToString(),
                        mrp = dr["Contactno"].ToString(),
                    });
                }
            }
            catch { }


            return columnsList.ToList();
        }
        /// <summary>
        /// Lists purchase parties that appear as opno on sale_register rows of party opano in this
        /// company whose tno has no matching ono in tot_bill yet.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> delpurchasepartysearch(  string compid, string opano)
        {
            List<Myclass> columnsList = new List<Myclass>();

            SqlCommand cmd = new SqlCommand();

            SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString);
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0; bool f = false;

            try
            {
                cn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;

                cmd.Connection = cn;
                string query;
                query = "Select distinct opno  from sale_register where pano=@o  and compid=@c  and tno NOT IN(select ono from tot_bill)";
                // The subquery text is inlined into the outer SELECT, so @c is bound once and used
                // at both levels.
                da = new SqlDataAdapter("SELECT * FROM party_master where  compid=@c and (actype='Purchase' or actype='Both') and PA_NO IN("+ query + ") order by PA_NAME", cn);
                da.SelectCommand.Parameters.AddWithValue("@o", opano ?? "");
                da.SelectCommand.Parameters.AddWithValue("@c", compid ?? "");
                da.Fill(ds, "tab");

                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {
                    columnsList.Add(new Myclass
                    {
                        id = dr["PA_NO"].ToString(),
                        name = dr["PA_NAME"].ToString(),
                        impcat = dr["CPA_ADDRESS"].ToString(),
                        mrp = dr["Contactno"].ToString(),
                    });
                }
            }
            catch { }


            return columnsList.ToList();
        }

        /// <summary>
        /// For each unbilled sale_register row matching pano, opano and compid, returns the bill
        /// number, the date, the rate, the quantity, the weight, the item name with brand, and the
        /// delivered quantity and weight summed from item_ledger.
        /// </summary>
        [HttpGet]
        public IEnumerable<Orderdet> delpendingsaudafetch(string compid, string opano, string pano)
        {
            List<Orderdet> columnsList = new List<Orderdet>();

            SqlCommand cmd = new SqlCommand();

            SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString);
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0; bool f = false;

            try
            {
                cn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                
                cmd.Connection = cn;
                cn.Open();
                string query, pname;double dpc, dpkg;
                query = "Select distinct opno  from sale_register where pano='" + opano + "'  and compid='" + compid + "'  and tno NOT IN(select ono from tot_bill)";
                 // Bills come back in numeric order. Reading the column later as "bill_num" still
                 // works because DataRow column lookup ignores case.
                 da = new SqlDataAdapter("Select distinct convert(int,tno) as bill_Num ,tdate,pid,qty, packaging_in_qlt as pkg,rate,wt,brand  from sale_register where pano=@p and opno=@o and compid=@c  and tno NOT IN(select ono from tot_bill) order by convert(int,tno)", cn);
                da.SelectCommand.Parameters.AddWithValue("@p", pano ?? "");
                da.SelectCommand.Parameters.AddWithValue("@o", opano ?? "");
                da.SelectCommand.Parameters.AddWithValue("@c", compid ?? "");
                da.Fill(ds, "tab");

                foreach (DataRow dr in ds.Tables["tab"].Rows)
                {
                    pname = "";
                    // The parameters are rebuilt for each row because the item id and the bill
                    // number change.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@i", dr["pid"].ToString());
                    cmd.Parameters.AddWithValue("@n", dr["bill_num"].ToString());
                    cmd.Parameters.AddWithValue("@c", compid ?? "");
                    try
                    {
                        // If no item matches, ExecuteScalar returns null, ToString throws, and the
                        // catch leaves pname empty.
                        cmd.CommandText = "select pname+' '+ptype from itemmaster where pno=@i and compid=@c";
                        pname = cmd.ExecuteScalar().ToString();
                    }
                    catch
                    { }
                    dpc = 0;
                    try
                    {

                        cmd.CommandText = "select sum(convert(float,CR_qty)) from item_ledger where ono=@n  and compid=@c and ISNUMERIC(cr_qty)=1 ";
                        dpc = Convert.ToDouble(cmd.ExecuteScalar().ToString());
                    }
                    catch
                    { }
                    dpkg = 0;
                    try
                    {

                        // Weight is summed only where both the quantity and the weight are
                        // numeric, so rows skipped by the quantity total are also left out here.
                        cmd.CommandText = "select sum(convert(float,weight)) from item_ledger where ono=@n  and compid=@c and ISNUMERIC(cr_qty)=1 and ISNUMERIC(weight)=1 ";
                        dpkg = Convert.ToDouble(cmd.ExecuteScalar().ToString());
                    }
                    catch
                    { }
                    // The date is reparsed from its string form and shown as dd-MM-yy. A parse
                    // failure goes to the outer catch, which ends the loop and returns the rows
                    // mapped so far.
                    columnsList.Add(new Orderdet
                    {
                        oid = dr["bill_num"].ToString(),
                        det = Convert.ToDateTime(dr["tdate"].ToString()).ToString("dd-MM-yy"),
                        price = dr["rate"].ToString(),

                        qty = dr["qty"].ToString(),
                        wt = dr["wt"].ToString(),
                        PNM = pname +" "+dr["brand"].ToString(),
                        sbc = dpc.ToString(),
                        sbkg=dpkg.ToString(),
                    });

                }
                // finally repeats this Close, which has no effect on a closed connection.
                cn.Close();
            }
            catch
            { }
            finally
            {
                cn.Close();
            }
            return columnsList.ToList();
        }
    }
}
