/*
 * Records a list of brokered orders: each one becomes a sale row and a mirrored purchase row, a
 * row in a PDF table, and a set of fields in a backtick-separated summary string that the endpoint
 * returns. orderinsert first reserves a number in pdf_master that names the PDF, then resolves the
 * company's folder through OrderFolder. It then loops over the orders, drawing a new deal number
 * for each and committing its two inserts together. All SQL runs through one shared SqlCommand and
 * connection, so the connection must be open before the first query and parameters are cleared or
 * reset before each one. Failed lookups of company initials and party details fall back to
 * defaults, while failures in numbering, inserts, file or folder work end the call with the Fault
 * text.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Data.SqlClient;
using System.Data;
using WebApplication2.Models;
using System.IO;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Converters;
using System.Net.Mail;
using System.Net.Mime;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace WebApplication2.Controllers
{
    public partial class MyController : ApiController
    {
        /// <summary>
        /// POST endpoint whose string result is either the summary built in mail2 or, on any
        /// failure, the Fault text.
        /// </summary>
        [HttpPost]
        public String orderinsert([FromBody]List<Order> ord)
        {
            // Every query and insert below reuses this one command, changing only its text,
            // parameters and transaction.
            SqlCommand com = new SqlCommand();
            SqlConnection connection3 = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int pdfcount = 0;
            try
            {

                bool fg = false;
                // The command is bound to the connection before Open, and the connection stays
                // open through the whole order loop.
                connection3.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                com.Connection = connection3;
                connection3.Open();


                string terms = "";
                string mailc = "";

                string mail2 = "";
                string ms = "";
                DateTime dt = DateTime.Now;
                // The server clock is converted to India Standard Time, so the summary date, the
                // PDF date and both register dates come from one zone whatever the host's own zone
                // is. If the host lacks this zone id, the lookup throws into the outer catch.
                TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
                DateTime indianTime = TimeZoneInfo.ConvertTime(dt, INDIAN_ZONE);


                // mail2 is the summary being built: fields are joined by a backtick, starting with
                // the date as two-digit day, short month name and two-digit year.
                mail2 = indianTime.ToString("dd-MMM-yy");
                // The first order supplies the header name for the whole summary. An empty or null
                // list throws here, and the outer catch returns the Fault text.
                mail2 = mail2 + "`" + ord[0].SPANM;



                string vv = "1";

                string pdtid = "1";
                try
                {
                    // Uses the highest existing id plus one (1 on an empty table), never one
                    // already handed out; a failing query goes to the outer catch.
                    com.CommandText = "select max(Convert(int,pid)) from pdf_master";
                    pdtid = NextNumber(com).ToString();
                }
                catch
                {
                    // The bare rethrow keeps the original exception, so the outer catch handles
                    // it.
                    throw;
                }
                // The reserved number is stored at once, so the max query of the next call moves
                // past it. The same number names the PDF file below.
                com.CommandText = "insert into pdf_master values('" + pdtid.ToString() + "')";
                com.ExecuteNonQuery();
                string compinitials = "";

                try
                {
                    com.CommandText = "SELECT compinitial FROM comp_master where cid=@cid";
                    // Cleared because the shared command may still carry parameters from an
                    // earlier query.
                    com.Parameters.Clear();
                    com.Parameters.AddWithValue("@cid", ord[0].compid ?? "");
                    // If no company row matches, ExecuteScalar returns null and ToString throws.
                    // The empty catch then leaves compinitials empty, and deal numbers appear in
                    // the summary without a prefix.
                    compinitials = com.ExecuteScalar().ToString();
                }
                catch
                { }
                // Both paths are mapped against the current request, so compid "7" gives the
                // orderdeta folder plus \7. A null compid maps to the orderdeta folder itself,
                // which OrderFolder accepts.
                string orderdir = OrderFolder(System.Web.HttpContext.Current.Server.MapPath("images/orderdeta"), System.Web.HttpContext.Current.Server.MapPath("images/orderdeta/" + ord[0].compid));
                if (System.IO.Directory.Exists(orderdir))
                {
                }
                else
                {
                    // CreateDirectory also creates any missing parent folders.
                    System.IO.Directory.CreateDirectory(orderdir);
                }

                string pdfpath = "";
                // For example, reserved number "12" gives orderdir/12.pdf, one file per call.
                pdfpath = orderdir + "/" + pdtid + ".pdf";


                // FileMode.Create replaces any existing file with the same name.
                FileStream fs = new FileStream(pdfpath, FileMode.Create, FileAccess.Write);
                // The finally block releases the file handle even when PDF writing or an insert
                // throws; a partly written file stays on disk.
                try
                {
                    // A4 page with 10-point margins on all four sides.
                    Document doc = new Document(iTextSharp.text.PageSize.A4, 10, 10, 10, 10);
                    PdfWriter writer = PdfWriter.GetInstance(doc, fs);
                    doc.Open();
                    iTextSharp.text.Font fontpdffont = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 42, iTextSharp.text.Font.BOLD, BaseColor.BLACK);
                    iTextSharp.text.Font fontH3 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 14, iTextSharp.text.Font.BOLDITALIC, BaseColor.BLACK);
                    iTextSharp.text.Font fontH5 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 10, iTextSharp.text.Font.NORMAL, BaseColor.RED);
                    iTextSharp.text.Font fontflood = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 8, iTextSharp.text.Font.NORMAL, BaseColor.BLACK);
                    //Bold White
                    iTextSharp.text.Font fontsubhead = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 10, iTextSharp.text.Font.BOLD, BaseColor.WHITE);
                    iTextSharp.text.Font fontsubhead1 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 14, iTextSharp.text.Font.NORMAL, BaseColor.BLACK);
                    iTextSharp.text.Font fontsubhead2 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 14, iTextSharp.text.Font.UNDERLINE, BaseColor.BLUE);
                    Chunk chknspc = new Chunk(" ");
                    Chunk chkCell1 = new Chunk("TEST\n\n", fontpdffont);
                    Chunk chunkhead3 = new Chunk("Sauda Details", fontH3);
                    Phrase phrasehd3 = new Phrase();
                    phrasehd3.Add(chunkhead3);
                    Paragraph pHead3 = new Paragraph();
                    pHead3.Alignment = Element.ALIGN_CENTER;
                    pHead3.Add(phrasehd3);
                    pHead3.ExtraParagraphSpace = 4;
                    pHead3.SpacingAfter = 4;
                    doc.Add(pHead3);

                    Chunk chunkhead5 = new Chunk("Date : " + indianTime.ToString("dd-MMM-yy"), fontH5);
                    Phrase phrasehd5 = new Phrase();
                    phrasehd5.Add(chunkhead5);
                    Paragraph pHead5 = new Paragraph();
                    pHead5.Alignment = Element.ALIGN_CENTER;
                    pHead5.Add(phrasehd5);
                    pHead5.ExtraParagraphSpace = 8;
                    pHead5.SpacingAfter = 8;
                    doc.Add(pHead5);

                    Phrase phraseFL;
                    Paragraph paraFL;
                    Chunk chunkFL;

                    // Relative widths 45:30:15:10. With WidthPercentage 100 set later, the 575
                    // points between A4's margins (595 minus 2×10) split into about 258.75, 172.5,
                    // 86.25 and 57.5 points. The table fills rows four cells at a time, so every
                    // row must add exactly four cells in header order.
                    PdfPTable table = new PdfPTable(new float[] { 45f, 30f, 15f, 10f });
                    PdfPCell cell = new PdfPCell();
                    Paragraph p = new Paragraph();
                    p.Alignment = Element.ALIGN_CENTER;
                    p.Font.Color = iTextSharp.text.BaseColor.WHITE;
                    //Cell 1
                    phraseFL = new Phrase();
                    chunkFL = new Chunk("Party Name\n", fontsubhead);
                    phraseFL.Add(chunkFL);
                    p.Add(phraseFL);
                    // Header cells use a gray background behind the white bold fontsubhead text.
                    cell.BackgroundColor = BaseColor.GRAY;
                    p.ExtraParagraphSpace = 3;
                    p.SpacingAfter = 3;
                    cell.AddElement(p);
                    table.AddCell(cell);
                    //Cell 2
                    cell = new PdfPCell();
                    p = new Paragraph();
                    p.Alignment = Element.ALIGN_CENTER;
                    p.Font.Color = iTextSharp.text.BaseColor.WHITE;
                    phraseFL = new Phrase();
                    chunkFL = new Chunk("Item Name\n", fontsubhead);
                    phraseFL.Add(chunkFL);
                    p.Add(phraseFL);
                    cell.BackgroundColor = BaseColor.GRAY;
                    p.ExtraParagraphSpace = 2;
                    p.SpacingAfter = 2;
                    cell.AddElement(p);
                    table.AddCell(cell);
                    //Cell 3
                    cell = new PdfPCell();
                    p = new Paragraph();
                    // The two numeric columns are right-aligned, for headers and data alike.
                    p.Alignment = Element.ALIGN_RIGHT;
                    p.Font.Color = iTextSharp.text.BaseColor.WHITE;
                    phraseFL = new Phrase();
                    chunkFL = new Chunk("Weight/Qty\n", fontsubhead);
                    phraseFL.Add(chunkFL);
                    p.Add(phraseFL);
                    cell.BackgroundColor = BaseColor.GRAY;
                    p.ExtraParagraphSpace = 2;
                    p.SpacingAfter = 2;
                    cell.AddElement(p);
                    table.AddCell(cell);
                    //Cell 4
                    cell = new PdfPCell();
                    p = new Paragraph();
                    p.Alignment = Element.ALIGN_RIGHT;
                    p.Font.Color = iTextSharp.text.BaseColor.WHITE;
                    phraseFL = new Phrase();
                    chunkFL = new Chunk("Rate\n", fontsubhead);
                    phraseFL.Add(chunkFL);
                    p.Add(phraseFL);
                    cell.BackgroundColor = BaseColor.GRAY;
                    p.ExtraParagraphSpace = 2;
                    p.SpacingAfter = 2;
                    cell.AddElement(p);
                    table.AddCell(cell);



                    // One table row, one deal number and one pair of register rows per order, in
                    // list order.
                    for (int i = 0; i < ord.Count; i++)
                    {

                        cell = new PdfPCell();
                        p = new Paragraph();
                        p.Alignment = Element.ALIGN_CENTER;
                        phraseFL = new Phrase();
                        chunkFL = new Chunk(ord[i].PPANM, fontflood);
                        phraseFL.Add(chunkFL);
                        p.Add(phraseFL);
                        p.ExtraParagraphSpace = 2;
                        p.SpacingAfter = 2;
                        cell.AddElement(p);
                        table.AddCell(cell);

                        cell = new PdfPCell();
                        p = new Paragraph();
                        p.Alignment = Element.ALIGN_CENTER;
                        phraseFL = new Phrase();
                        chunkFL = new Chunk(ord[i].PNM, fontflood);
                        phraseFL.Add(chunkFL);
                        p.Add(phraseFL);
                        p.ExtraParagraphSpace = 2;
                        p.SpacingAfter = 2;
                        cell.AddElement(p);
                        table.AddCell(cell);

                        cell = new PdfPCell();
                        p = new Paragraph();
                        p.Alignment = Element.ALIGN_RIGHT;
                        phraseFL = new Phrase();
                        chunkFL = new Chunk(ord[i].qty, fontflood);
                        phraseFL.Add(chunkFL);
                        p.Add(phraseFL);
                        p.ExtraParagraphSpace = 2;
                        p.SpacingAfter = 2;
                        cell.AddElement(p);
                        table.AddCell(cell);

                        cell = new PdfPCell();
                        p = new Paragraph();
                        p.Alignment = Element.ALIGN_RIGHT;
                        phraseFL = new Phrase();
                        chunkFL = new Chunk(ord[i].price, fontflood);
                        phraseFL.Add(chunkFL);
                        p.Add(phraseFL);
                        p.ExtraParagraphSpace = 2;
                        p.SpacingAfter = 2;
                        cell.AddElement(p);
                        table.AddCell(cell);

                        // Defaults to today's India date as eight digits. It is replaced by the
                        // order's sdt when that parses, and an unparseable sdt silently keeps the
                        // default.
                        string pdate = indianTime.ToString("yyyyMMdd");
                        try
                        {
                            // Convert.ToDateTime parses with the current culture, so the same sdt
                            // text can read differently on hosts with other cultures.
                            pdate = Convert.ToDateTime(ord[i].sdt).ToString("yyyyMMdd");
                        }
                        catch
                        {

                        }

                        //---------------------------
                        //START sale insert-new
                        //---------------------------
                        int tno = 1;
                        try
                        {
                            com.CommandText = "select max(Convert(int,tno)) from sale_register";
                            // The max is read fresh for every order, so each order gets its own
                            // deal number, shared by its sale and purchase rows.
                            tno = NextNumber(com);
                        }
                        catch (Exception ex)
                        {
                            // NextNumber numbers the first deal of an empty register 1; a failing
                            // query goes to the outer catch.
                            throw;
                        }

                        // The transaction spans only the two inserts, so one order's sale row is
                        // never committed without its purchase row. There is no Rollback call;
                        // closing the connection in the outer finally ends an uncommitted
                        // transaction.
                        SqlTransaction tr = connection3.BeginTransaction();
                        com.Transaction = tr;
                        // No column list is given, so values fill columns by position and must
                        // match the table's column order. Literals fill fixed columns, including
                        // 'Pending'. Both dates are concatenated as eight-digit numbers and
                        // converted to text by SQL.
                        com.CommandText = "insert into sale_register values (Convert(varchar," + indianTime.ToString("yyyyMMdd") + ",1), @tno,@party1,@party2,@pid,@qty,@price,@bkg,'0','',@pkg,@bc,@compid,'','Pending',@wt,@brand,@terms,convert(varchar," + pdate + ",1))";
                        com.Parameters.Clear();
                        com.Parameters.AddWithValue("@tno", tno.ToString());
                        // Null fields become "" because AddWithValue with null would leave the
                        // parameter without a value and fail the command.
                        com.Parameters.AddWithValue("@party1", ord[i].spaid ?? "");
                        com.Parameters.AddWithValue("@party2", ord[i].ppaid ?? "");
                        com.Parameters.AddWithValue("@pid", ord[i].pid ?? "");
                        com.Parameters.AddWithValue("@qty", ord[i].qty ?? "");
                        com.Parameters.AddWithValue("@price", ord[i].price ?? "");
                        com.Parameters.AddWithValue("@bkg", ord[i].sbkg ?? "");
                        com.Parameters.AddWithValue("@pkg", ord[i].pkg ?? "");
                        com.Parameters.AddWithValue("@bc", ord[i].sbc ?? "");
                        com.Parameters.AddWithValue("@compid", ord[i].compid ?? "");
                        com.Parameters.AddWithValue("@wt", ord[i].wt ?? "");
                        com.Parameters.AddWithValue("@brand", ord[i].brand ?? "");
                        com.Parameters.AddWithValue("@terms", ord[i].terms ?? "");
                        com.ExecuteNonQuery();


                        // Mirror of the sale row: the parties are swapped and the p-prefixed bkg
                        // and bc replace the s-prefixed ones, while the deal number and all other
                        // values stay the same.
                        com.CommandText = "insert into Purchase_register values(Convert(varchar," + indianTime.ToString("yyyyMMdd") + ",1), @tno,@party1,@party2,@pid,@qty,@price,@bkg,'0','',@pkg,@bc,@compid,'','Pending',@wt,@brand,@terms,convert(varchar," + pdate + ",1))";
                        com.Parameters.Clear();
                        com.Parameters.AddWithValue("@tno", tno.ToString());
                        com.Parameters.AddWithValue("@party1", ord[i].ppaid ?? "");
                        com.Parameters.AddWithValue("@party2", ord[i].spaid ?? "");
                        com.Parameters.AddWithValue("@pid", ord[i].pid ?? "");
                        com.Parameters.AddWithValue("@qty", ord[i].qty ?? "");
                        com.Parameters.AddWithValue("@price", ord[i].price ?? "");
                        com.Parameters.AddWithValue("@bkg", ord[i].pbkg ?? "");
                        com.Parameters.AddWithValue("@pkg", ord[i].pkg ?? "");
                        com.Parameters.AddWithValue("@bc", ord[i].pbc ?? "");
                        com.Parameters.AddWithValue("@compid", ord[i].compid ?? "");
                        com.Parameters.AddWithValue("@wt", ord[i].wt ?? "");
                        com.Parameters.AddWithValue("@brand", ord[i].brand ?? "");
                        com.Parameters.AddWithValue("@terms", ord[i].terms ?? "");
                        com.ExecuteNonQuery();
                        tr.Commit();
                        //---------------------
                        //END sale insert-new

                        //-------------------------
                        //START details send to DI
                        //-------------------------
                        String add = " ";

                        // @pano is set once and serves the four party lookups below, which change
                        // only the command text. All of them read the ppaid party.
                        com.Parameters.Clear();
                        com.Parameters.AddWithValue("@pano", ord[i].ppaid ?? "");

                        try
                        {

                            com.CommandText = "Select CPA_ADDRESS from party_master where PA_NO=@pano";
                            // A missing party row makes ToString on null throw, and the empty
                            // catch keeps the default. A NULL column comes back as DBNull, whose
                            // ToString gives "".
                            add = com.ExecuteScalar().ToString();
                        }
                        catch
                        {

                        }

                        String contactno = "NA";


                        try
                        {

                            com.CommandText = "Select Contactno from party_master where PA_NO=@pano";
                            contactno = com.ExecuteScalar().ToString();
                        }
                        catch
                        {

                        }


                        String gstno = "NA";


                        try
                        {

                            com.CommandText = "Select gstno from party_master where PA_NO=@pano";
                            gstno = com.ExecuteScalar().ToString();
                        }
                        catch
                        {

                        }


                        String fssai = "NA";


                        try
                        {

                            com.CommandText = "Select FSSAI from party_master where PA_NO=@pano";
                            fssai = com.ExecuteScalar().ToString();
                        }
                        catch
                        {

                        }
                        // Each order appends 13 fields, so with the date and header name first, n
                        // orders give 2 + 13n fields; two orders give 28. The deal number is the
                        // company initials followed by tno, so "AB" and 57 give "AB57".
                        mail2 = mail2 + "`" + compinitials + tno.ToString();
                        mail2 = mail2 + "`" + ord[i].PPANM;
                        mail2 = mail2 + "`" + add;
                        mail2 = mail2 + "`" + contactno;
                        mail2 = mail2 + "`" + gstno;
                        mail2 = mail2 + "`" + ord[i].PNM;
                        mail2 = mail2 + "`" + ord[i].brand;
                        mail2 = mail2 + "`" + ord[i].pkg;
                        mail2 = mail2 + "`" + ord[i].price;
                        mail2 = mail2 + "`" + ord[i].qty;
                        // The weight carries a fixed " Qtl." unit suffix in the summary.
                        mail2 = mail2 + "`" + ord[i].wt + " Qtl.";
                        mail2 = mail2 + "`" + ord[i].sdt;
                        mail2 = mail2 + "`" + ord[i].terms;

                        //-------------------------
                        //END details send to DI
                        //-------------------------


                    }

                    // All database work is done at this point. The outer finally calls Close
                    // again, which is harmless on a closed SqlConnection.
                    connection3.Close();

                    // The table spans the full width between the margins.
                    table.WidthPercentage = 100;
                    // The table is added only after the loop, so a failure partway through leaves
                    // the file without a table.
                    doc.Add(table);
                    // Closing the document writes the finished PDF to fs before the stream is
                    // disposed.
                    doc.Close();
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }


                // Returned only after every order is committed and the PDF is closed.
                return mail2;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing list, an invalid company id or an SQL error, is
                // returned as the Fault text instead of an error status. Deals already inserted
                // stay in place.
                return Fault(ex);
            }
            finally
            {
                // Runs on success and failure alike.
                connection3.Close();
            }

        }

        /// <summary>
        /// Returns the full path of orderDir only when it is baseDir itself or lies below it.
        /// GetFullPath resolves "." and ".." segments, and trailing separators are trimmed so "x\"
        /// and "x" compare equal.
        /// </summary>
        private static string OrderFolder(string baseDir, string orderDir)
        {
            string root = System.IO.Path.GetFullPath(baseDir).TrimEnd('\\', '/');
            string full = System.IO.Path.GetFullPath(orderDir).TrimEnd('\\', '/');
            // Appending the separator to the prefix keeps a sibling like orderdeta2 from passing
            // as inside orderdeta. The comparison ignores case, as Windows paths do.
            if (!string.Equals(full, root, StringComparison.OrdinalIgnoreCase) &&
                !full.StartsWith(root + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                // This is caught by the outer handler in orderinsert, so the caller receives the
                // Fault text instead of the summary.
                throw new ArgumentException("Invalid company id.");
            }
            // The normalized path is returned without a trailing separator, which is why the
            // caller appends "/" before the file name.
            return full;
        }


    }
}
