/*
 * Exposes HTTP GET endpoints that read and write orders, vendors, device tokens, parties, accounts
 * and ledger entries in SQL Server. The `orderdb`, `accountsdb` and `Brokers` connection strings
 * are read from configuration. Read endpoints fill a DataSet through a parameterised command and
 * copy each row into `Myclass` or `Accdetails`, often storing unrelated values in the generic id,
 * name, mrp and impcat slots. Write endpoints open a connection, run one or more statements on a
 * single reused `SqlCommand`, and clear its parameters between statements. New party, account and
 * ledger numbers come from a MAX query passed to `NextNumber`. Most readers turn an exception into
 * one extra list entry carrying `Fault(ex)`, while most writers let it propagate after closing the
 * connection.
 */
namespace WebApplication2.Controllers
{
    using System;
    using System.Configuration;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Web.Http;
    using WebApplication2.Models;

    public partial class MyController :  ApiController
    {

        /// <summary>
        /// Returns one entry per order of the user `uid`: id carries oid, name carries the order
        /// date as dd-MM-yyyy, mrp carries the order total and impcat carries stat.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> getorder(string uid)
        {
            List<Myclass> li = new List<Myclass>();
            SqlCommand myCommand = new SqlCommand();
            SqlConnection myConnection = new SqlConnection();
            SqlDataAdapter dt = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;

            try
            {
                myConnection.ConnectionString = ConfigurationManager.ConnectionStrings["orderdb"].ConnectionString;
                myCommand.Connection = myConnection;

                // Correlated subquery that sums amt, converted to float, over every order_master
                // row with the same oid. For example, line amounts "10" and "2.5" give a Total of
                // 12.5. Because every line of an order then shows the same total, DISTINCT
                // collapses those lines into one row per order.
                string gt = "(SELECT sum(convert(float,amt)) FROM order_master where oid=om.oid)";

                // Ordering by convert(int,ono) sorts numerically, so "10" comes after "9"; a
                // non-numeric ono makes the query fail and the catch adds a fault entry.
                string sqry = "SELECT distinct convert(int,ono), om.oid,om.odt, (" + gt + ") as Total, stat" +
                    "  FROM order_master om where om.uid=@uid order by convert(int,ono)";
                myCommand.CommandText = sqry;
                myCommand.Parameters.AddWithValue("@uid", uid ?? "");
                // Fill opens and closes the connection itself when it is closed, so this method
                // never calls Open. With i at 1, the table is always named "tab1".
                dt = new SqlDataAdapter(myCommand);
                i++;
                dt.Fill(ds, "tab" + i);
                foreach (DataRow drow in ds.Tables["tab" + i].Rows)
                {
                    // The date is reparsed from its string form using the current culture. If
                    // parsing fails partway through the loop, the entries already added stay in
                    // the list, and the catch appends the fault entry after them.
                    li.Add(new Myclass                    {

                        id = drow["oid"].ToString(),
                        name = Convert.ToDateTime(drow["odt"].ToString()).ToString("dd-MM-yyyy"),
                        mrp = drow["Total"].ToString(),
                        impcat = drow["stat"].ToString(),

                    });
                }
            }


            catch (Exception ex)
            {
                // An error becomes a normal list entry with the `Fault` text in name and an empty
                // id, so callers must check for this entry rather than rely on an HTTP error.
                li.Add(new Myclass { name = Fault(ex), id = "" });


            }

            return li.ToList<Myclass>();
        }

        /// <summary>
        /// Lists the lines of one order: the value passed as `ono` is matched against
        /// order_master.oid and joined to Productmaster on pid.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> orddet(string ono)
        {
            List<Myclass> li = new List<Myclass>();
            SqlCommand myCommand = new SqlCommand();
            SqlConnection myConnection = new SqlConnection();
            SqlDataAdapter dt = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            string sqry;

            try
            {
                myConnection.ConnectionString = ConfigurationManager.ConnectionStrings["orderdb"].ConnectionString;
                myCommand.Connection = myConnection;

                // This is an inner join, so a line whose pid has no Productmaster row is left out
                // of the result.
                sqry = "SELECT om.pid, om.qty, om.price, om.amt, pm.Productname FROM order_master om, Productmaster pm where pm.pid=om.pid and  om.oid=@ono" ;
                myCommand.CommandText = sqry;
                myCommand.Parameters.AddWithValue("@ono", ono ?? "");
               dt = new SqlDataAdapter(myCommand);
                i++;
                dt.Fill(ds, "tab" + i);
                foreach (DataRow drow in ds.Tables["tab" + i].Rows)
                {
                    // Slots are reused: id holds the line amount, mrp the price and impcat the
                    // quantity, with pid passed through unchanged.
                    li.Add(new Myclass
                    {

                        id = drow["amt"].ToString(),
                        name = drow["Productname"].ToString(),
                        mrp = drow["price"].ToString(),
                        impcat = drow["qty"].ToString(),
                        pid=drow["pid"].ToString()

                    });
                }
            }


            catch (Exception ex)
            {
                li.Add(new Myclass { name = Fault(ex), id = "" });


            }

            return li.ToList<Myclass>();
        }

