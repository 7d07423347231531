/*
 * Exposes Web API actions that build a one-page PDF on disk and read category, login, trip,
 * delivery and ledger rows from two configured SQL Server databases, returning the rows as lists
 * of Myclass or Trip_Deatails objects whose fields are all strings. Every data action creates its
 * own connection, runs parameterized commands, copies each reader row into a new object, and
 * closes the connection in a finally block, so no connection outlives a request. The category and
 * login actions catch exceptions and return an item whose name holds the text from Fault, while
 * the trip, delivery and ledger actions let exceptions propagate to the framework. The only state
 * shared across requests is the lock-guarded static dictionary used by NextNumber.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using WebApplication2.Models;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace WebApplication2.Controllers
{
    public partial class MyController : ApiController
    {


        
        /// <summary>
        /// Always returns true; nothing in the request is read or stored.
        /// </summary>
        [HttpPost]
        public bool AddEmpDetails()
        {
            return true;
        }
        /// <summary>
        /// Rebuilds the same PDF file on each call and returns a fixed text on success, or the text
        /// from Fault on any exception; the file's path is not returned to the caller.
        /// </summary>
        [HttpGet]
        public string GetEmpDetails()
        {
            try
            {
                // MapPath with a relative path resolves against the current request's virtual
                // path, so the folder depends on the route that reached this action;
                // CreateDirectory also creates any missing parent folders.
                if (Directory.Exists(HttpContext.Current.Server.MapPath("images/orderdeta/1")))
                {

                }
                else
                {
                    Directory.CreateDirectory(HttpContext.Current.Server.MapPath("images/orderdeta/1"));
                }
                // Every call writes to this one file name, so each call replaces the previous
                // output.
                string strFileLocation = HttpContext.Current.Server.MapPath("images/orderdeta/1") + "/obvirix12.pdf";

                // If the old file is locked by another reader, Delete throws and the request ends
                // in the catch with the Fault text.
                if (File.Exists(strFileLocation))
                {
                    // If file found, delete it    
                    System.IO.File.Delete(strFileLocation);
                }
                // A5 page whose background is set from the three RGB components given to
                // BaseColor.
                Rectangle pageSize = new Rectangle(PageSize.A5);
                pageSize.BackgroundColor = new BaseColor(70, 87, 128);
                // A Document built from a Rectangle alone uses iTextSharp's default margins of 36
                // points on each side.
                Document dc = new Document(pageSize);
                // FileShare.None makes a second request that writes the file at the same moment
                // fail to open it; that failure also lands in the catch.
                using (FileStream fs = new FileStream(strFileLocation, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // The writer must be bound to the document and stream before Open, or nothing
                    // added later reaches the file.
                    PdfWriter writer = PdfWriter.GetInstance(dc, fs);
                    dc.Open();
                    dc.NewPage();
                    Font bolded = new Font(Font.FontFamily.TIMES_ROMAN, 42, Font.BOLD, BaseColor.BLACK);
                    Font subbodrbold = new Font(Font.FontFamily.TIMES_ROMAN, 14, Font.BOLDITALIC, BaseColor.BLACK);
                    Font NRMLFONTRED = new Font(Font.FontFamily.TIMES_ROMAN, 10, Font.NORMAL, BaseColor.RED);
                    Font NRMLFONT = new Font(Font.FontFamily.TIMES_ROMAN, 8, Font.NORMAL, BaseColor.BLACK);
                    Font NRMLFONTWHITE = new Font(Font.FontFamily.TIMES_ROMAN, 10, Font.BOLD, BaseColor.WHITE);
                    Font NRMLFONTBLACK = new Font(Font.FontFamily.TIMES_ROMAN, 14, Font.NORMAL, BaseColor.BLACK);
                    Font NRMLFONT2 = new Font(Font.FontFamily.TIMES_ROMAN, 14, Font.UNDERLINE, BaseColor.BLUE);
                    Chunk glue = new Chunk(" ");
                    Chunk chunkForBuyerName = new Chunk("TEST\n\n");
                    // The centred title paragraph holds only the chunk with the literal text;
                    // ExtraParagraphSpace and SpacingAfter of 4 points separate it from the next
                    // line.
                    Chunk chunkForBuyerName1 = new Chunk("Sauda Details");
                    Phrase phraseForBuyerName = new Phrase();
                    phraseForBuyerName.Add(chunkForBuyerName1);
                    Paragraph paraforBuyerName = new Paragraph();
                    paraforBuyerName.Alignment = Element.ALIGN_CENTER;
                    paraforBuyerName.Add(phraseForBuyerName);
                    paraforBuyerName.ExtraParagraphSpace = 4;
                    paraforBuyerName.SpacingAfter = 4;
                    dc.Add(paraforBuyerName);
                    // The same variables are reused for a second centred line with the literal
                    // Date, spaced by 8 points instead of 4.
                    chunkForBuyerName1 = new Chunk("Date");
                    phraseForBuyerName = new Phrase();
                    phraseForBuyerName.Add(chunkForBuyerName1);
                    paraforBuyerName = new Paragraph();
                    paraforBuyerName.Alignment = Element.ALIGN_CENTER;
                    paraforBuyerName.Add(phraseForBuyerName);
                    paraforBuyerName.ExtraParagraphSpace = 8;
                    paraforBuyerName.SpacingAfter = 8;
                    dc.Add(paraforBuyerName);

                    Phrase chunckphrase = new Phrase();
                    Paragraph chunckPara = new Paragraph();

                    Chunk chunkForheader = new Chunk();

                    // The four numbers are relative widths summing to 100; with WidthPercentage
                    // 100 on A5 (420 points wide, minus two 36-point margins = 348), the first
                    // column gets 45% or about 156.6 points.
                    PdfPTable tableLayout = new PdfPTable(new float[] { 45f, 30f, 15f, 10f });

                    PdfPCell cell = new PdfPCell();
                    // The first header cell is green; the three that follow are grey.
                    cell.BackgroundColor = BaseColor.GREEN;

                    

                    Paragraph para3 = new Paragraph();
                    para3.Alignment = Element.ALIGN_CENTER;

                    para3.Font.Color = iTextSharp.text.BaseColor.WHITE;
                    chunckphrase = new Phrase();
                    chunkForheader = new Chunk("Party Name" + "\n");
                    chunckphrase.Add(chunkForheader);
                    para3.Add(chunckphrase);

                    cell.BackgroundColor = BaseColor.GREEN;
                    
                    // The first cell's paragraph uses 3 points of spacing, the others 2.
                    para3.ExtraParagraphSpace = 3;
                    para3.SpacingAfter = 3;
                    // AddElement puts the cell in composite mode, so the paragraph's own Alignment
                    // decides the text position rather than the cell's alignment setting.
                    cell.AddElement(para3);
                    // Cells fill the table left to right, so these four AddCell calls make up
                    // exactly one header row.
                    tableLayout.AddCell(cell);

                    cell = new PdfPCell();
                    para3 = new Paragraph();
                    para3.Alignment = Element.ALIGN_CENTER;

                    para3.Font.Color = iTextSharp.text.BaseColor.WHITE;
                    chunckphrase = new Phrase();
                    chunkForheader = new Chunk("Item Name" + "\n");
                    chunckphrase.Add(chunkForheader);
                    para3.Add(chunckphrase);

                    cell.BackgroundColor = BaseColor.GRAY;

                    para3.ExtraParagraphSpace = 2;
                    para3.SpacingAfter = 2;
                    cell.AddElement(para3);
                    tableLayout.AddCell(cell);

                    cell = new PdfPCell();
                    para3 = new Paragraph();
                    // The two numeric columns, Weight/Qty and Rate, are right-aligned; the two
                    // name columns are centred.
                    para3.Alignment = Element.ALIGN_RIGHT;

                    para3.Font.Color = iTextSharp.text.BaseColor.WHITE;
                    chunckphrase = new Phrase();
                    chunkForheader = new Chunk("Weight/Qty" + "\n");
                    chunckphrase.Add(chunkForheader);
                    para3.Add(chunckphrase);

                    cell.BackgroundColor = BaseColor.GRAY;

                    para3.ExtraParagraphSpace = 2;
                    para3.SpacingAfter = 2;
                    cell.AddElement(para3);
                    tableLayout.AddCell(cell);

                    cell = new PdfPCell();
                    para3 = new Paragraph();
                    para3.Alignment = Element.ALIGN_RIGHT;

                    para3.Font.Color = iTextSharp.text.BaseColor.WHITE;
                    chunckphrase = new Phrase();
                    chunkForheader = new Chunk("Rate" + "\n");
                    chunckphrase.Add(chunkForheader);
                    para3.Add(chunckphrase);

                    cell.BackgroundColor = BaseColor.GRAY;

                    para3.ExtraParagraphSpace = 2;
                    para3.SpacingAfter = 2;
                    cell.AddElement(para3);
                    tableLayout.AddCell(cell);
                    // WidthPercentage is set before dc.Add, which is when the table is laid out.
                    tableLayout.WidthPercentage = 100;
                    dc.Add(tableLayout);

                    // Close writes the finished PDF and must run while the FileStream is still
                    // open, which is why it sits inside the using block.
                    dc.Close();

                }
                return "Obvirix Testing";
            }
            catch (Exception ex)
            {
                return Fault(ex);
            }
        }
        /// <summary>
        /// Returns the same fixed text whatever id is passed.
        /// </summary>
        [HttpGet]
        public string GetEmpDetails(string id)
        {
            return "jalraVo";
        }

        // What a caller is told of a failure: a plain text; the details go to the server's log.
        private static string Fault(Exception ex)
        {
            Console.Error.WriteLine(ex);
            return "Error: the request failed";
        }

        // The next max+1 number of a table (cmd holds the max query); one past any number already handed out
        // here, so that requests running at once never get the same one.
        private static readonly Dictionary<string, int> lastNumbers = new Dictionary<string, int>();
        private static int NextNumber(SqlCommand cmd)
        {
            // The query runs before the lock is taken, so other callers are not held up while the
            // database answers; a query that returns no row gives null, and Convert.ToInt32(null)
            // yields 0.
            object max = cmd.ExecuteScalar();
            // The key joins the database name and the lower-cased query, so the same query text in
            // a different letter case shares one counter, while the same query on another database
            // gets its own.
            string key = cmd.Connection.Database + ":" + cmd.CommandText.ToLowerInvariant();
            lock (lastNumbers)
            {
                int last;
                lastNumbers.TryGetValue(key, out last);
                // Takes the larger of the table's max and the last number handed out, then adds 1:
                // with max 7 and no entry the result is 8; called again before the row is saved,
                // max is still 7 but last is 8, giving 9; an empty table (DBNull) starts at 1. A
                // max outside the int range makes Convert.ToInt32 throw.
                lastNumbers[key] = Math.Max(max is DBNull ? 0 : Convert.ToInt32(max), last) + 1;
                return lastNumbers[key];
            }
        }

        /// <summary>
        /// Returns every CategoryMaster row ordered by name; id and name are read by column
        /// position 0 and 1, so they depend on the table's column order.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> frontcatfetch()
        {
            List<Myclass> sndinddetails = new List<Myclass>();
            SqlCommand myCmd = new SqlCommand();
            SqlConnection conn = new SqlConnection();
            SqlDataAdapter myadap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            try
            {
                int k = 1;
                bool valid = false;
                // A missing connection string entry throws inside the try and is reported through
                // the catch.
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["taldelio"].ConnectionString;
                myCmd.Connection = conn;
                string cc;
                cc = "SELECT * FROM CategoryMaster order by name";
                SqlCommand myCommand1 = new SqlCommand(cc, conn);
                conn.Open();
                SqlDataReader myReader2;
                myReader2 = myCommand1.ExecuteReader();
                while (myReader2.Read())
                {
                    // impcat holds a running counter that starts at 2, so the third row read gets
                    // "4".
                    sndinddetails.Add(new Myclass() { id = myReader2[0].ToString(), name = myReader2[1].ToString(), impcat = (k + 1).ToString() });
                    k = k + 1;
                }
                myReader2.Close();
                // Closing and reopening here leaves an open connection for the finally block,
                // whose Close ends it; Close on an already closed connection does nothing.
                conn.Close();
                conn.Open();
               
            }
            catch (Exception ex)
            {
                // Rows read before the failure stay in the list, followed by one item whose name
                // is the Fault text and whose id is empty.
                sndinddetails.Add(new Myclass() { name = Fault(ex), id = "" });
            }
            finally
            {
                conn.Close();
            }
            return sndinddetails.ToList();
        }

        /// <summary>
        /// Returns one page of at most 6 categories in name order, skipping cnt rows first: cnt 12
        /// returns rows 13 to 18, and a cnt past the end returns an empty list.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> catlistfetch(int cnt)
        {
            List<Myclass> sndinddetails = new List<Myclass>();
            SqlCommand myCmd = new SqlCommand();
            SqlConnection conn = new SqlConnection();
            SqlDataAdapter myadap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            try
            {
                int k = 1;
                bool valid = false;
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["taldelio"].ConnectionString;
                myCmd.Connection = conn;
                string cc;
                cc = "SELECT * FROM CategoryMaster order by name OFFSET @cnt ROWS FETCH NEXT 6 ROWS ONLY";
                SqlCommand myCommand1 = new SqlCommand(cc, conn);
                // SQL Server rejects a negative OFFSET, so a negative cnt yields only the Fault
                // item.
                myCommand1.Parameters.AddWithValue("@cnt", cnt);
                conn.Open();
                SqlDataReader myReader2;
                myReader2 = myCommand1.ExecuteReader();
                while (myReader2.Read())
                {
                    // The impcat counter restarts at 2 on every page, so it numbers rows within
                    // the page, not within the whole list.
                    sndinddetails.Add(new Myclass() { id = myReader2[0].ToString(), name = myReader2[1].ToString(), impcat = (k + 1).ToString() });
                    k = k + 1;
                }
                myReader2.Close();
                conn.Close();
                conn.Open();
               
            }
            catch (Exception ex)
            {
                sndinddetails.Add(new Myclass() { name = Fault(ex), id = "" });
            }
            finally
            {
                conn.Close();
            }
            return sndinddetails.ToList();
        }


        /// <summary>
        /// Returns only categories whose Category column is 'Yes', with impcat left empty.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> impcatfetch()
        {
            List<Myclass> sndinddetails = new List<Myclass>();
            SqlCommand myCmd = new SqlCommand();
            SqlConnection conn = new SqlConnection();
            SqlDataAdapter myadap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            try
            {
                bool valid = false;
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["taldelio"].ConnectionString;
                myCmd.Connection = conn;
                string cc;
                // Converting id to int sorts numerically, so "10" comes before "9" in this
                // descending order; any id that is not a whole number makes SQL Server fail the
                // query and the Fault item is returned.
                cc = "SELECT * FROM CategoryMaster where Category='Yes' order by convert(int,id) desc";
                SqlCommand myCommand1 = new SqlCommand(cc, conn);
                conn.Open();
                SqlDataReader myReader2;
                myReader2 = myCommand1.ExecuteReader();
                int k = 1;
                while (myReader2.Read())
                {
                    sndinddetails.Add(new Myclass() { id = myReader2[0].ToString(), name = myReader2[1].ToString(), impcat = "" });
                    k = k + 1;
                }
                myReader2.Close();
                conn.Close();
                conn.Open();
               
            }
            catch (Exception ex)
            {
                sndinddetails.Add(new Myclass() { name = Fault(ex), id = "" });
            }
            finally
            {
                conn.Close();
            }
            return sndinddetails.ToList();
        }


        /// <summary>
        /// Always returns a list with exactly one item: name is "True" or "False", id is the uid,
        /// impcat the nm column and mrp the previlleges column; on no match the last three are
        /// empty.
        /// </summary>
        [HttpGet]
        public IEnumerable<Myclass> logindata(string unm, string pwd)
        {
            List<Myclass> sndinddetails = new List<Myclass>();
            SqlCommand myCmd = new SqlCommand();
            SqlConnection conn = new SqlConnection();
            SqlDataAdapter myadap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            Order MyOrder = new Order();
            try
            {
                bool valid = false;
                string nm = "";
                string uid = "";
                string regid = "";
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["quareto"].ConnectionString;
                myCmd.Connection = conn;
                string cc;
                cc = "SELECT uid, unm, pwd, bid, previlleges, nm from user_master where unm=@unm and pwd=@pwd";
                SqlCommand myCommand1 = new SqlCommand(cc, conn);
                // A null unm or pwd is sent to SQL as an empty string.
                myCommand1.Parameters.AddWithValue("@unm", unm ?? "");
                myCommand1.Parameters.AddWithValue("@pwd", pwd ?? "");
                conn.Open();
                SqlDataReader myReader2;
                myReader2 = myCommand1.ExecuteReader();
                while (myReader2.Read())
                {
                    // The C# == repeats the match with ordinal, case-sensitive comparison, so a
                    // row the database returns under a case-insensitive collation is still
                    // rejected if the letter case differs; a null unm or pwd never equals the
                    // returned string, so null input never validates.
                    if (unm == myReader2["unm"].ToString() & pwd == myReader2["PWD"].ToString())
                    {
                        valid = true;
                        nm = myReader2["nm"].ToString();
                        uid = myReader2["uid"].ToString();
                        regid = myReader2["previlleges"].ToString();
                        // Only the first row that passes the check is used.
                        break;
                    }
                }
                myReader2.Close();
                conn.Close();
                conn.Open();
                conn.Close();
                sndinddetails.Add(new Myclass() { name = valid.ToString(), id = uid, impcat = nm, mrp = regid });
            }
            catch (Exception ex)
            {
                // On failure the single item carries the Fault text in name instead of "True" or
                // "False".
                sndinddetails.Add(new Myclass() { name = Fault(ex), id = "", impcat = "" });
            }
            finally
            {
                conn.Close();
            }

            return sndinddetails.ToList();
        }


        /// <summary>
        /// Returns the pending trips of one party, ordered numerically by TNO and then SRNO; with
        /// no catch, a failure such as a non-numeric TNO reaches the framework as an error
        /// response, after finally closes the connection.
        /// </summary>
        [HttpGet]
        public IEnumerable<Trip_Deatails> mypendingtrip(string uid)
        {
            List<Trip_Deatails> sndinddetails = new List<Trip_Deatails>();
           
            
                SqlCommand myCmd = new SqlCommand();
                SqlConnection conn = new SqlConnection();
                SqlDataAdapter myadap = new SqlDataAdapter();
                DataSet ds = new DataSet();
                int i = 0;
                bool valid = false;
                Order MyOrder = new Order();
                
                try {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["quareto"].ConnectionString;
                myCmd.Connection = conn;
                
                conn.Open();
                myCmd.CommandText = "SELECT * FROM Vehicle_Tripmaster WHERE PA_no=@uid AND STAT='Pending' ORDER BY CONVERT(INT,TNO),CONVERT(INT,SRNO)  ";
                myCmd.Parameters.AddWithValue("@uid", uid ?? "");
                SqlDataReader sqldr = myCmd.ExecuteReader();
                while (sqldr.Read())
                {
                    // col5 joins quantity and unit with a space, so QTY 12 and PUNIT kg give "12
                    // kg".
                    sndinddetails.Add(new Trip_Deatails() { col1 = sqldr["TNO"].ToString(), col2 = sqldr["SRNO"].ToString(), col3 = sqldr["UP"].ToString(), col4 = sqldr["UADD"].ToString(), col5 = sqldr["QTY"].ToString() + " " + sqldr["PUNIT"].ToString(), col6 = sqldr["FRGHT"].ToString(), col7 = sqldr["ADVANCE"].ToString(), col8 = sqldr["VNO"].ToString() });
                }
                conn.Close();
             
                } finally { conn.Close(); }
            return sndinddetails.ToList();
        }



        /// <summary>
        /// Returns the deliveries of one party between two dates, ordered by date and then
        /// numerically by trip and serial number.
        /// </summary>
        [HttpGet]
        public IEnumerable<Trip_Deatails> mycompletedtrip(string uid, string frdt, string todt)
        {
            List<Trip_Deatails> sndinddetails = new List<Trip_Deatails>();


            SqlCommand myCmd = new SqlCommand();
            SqlConnection conn = new SqlConnection();
            SqlDataAdapter myadap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            bool valid = false;
            // Slashes, hyphens and dots are removed, so a date typed as dd/mm/yyyy becomes eight
            // digits; a null frdt or todt throws here, before the try, and no connection is
            // opened.
            frdt = frdt.Replace(@"/", "");
            frdt = frdt.Replace(@"-", "");
            frdt = frdt.Replace(@".", "");
            todt = todt.Replace(@"/", "");
            todt = todt.Replace(@"-", "");
            todt = todt.Replace(@".", "");
            Order MyOrder = new Order();

            try {
            conn.ConnectionString = ConfigurationManager.ConnectionStrings["quareto"].ConnectionString;
            myCmd.Connection = conn;

            conn.Open();
            myCmd.CommandText = "SELECT * FROM vehicle_Delmaster WHERE PAno=@uid and tdate>=convert(varchar,@frdt,1) and tdate<=convert(varchar,@todt,1) ORDER BY tdate, CONVERT(INT,TNO),CONVERT(INT,SRNO)  ";
            myCmd.Parameters.AddWithValue("@uid", uid ?? "");
            myCmd.Parameters.AddWithValue("@frdt", frdt);
            myCmd.Parameters.AddWithValue("@todt", todt);
            SqlDataReader sqldr = myCmd.ExecuteReader();
            while (sqldr.Read())
            {
                double ttlfrt = 0;
                try
                {
                    ttlfrt = Convert.ToDouble(sqldr["frght"].ToString());
                }
                catch
                {

                }
                // tdate is reformatted as dd-MM-yy; a value that is not a date throws out of the
                // method, discarding the rows read so far.
                sndinddetails.Add(new Trip_Deatails() { col1 = sqldr["TNO"].ToString(), col2 = sqldr["SRNO"].ToString(), col3 = sqldr["UP"].ToString(), col4 = sqldr["qty"].ToString(), col5 = Convert.ToDateTime(sqldr["tdate"].ToString()).ToString("dd-MM-yy"), col6 = ttlfrt.ToString() });
            }
            conn.Close();

            } finally { conn.Close(); }
            return sndinddetails.ToList();
        }

        /// <summary>
        /// Returns the delivery row for one trip and serial number of a party, joined with its trip
        /// row; the comma join with the WHERE conditions acts as an inner join, so a delivery with
        /// no matching trip gives an empty list.
        /// </summary>
        [HttpGet]
        public IEnumerable<Trip_Deatails> delinfo(string uid, string tno, string srno)
        {
            List<Trip_Deatails> sndinddetails = new List<Trip_Deatails>();


            SqlCommand myCmd = new SqlCommand();
            SqlConnection conn = new SqlConnection();
            SqlDataAdapter myadap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            bool valid = false;
            Order MyOrder = new Order();

            try {
            conn.ConnectionString = ConfigurationManager.ConnectionStrings["quareto"].ConnectionString;
            myCmd.Connection = conn;

            conn.Open();
            string minstr = "()";
           
            myCmd.CommandText = "SELECT vd.*, vt.frght as actfrght, vt.advance, vt.tripfrm FROM vehicle_Delmaster vd, Vehicle_Tripmaster vt WHERE vt.tno=vd.tno and vt.srno=vd.srno and vd.PAno=@uid and vd.tno=@tno and vd.srno=@srno ";
            myCmd.Parameters.AddWithValue("@uid", uid ?? "");
            myCmd.Parameters.AddWithValue("@tno", tno ?? "");
            myCmd.Parameters.AddWithValue("@srno", srno ?? "");
            SqlDataReader sqldr = myCmd.ExecuteReader();
            while (sqldr.Read())
            {
                // Each amount is parsed on its own, so one bad value becomes 0 without affecting
                // the other two.
                double ttlfrt = 0;
                try
                {
                    ttlfrt = Convert.ToDouble(sqldr["frght"].ToString());
                   
                }
                catch
                {

                }
                double actfrt = 0;
                try
                {
                    actfrt = Convert.ToDouble(sqldr["actfrght"].ToString());
                }
                catch
                {

                }
                double adv = 0;
                try
                {
                    adv = Convert.ToDouble(sqldr["advance"].ToString());
                }
                catch
                {

                }
                // col7 is the trip's freight from Vehicle_Tripmaster and col9 the delivery's
                // freight from vehicle_Delmaster, so both are available for comparison.
                sndinddetails.Add(new Trip_Deatails() { col1 = sqldr["TNO"].ToString(), col2 = sqldr["SRNO"].ToString(), col3 = sqldr["vno"].ToString(), col4 = sqldr["tripfrm"].ToString(), col5 = sqldr["UP"].ToString(), col6 = sqldr["uadd"].ToString(), col7 = actfrt.ToString(), col8 = adv.ToString(), col9 = ttlfrt.ToString(), col10 = sqldr["qty"].ToString() });
            }
            conn.Close();

            } finally { conn.Close(); }
            return sndinddetails.ToList();
       
            
        }

        /// <summary>
        /// Builds a ledger statement: one opening-balance row from all entries before frdt, then
        /// each entry between frdt and todt.
        /// </summary>
        [HttpGet]
        public IEnumerable<Trip_Deatails> ledgerstmt(string uid, string frdt, string todt)
        {
            List<Trip_Deatails> sndinddetails = new List<Trip_Deatails>();


            SqlCommand myCmd = new SqlCommand();
            SqlConnection conn = new SqlConnection();
            SqlDataAdapter myadap = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int i = 0;
            bool valid = false;
            // The same separator stripping as in mycompletedtrip; null dates throw here, outside
            // the try.
            frdt = frdt.Replace(@"/", "");
            frdt = frdt.Replace(@"-", "");
            frdt = frdt.Replace(@".", "");
            todt = todt.Replace(@"/", "");
            todt = todt.Replace(@"-", "");
            todt = todt.Replace(@".", "");
            Order MyOrder = new Order();

            try {
            conn.ConnectionString = ConfigurationManager.ConnectionStrings["quareto"].ConnectionString;
            myCmd.Connection = conn;

            conn.Open();
            // The three parameters are added once; only CommandText changes between the three
            // queries, and the same Parameters collection is reused by each.
            myCmd.Parameters.AddWithValue("@uid", uid ?? "");
            myCmd.Parameters.AddWithValue("@frdt", frdt);
            myCmd.Parameters.AddWithValue("@todt", todt);
            double ttldrcr = 0;
            try
            {
                myCmd.CommandText = "SELECT sum(Convert(float, dr_Amt)) FROM ledger where pa_no=@uid and T_Date<convert(varchar,@frdt,1) and isnumeric(dr_Amt)=1";
                ttldrcr = Convert.ToDouble(myCmd.ExecuteScalar().ToString());
            }
            catch
            {
            }
            try
            {
                myCmd.CommandText = "SELECT sum(Convert(float, cr_Amt)) FROM ledger where pa_no=@uid and T_Date<convert(varchar,@frdt,1) and isnumeric(cr_Amt)=1";
                // Opening balance is debits minus credits before frdt: debits 500 and credits 800
                // give -300.
                ttldrcr = ttldrcr - Convert.ToDouble(myCmd.ExecuteScalar().ToString());
            }
            catch
            {
            }
            // A positive balance goes in the debit column; zero or negative goes in the credit
            // column with its sign flipped, so -300 appears as 300 there; the entity is a
            // non-breaking space in place of a date.
            if (ttldrcr > 0)
            {
                sndinddetails.Add(new Trip_Deatails() { col1 = "&nbsp;", col2 = "Opening Balance", col3 = ttldrcr.ToString(), col4 = "" });
            }
            else
            {
                sndinddetails.Add(new Trip_Deatails() { col1 = "&nbsp;", col2 = "Opening Balance", col3 = "", col4 =(ttldrcr * -1).ToString() });
            }
            // Period entries are ordered by date and then numerically by T_NO.
            myCmd.CommandText = "SELECT * FROM ledger where T_Date>=convert(varchar,@frdt,1) and T_Date<=convert(varchar,@todt) and pa_no=@uid order by T_Date, Convert(int,T_NO) ";
            SqlDataReader sqldr = myCmd.ExecuteReader();
            while (sqldr.Read())
            {
                string descr="";
                descr = sqldr["description"].ToString();
                // Entries of type Adv or with no type keep the plain description; any other type
                // is prefixed, so type X and text T give "X - T".
                if (sqldr["vtype"].ToString() == "Adv" || sqldr["vtype"].ToString()=="")
                {
                }
                else
                {
                    descr=sqldr["vtype"].ToString()+" - "+descr;
                }

                // Unlike the opening balance, the debit and credit amounts are passed through as
                // stored, without parsing.
                sndinddetails.Add(new Trip_Deatails() { col1 = Convert.ToDateTime(sqldr["T_Date"].ToString()).ToString("dd-MM-yy"), col2 = descr, col3 = sqldr["dr_Amt"].ToString(), col4 = sqldr["cr_Amt"].ToString() });
            }
            conn.Close();

            } finally { conn.Close(); }
            return sndinddetails.ToList();

        }
    }
}