        /// <summary>
        /// Looks up a vendor by vid and maps its columns into `Myclass`: name is vname, id is
        /// Mobileno, impcat is address and mrp is Email.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> vendordet(string vid)
        {
            List<Myclass> li = new List<Myclass>();
            SqlCommand myCommand = new SqlCommand();
            SqlConnection myConnection = new SqlConnection();
            SqlDataAdapter dt = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            string sqry;

            try
            {
                myConnection.ConnectionString = ConfigurationManager.ConnectionStrings["orderdb"].ConnectionString;
                myCommand.Connection = myConnection;

                // Because of SELECT *, a missing vname, Mobileno, address or Email column fails at
                // the row lookup below and is reported through the fault entry.
                sqry = "SELECT * FROM vendor_master where vid=@vid";
                myCommand.CommandText = sqry;
                myCommand.Parameters.AddWithValue("@vid", vid ?? "");
                dt = new SqlDataAdapter(myCommand);
                i++;
                dt.Fill(ds, "tab" + i);
                foreach (DataRow drow in ds.Tables["tab" + i].Rows)
                {
                    li.Add(new Myclass
                    {

                        name = drow["vname"].ToString(),
                        id = drow["Mobileno"].ToString(),
                        impcat = drow["address"].ToString(),
                        mrp=drow["Email"].ToString()

                    });
                }
            }


            catch (Exception ex)
            {
                li.Add(new Myclass { name = Fault(ex), id = "" });


            }

            return li.ToList<Myclass>();
        }

        /// <summary>
        /// Updates vname and address of the vendor_master row whose vid equals `uid`.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> updateuser(string nm, string fulladd, string uid)
        {
            List<Myclass> li = new List<Myclass>();
            SqlCommand myCommand = new SqlCommand();
            SqlConnection myConnection = new SqlConnection();
            myConnection.ConnectionString = ConfigurationManager.ConnectionStrings["orderdb"].ConnectionString;
            myCommand.Connection = myConnection;
            try {
            myConnection.Open();
            myCommand.CommandText = "update vendor_master set vname=@a, address=@b where vid=@c";
            myCommand.Parameters.AddWithValue("@a", nm ?? "");
            
            myCommand.Parameters.AddWithValue("@b", fulladd ?? "");
            myCommand.Parameters.AddWithValue("@c", uid ?? "");

            // ExecuteScalar is used only for its side effect; an UPDATE returns no result set.
            myCommand.ExecuteScalar();
            myCommand.Parameters.Clear();
            // "1" is added whenever the statement runs without error, even if no row matched
            // `uid`.
            li.Add(new Myclass { id = "1" });

            myConnection.Close();
            } finally { myConnection.Close(); }


            return li.ToList<Myclass>();
        }

        /// <summary>
        /// Replaces the stored token of a user: all token_master rows for `uid` are deleted, then
        /// one row with `token` and `uid` is inserted.
        /// </summary>
        [HttpGet]
        public IEnumerable<Prddet> tokeninsert(string token, string uid)
        {
            List<Prddet> li = new List<Prddet>();
            SqlCommand myCommand = new SqlCommand();
            SqlConnection myConnection = new SqlConnection();

            myConnection.ConnectionString = ConfigurationManager.ConnectionStrings["orderdb"].ConnectionString;
            myCommand.Connection = myConnection;
            try {
            myConnection.Open();

            // The delete and insert are not in a transaction, so if the insert fails after the
            // delete has run, the user is left with no token row.
            myCommand.CommandText = "Delete from token_master where uid=@uid";
            myCommand.Parameters.AddWithValue("@uid", uid ?? "");
            myCommand.ExecuteScalar();
            // Clearing is required because the same command is reused and the insert adds `@uid`
            // again.
            myCommand.Parameters.Clear();
            //inserting new token
            myCommand.CommandText = "insert into token_master values(@token,@uid)";
            myCommand.Parameters.AddWithValue("@token", token ?? "");
            myCommand.Parameters.AddWithValue("@uid", uid ?? "");
            myCommand.ExecuteNonQuery();
            myCommand.Parameters.Clear();
            myConnection.Close();
            // The returned entry has empty name and id; reaching this line only signals that both
            // statements succeeded.
            li.Add(new Prddet { name = "", id = "" });
            } finally { myConnection.Close(); }
            return li.ToList<Prddet>();
        }

        /// <summary>
        /// Stores a token with an empty uid, which relies on the same two-column layout of
        /// token_master as `tokeninsert`.
        /// </summary>
        [HttpGet]
        public IEnumerable<Prddet> tokeninsert1(string token)
        {
            List<Prddet> li = new List<Prddet>();
            SqlCommand myCommand = new SqlCommand();
            SqlConnection myConnection = new SqlConnection();

            myConnection.ConnectionString = ConfigurationManager.ConnectionStrings["orderdb"].ConnectionString;
            myCommand.Connection = myConnection;
            try {
            myConnection.Open();

            //inserting new token
            myCommand.CommandText = "insert into token_master values(@token,'')";
            myCommand.Parameters.AddWithValue("@token", token ?? "");
            myCommand.ExecuteNonQuery();
            myCommand.Parameters.Clear();
            myConnection.Close();
            li.Add(new Prddet { name = "", id = "" });
            } finally { myConnection.Close(); }
            return li.ToList<Prddet>();
        }

         /// <summary>
         /// Adds a party to party_master in the `Brokers` database and returns a single "Ok" entry
         /// on success.
         /// </summary>
         [HttpGet]
        public IEnumerable<Accdetails> partysave(string accnm, string accadd, string mobno, string email, string gstno, string panno, string fssai, string actp, string compid)
        {
            List<Accdetails> li = new List<Accdetails>();
            SqlCommand myCommand = new SqlCommand();
            SqlConnection myConnection = new SqlConnection();
            string partyno="1";

          myConnection.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;

            myCommand.Connection = myConnection;
            try {
            myConnection.Open();

            try
            {

                // The query yields the current highest numeric pa_no, and `NextNumber` derives the
                // new party number from it. The bare rethrow passes any failure on unchanged, so
                // no insert is attempted.
                myCommand.CommandText = "Select max(Convert(int,pa_no)) from party_master";
                partyno = NextNumber(myCommand).ToString();
            }
            catch { throw; }

           


            // partyno is a number converted to text and embedded as a quoted literal. The `panno`
            // argument (@E) is stored in the vatno column, and offpa_no is always an empty string.
            myCommand.CommandText = "insert into party_master (PA_NO,PA_NAME, CPA_ADDRESS, contactno, email, vatno,FSSAI, gstno, actype, offpa_no, compid) values('" + partyno + "',@a,@b,@c,@d,@E,@f,@g,@h,'',@i)";
            myCommand.Parameters.AddWithValue("@a", accnm ?? "");
            myCommand.Parameters.AddWithValue("@b", accadd ?? "");
            myCommand.Parameters.AddWithValue("@c", mobno ?? "");
            myCommand.Parameters.AddWithValue("@d", email ?? "");
            myCommand.Parameters.AddWithValue("@E", panno ?? "");
            myCommand.Parameters.AddWithValue("@f", fssai ?? "");
           myCommand.Parameters.AddWithValue("@g", gstno ?? "");
            myCommand.Parameters.AddWithValue("@h", actp ?? "");
            myCommand.Parameters.AddWithValue("@i", compid ?? "");
            myCommand.ExecuteNonQuery();
            myCommand.Parameters.Clear();
       
            
            
            
         
            myConnection.Close();
            // Only reached if the insert succeeded; an exception skips this and propagates after
            // the finally closes the connection.
            li.Add(new Accdetails { name = "Ok"});
            } finally { myConnection.Close(); }
            return li.ToList<Accdetails>();
        }

        /// <summary>
        /// Searches account_master for names containing `crieteria`, returning PA_NO as id, PA_NAME
        /// as name and PA_Address as impcat.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> accdet(string crieteria)
        {
            List<Myclass> li = new List<Myclass>();
            SqlCommand myCommand = new SqlCommand();
            SqlConnection myConnection = new SqlConnection();
            SqlDataAdapter dt = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            string sqry;

            try
            {
                myConnection.ConnectionString = ConfigurationManager.ConnectionStrings["accountsdb"].ConnectionString;
                myCommand.Connection = myConnection;

                // The value is bound as a parameter but still sits inside a LIKE pattern, so % and
                // _ typed by the caller act as wildcards. An empty or null criterion becomes '%%',
                // which matches every non-null PA_NAME.
                sqry = "SELECT PA_NO, PA_NAME, PA_Address from account_master  where PA_NAME like '%' + @crieteria + '%'";
                myCommand.CommandText = sqry;
                myCommand.Parameters.AddWithValue("@crieteria", crieteria ?? "");
                dt = new SqlDataAdapter(myCommand);
                i++;
                dt.Fill(ds, "tab" + i);
                foreach (DataRow drow in ds.Tables["tab" + i].Rows)
                {
                    li.Add(new Myclass
                    {

                        name = drow["PA_NAME"].ToString(),
                        id = drow["PA_NO"].ToString(),
                        impcat = drow["PA_Address"].ToString()

                    });
                }
            }


            catch (Exception ex)
            {
                li.Add(new Myclass { name = Fault(ex), id = "" });


            }

            return li.ToList<Myclass>();
        }

        /// <summary>
        /// Reads the full account_master row for one PA_NO into `Accdetails`; a missing PA_NO
        /// yields an empty list.
        /// </summary>
        [HttpGet]
        public IEnumerable<Accdetails> myaccdet(string pano)
        {
            List<Accdetails> li = new List<Accdetails>();
            SqlCommand myCommand = new SqlCommand();
            SqlConnection myConnection = new SqlConnection();
            SqlDataAdapter dt = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            string sqry;

            try
            {
                myConnection.ConnectionString = ConfigurationManager.ConnectionStrings["accountsdb"].ConnectionString;
                myCommand.Connection = myConnection;

                sqry = "SELECT * from account_master  where PA_NO=@pano";
                myCommand.CommandText = sqry;
                myCommand.Parameters.AddWithValue("@pano", pano ?? "");
                dt = new SqlDataAdapter(myCommand);
                i++;
                dt.Fill(ds, "tab" + i);
                foreach (DataRow drow in ds.Tables["tab" + i].Rows)
                {
                    // Column names differ from property names: phno maps to mobno, compnynm to
                    // compnm and banknm to bnm. A missing column raises an exception inside the
                    // loop and is turned into a fault entry.
                    li.Add(new Accdetails
                    {

                        name = drow["PA_NAME"].ToString(),
                        id = drow["PA_NO"].ToString(),
                        address = drow["PA_Address"].ToString(),
                        email=drow["email"].ToString(),
                        compnm=drow["compnynm"].ToString(),
                        mobno=drow["phno"].ToString(),
                        bnm=drow["banknm"].ToString(),
                        accno=drow["accno"].ToString(),
                        gstno=drow["gstno"].ToString(),
                        panno=drow["panno"].ToString(),
                        state=drow["state"].ToString()

                    });
                }
            }


            catch (Exception ex)
            {
                li.Add(new Accdetails { name = Fault(ex), id = "" });


            }

            return li.ToList<Accdetails>();
        }

        /// <summary>
        /// Inserts a new account_master row numbered from the current maximum PA_NO.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> createacc(string nm, string fulladd, string email, string mobno, string cnm, string bnm, string acno, string gstno, string panno, string state)
        {
            List<Myclass> li = new List<Myclass>();
            SqlCommand myCommand = new SqlCommand();
            SqlConnection myConnection = new SqlConnection();
            myConnection.ConnectionString = ConfigurationManager.ConnectionStrings["accountsdb"].ConnectionString;
            myCommand.Connection = myConnection;
            try {
            myConnection.Open();
            int nn = 1;
            try
            {
                myCommand.CommandText = "Select max(convert(int,PA_NO)) from account_master ";
                // On success the new number replaces the initial value of 1. A failure is
                // rethrown, so no row is inserted.
                nn =NextNumber(myCommand);


            }
            catch { throw; }


            myCommand.CommandText = "insert into account_master(PA_NO, PA_NAME, PA_ADDRESS, email, phno, compnynm, banknm, accno, gstno, panno, state) values(@a,@b,@c,@d,@E,@f,@g,@h,@i,@j,@k)";
            // nn is bound as an int, so SQL Server converts it to the PA_NO column type on insert.
            myCommand.Parameters.AddWithValue("@a", nn);
            myCommand.Parameters.AddWithValue("@b", nm ?? "");
            myCommand.Parameters.AddWithValue("@c", fulladd ?? "");
            myCommand.Parameters.AddWithValue("@d", email ?? "");
            myCommand.Parameters.AddWithValue("@E", mobno ?? "");
            myCommand.Parameters.AddWithValue("@f", cnm ?? "");
            myCommand.Parameters.AddWithValue("@g", bnm ?? "");
            myCommand.Parameters.AddWithValue("@h", acno ?? "");
            myCommand.Parameters.AddWithValue("@I", gstno ?? "");
            myCommand.Parameters.AddWithValue("@j", panno ?? "");
            myCommand.Parameters.AddWithValue("@k", state ?? "");

            myCommand.ExecuteNonQuery();
            myCommand.Parameters.Clear();
           
            myConnection.Close();
            } finally { myConnection.Close(); }


            // Nothing is added to `li`, so the response is an empty list on success; an error
            // surfaces as an exception.
            return li.ToList<Myclass>();
        }
        /// <summary>
        /// Rewrites an account by deleting the row with `pa_no` and inserting a new row under the
        /// same number, with both steps in one transaction.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> accedit(string nm, string fulladd, string email, string mobno, string cnm, string bnm, string acno, string gstno, string panno, string state, string pa_no)
        {
            List<Myclass> li = new List<Myclass>();
            SqlCommand myCommand = new SqlCommand();
            SqlConnection myConnection = new SqlConnection();
            myConnection.ConnectionString = ConfigurationManager.ConnectionStrings["accountsdb"].ConnectionString;
            myCommand.Connection = myConnection;
            try {
            myConnection.Open();
            // The command must be enlisted in tr, or SqlClient rejects executing it on a
            // connection with a pending transaction.
            SqlTransaction tr = myConnection.BeginTransaction();
            myCommand.Transaction = tr;

            try
            {
                // An error from this delete is swallowed, and the insert still runs inside the
                // same transaction.
                myCommand.CommandText = "delete from account_master where PA_NO=@pa_no";
                myCommand.Parameters.AddWithValue("@pa_no", pa_no ?? "");
                myCommand.ExecuteScalar();

            }
            catch { }
            // Clearing avoids sending the delete's `@pa_no` along with the insert's parameters.
            myCommand.Parameters.Clear();
           

            myCommand.CommandText = "insert into account_master(PA_NO, PA_NAME, PA_ADDRESS, email, phno, compnynm, banknm, accno, gstno, panno, state) values(@a,@b,@c,@d,@E,@f,@g,@h,@i,@j,@k)";
            myCommand.Parameters.AddWithValue("@a",pa_no);
            myCommand.Parameters.AddWithValue("@b", nm ?? "");
            myCommand.Parameters.AddWithValue("@c", fulladd ?? "");
            myCommand.Parameters.AddWithValue("@d", email ?? "");
            myCommand.Parameters.AddWithValue("@E", mobno ?? "");
            myCommand.Parameters.AddWithValue("@f", cnm ?? "");
            myCommand.Parameters.AddWithValue("@g", bnm ?? "");
            myCommand.Parameters.AddWithValue("@h", acno ?? "");
            myCommand.Parameters.AddWithValue("@I", gstno ?? "");
            myCommand.Parameters.AddWithValue("@j", panno ?? "");
            myCommand.Parameters.AddWithValue("@k", state ?? "");

            myCommand.ExecuteNonQuery();
            myCommand.Parameters.Clear();
            // The delete and insert become visible together only here. An exception before this
            // point leaves tr uncommitted, and closing the connection in the finally rolls it
            // back.
            tr.Commit();

            myConnection.Close();
            } finally { myConnection.Close(); }


            return li.ToList<Myclass>();
        }

        /// <summary>
        /// Deletes the account row for `pa_no` and returns an empty list whether or not a row was
        /// removed.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> delacc(string pa_no)
        {
            List<Myclass> li = new List<Myclass>();
            SqlCommand myCommand = new SqlCommand();
            SqlConnection myConnection = new SqlConnection();
            myConnection.ConnectionString = ConfigurationManager.ConnectionStrings["accountsdb"].ConnectionString;
            myCommand.Connection = myConnection;
            // Open sits outside the try, so a connection failure propagates directly to the
            // caller.
            myConnection.Open();

            try
            {
                myCommand.CommandText = "delete from account_master where PA_NO=@pa_no";
                myCommand.Parameters.AddWithValue("@pa_no", pa_no ?? "");
                myCommand.ExecuteScalar();

            }
            catch { }
           

             myConnection.Close();


            return li.ToList<Myclass>();
        }

        /// <summary>
        /// Records money received for `pa_no` as a ledger row with the amount in cr_amt.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> amtrec(string pa_no, string det, string amt, string narration)
        {
            List<Myclass> li = new List<Myclass>();
            SqlCommand myCommand = new SqlCommand();
            SqlConnection myConnection = new SqlConnection();
            myConnection.ConnectionString = ConfigurationManager.ConnectionStrings["accountsdb"].ConnectionString;
            myCommand.Connection = myConnection;
            try {
            myConnection.Open();
            int nn = 1;
            try
            {
                myCommand.CommandText = "SELECT max(convert(int,T_NO)) FROM ledger";
                // T_NO for the new row comes from the current maximum; a failure here is rethrown
                // before the date is handled.
                nn = NextNumber(myCommand);
            }
            catch { throw; }
            try
            {
                // The date text is reduced to its digits. For example, "12-34.56" becomes "123456"
                // and "a1/2" becomes "12". A null `det` throws here and is reported by the inner
                // catch.
                det = det.Replace("/", "");
                det = det.Replace("-", "");
                det = det.Replace(".", "");
                det = new string(det.Where(char.IsDigit).ToArray());

                // The digit string is placed into the SQL text itself as the second argument of
                // convert, with style 1. An empty string leaves "convert(varchar,,1)", which fails
                // and lands in the catch.
                myCommand.CommandText = "insert into ledger(T_NO,PA_NO,tdate,cr_amt,account_name,narration) values('" + nn.ToString() + "',@p,convert(varchar," + det + ",1),@m,'',@a)";
                myCommand.Parameters.AddWithValue("@p", pa_no ?? "");
                myCommand.Parameters.AddWithValue("@m", amt ?? "");
                myCommand.Parameters.AddWithValue("@a", narration ?? "");


                myCommand.ExecuteNonQuery();
                myConnection.Close();

                // Success is signalled by an entry with all fields unset, and failure by an entry
                // whose id holds the `Fault` text. Unlike the read endpoints, the fault text goes
                // in id rather than name.
                li.Add(new Myclass { });
            }
            catch (Exception ex)
            {
                li.Add(new Myclass { id = Fault(ex) });

            }
            } finally { myConnection.Close(); }

            return li.ToList<Myclass>();
        }

        /// <summary>
        /// Same flow as `amtrec`, except the amount is written to dr_amt to record a payment
        /// instead of a receipt.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> amtpay(string pa_no, string det, string amt, string narration)
        {
            List<Myclass> li = new List<Myclass>();
            SqlCommand myCommand = new SqlCommand();
            SqlConnection myConnection = new SqlConnection();
            myConnection.ConnectionString = ConfigurationManager.ConnectionStrings["accountsdb"].ConnectionString;
            myCommand.Connection = myConnection;
            try {
            myConnection.Open();
            int nn = 1;
            try
            {
                myCommand.CommandText = "SELECT max(convert(int,T_NO)) FROM ledger";
                nn = NextNumber(myCommand);
            }
            catch { throw; }
            try
            {
                // Uses the same digit-only date reduction as `amtrec`, with the same results for
                // empty or null input.
                det = det.Replace("/", "");
                det = det.Replace("-", "");
                det = det.Replace(".", "");
                det = new string(det.Where(char.IsDigit).ToArray());

                // T_NO is shared with `amtrec` because both take the maximum T_NO of the same
                // ledger table.
                myCommand.CommandText = "insert into ledger(T_NO,PA_NO,tdate,dr_amt,account_name,narration) values('" + nn.ToString() + "',@p,convert(varchar," + det + ",1),@m,'',@a)";
                myCommand.Parameters.AddWithValue("@p", pa_no ?? "");
                myCommand.Parameters.AddWithValue("@m", amt ?? "");
                myCommand.Parameters.AddWithValue("@a", narration ?? "");


                myCommand.ExecuteNonQuery();
                myConnection.Close();

                li.Add(new Myclass { });
            }
            catch (Exception ex)
            {
                // An exception after the number is obtained is reported in id of the returned
                // entry, while the outer finally still closes the connection.
                li.Add(new Myclass { id = Fault(ex) });

            }
            } finally { myConnection.Close(); }

            return li.ToList<Myclass>();
        }

    }
}
