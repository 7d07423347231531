/*
 * Handles a posted batch of order rows. It reserves a new PDF number and looks up company and
 * party details. It then writes one PDF per request into a per-company folder and, for each row,
 * records matching sale and purchase entries before returning a backtick-delimited summary.
 * orderinsert1 drives everything over one open SqlConnection and one reused SqlCommand whose text
 * and parameters are replaced before each query, and CompanyFolder keeps the output folder inside
 * the images base folder. Company, seller and heading data come from the first row only, while
 * buyer lookups, reference numbering and inserts repeat for every row. Exceptions raised inside
 * the main try become Fault's result, and the connection is closed on every path out.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Configuration;
using System.IO;
using System.Web.Http;
using System.Data.SqlClient;
using WebApplication2.Models;
using System.Net.Http;
using System.Collections.Generic;


namespace WebApplication2.Controllers
{
    public partial class MyController : ApiController
    {
        /// <summary>
        /// POST action that takes the order rows as a JSON body list. ord[0] is read before any
        /// insert, so a null or empty list throws at the first access and returns Fault's result
        /// without touching pdf_master. The method returns the summary string built up in
        /// sautadate. Every row shares the heading, seller and company lookups made from the first
        /// row.
        /// </summary>
        [HttpPost]
        public string orderinsert1([FromBody]List<WebApplication2.Models.Order> ord)

        {  
            // Both objects are created before the try so the final finally block can always close
            // the connection. The one command is reused for every query and insert below.
            SqlCommand cmd = new SqlCommand();
            SqlConnection conn = new SqlConnection();
            try
            {
                // A missing "Brokers" entry makes ConnectionStrings return null, and the resulting
                // NullReferenceException is caught by the outer catch and turned into Fault's
                // result.
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = conn;
                conn.Open();
                // sautadate accumulates the returned summary. sautadate1 later holds the per-row
                // schedule date as yyyyMMdd digits for the inserts.
                string sautadate, sautadate1;
                sautadate = "";
                sautadate1 = "";
                // "India Standard Time" is a Windows zone id. Where it is not found,
                // FindSystemTimeZoneById throws and the request ends in Fault's result.
                TimeZoneInfo INDIAN_ZONE = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
                // DateTime.Now has Kind Local, so ConvertTime shifts the server's local clock to
                // Indian time. This one timestamp is reused for the PDF date, the summary and both
                // register inserts.
                DateTime indianTime = TimeZoneInfo.ConvertTime(DateTime.Now, INDIAN_ZONE);
                // The summary always starts with two fields: the Indian date as dd-MMM-yy and the
                // first row's seller name. Fourteen more fields per row are appended later.
                sautadate = indianTime.ToString("dd-MMM-yy");
                sautadate = sautadate + "`" + ord[0].SPANM;
                string sr;
                // Both defaults are placeholders. sno is overwritten before its first use, and sr
                // is reassigned on every loop pass before the PDF or the inserts read it.
                sr = "1";
                string sno;
                sno = "1";

                   
                    try
                    {
                        // The highest pid, compared as an integer, is passed to NextNumber, and
                        // its result becomes this request's PDF number and file name.
                        cmd.CommandText = "select max(Convert(int,pid)) from pdf_master";
                        sno = NextNumber(cmd).ToString();
                    }
                    catch
                    {
                        // The rethrow keeps the original exception, so a numbering failure skips
                        // the insert below and surfaces through the outer catch as Fault's result.
                        throw;

                    }
                    // This row is written outside any transaction, so it stays in pdf_master even
                    // if a later step of the request fails. Inserting it here means the next
                    // request's max query already sees this number.
                    cmd.CommandText = "insert into pdf_master values('" + sno.ToString() + "')";
                    cmd.ExecuteNonQuery();
              
                
                string initial;
                initial = "";
                
                    // Parameters must be cleared because the command is shared. The single @cid
                    // parameter then serves all three comp_master lookups that follow.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@cid", ord[0].compid ?? "");
                    
                    try
                    {
                        cmd.CommandText = "SELECT compinitial FROM comp_master where cid=@cid";
                        // When no company row matches, ExecuteScalar returns null and ToString
                        // throws. The empty catch then leaves initial as "", so reference numbers
                        // print with no prefix.
                        initial = cmd.ExecuteScalar().ToString();
                       
                    }
                    catch
                    { }
                    string brokername;
                    brokername = "";
                    try
                    {
                        cmd.CommandText = "SELECT cnm FROM comp_master where cid=@cid";
                        // As with the initial, a missing company leaves the broker name empty, and
                        // the PDF heading then starts with blank lines.
                        brokername = cmd.ExecuteScalar().ToString();
                    }
                    catch (Exception ex)
                    {
                        brokername = "";
                    }

                    string add;
                    add = "";
                    try
                    {
                        cmd.CommandText = "SELECT cadd FROM comp_master where cid=@cid";
                        // The company address feeds the centred heading; a failed lookup leaves it
                        // empty.
                        add = cmd.ExecuteScalar().ToString();
                    }
                    catch (Exception ex)
                    { }
                // suppliers
                    string spadd;
                    spadd = "";
                    cmd.Parameters.Clear();
                    // The seller id comes from the first row only and is cleared away again before
                    // the per-row buyer lookups start.
                    cmd.Parameters.AddWithValue("@spaid", ord[0].spaid ?? "");
                    try
                    {
                        cmd.CommandText = "Select CPA_ADDRESS from party_master where PA_NO=@spaid";
                        // A seller id with no party_master row leaves spadd empty under the seller
                        // name in the PDF.
                        spadd = cmd.ExecuteScalar().ToString();
                    }
                    catch
                    { }



                    // MapPath resolves the relative folder against the current request's path.
                    // CompanyFolder then appends the first row's company id and throws
                    // ArgumentException if the result escapes that base. The pdf_master row
                    // reserved above is not removed on that failure.
                    string orderFolder = CompanyFolder(System.Web.HttpContext.Current.Server.MapPath("images/orderdeta/"), ord[0].compid);
                    // The branch exists only to create the folder when it is missing.
                    // CreateDirectory also builds any missing parent folders.
                    if (Directory.Exists(orderFolder))
                    {

                    }
                    else
                    { 
                        System.IO.Directory.CreateDirectory(orderFolder);
                    
                    
                    }




                // The file is named after the reserved PDF number, and FileMode.Create below
                // overwrites any existing file with that name.
                string strPathOfOutputPDFFile = orderFolder + "/" + sno + ".pdf";

                //first create a document instance
                using (FileStream stream = new FileStream(strPathOfOutputPDFFile, FileMode.Create, FileAccess.Write))
                {
                    // The inner finally releases the file handle even when building the document
                    // throws part way. In that case the file may be left incomplete on disk.
                    try
                    {




                        #region Saudawrite data   

                        // The margins are left 2, right 2, top 10 and bottom 10 points. An A4 page
                        // is 595 points wide, so 591 points are available for content, and the 95
                        // percent tables below are about 561 points wide.
                        Document document = new Document(PageSize.A4, 2, 2, 10, 10);

                        //create pdf writer using document instance and FileStream instance
                        PdfWriter writer = PdfWriter.GetInstance(document, stream);

                        //now open the document to allow you to write to it
                        document.Open();

                        // The heading uses 20-point bold. The row tables use Termsfont12 (9-point
                        // bold) for labels and Termsfont13 (9-point normal) for values, and
                        // Termsfont (10-point bold) is used for the seller name and the date.
                        iTextSharp.text.Font Headingfont = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 20, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.BLACK);

                        iTextSharp.text.Font Termsfont1 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 14, iTextSharp.text.Font.BOLDITALIC, iTextSharp.text.BaseColor.BLACK);
                        iTextSharp.text.Font Termsfont12 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 9, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.BLACK);
                        iTextSharp.text.Font Termsfont13 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 9, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.BLACK);

                        iTextSharp.text.Font Termsfont = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 10, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.BLACK);
                        iTextSharp.text.Font Termsfont2 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 10, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.BLACK);
                        iTextSharp.text.Font Termsfont3 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 14, iTextSharp.text.Font.UNDERLINE, iTextSharp.text.BaseColor.BLUE);



                        //Head
                        Chunk chunk = new Chunk("\n"+brokername+"\n\n", Headingfont);
                        // The centred heading is one phrase made of three chunks: the broker name
                        // in large bold, the company address, and the "Sauda Details" title.
                        Chunk chunk1 = new Chunk(add+"\n\n", Termsfont2);
                        // chunk2 is reassigned later for the seller name, which does not affect
                        // the heading because that phrase was already added.
                        Chunk chunk2 = new Chunk("Sauda Details", Termsfont1);
                        Phrase ph1 = new Phrase();
                        ph1.Add(chunk);
                        ph1.Add(chunk1);
                        ph1.Add(chunk2);

                        Paragraph paragraph = new Paragraph();
                        paragraph.Alignment = Element.ALIGN_CENTER;
                        paragraph.Add(ph1);
                        // ExtraParagraphSpace and SpacingAfter only add vertical gaps between
                        // blocks; the row tables use smaller values of 2 to stay compact.
                        paragraph.ExtraParagraphSpace = 4f;
                        paragraph.SpacingAfter = 4;
                        document.Add(paragraph);
                        var ph = new Phrase();
                        Chunk ch3 = new Chunk();

                        // These are relative widths, so the seller cell gets 65/95 of the table
                        // width and the date cell gets 30/95. At 95 percent of 591 points that is
                        // about 384 and 177 points.
                        float[] columns = new float[2] { 65, 30 };
                        PdfPTable table = new PdfPTable(columns);

                        PdfPCell cell2 = new PdfPCell();
                        Paragraph ph42 = new Paragraph();
                        ph42.Alignment = Element.ALIGN_LEFT;
                        ph = new Phrase();
                         // The seller name and address share one cell. The leading spaces on the
                         // address line indent it under the name.
                         chunk2 = new Chunk(" Seller Name : "+ ord[0].SPANM + "\n", Termsfont);
                        ch3 = new Chunk("                "+spadd+"\n\n", Termsfont12);

                        ph.Add(chunk2);
                        ph.Add(ch3);
                        ph42.Add(ph);
                        ph42.ExtraParagraphSpace =3f;
                        ph42.SpacingAfter = 3;
                        cell2.AddElement(ph42);
                        // Setting BorderWidth to 0 hides all four borders, so this seller/date
                        // band has no box, unlike the row tables.
                        cell2.BorderWidth = 0;
                        table.AddCell(cell2);

                        PdfPCell cell1 = new PdfPCell();
                        Paragraph ph1a = new Paragraph();
                        ph1a.Alignment = Element.ALIGN_RIGHT;
                        ph = new Phrase();

                        // The printed date is the request's Indian date, not any date supplied in
                        // the rows.
                        ch3 = new Chunk("Sauda Date : " + indianTime.ToString("dd-MMM-yy") + " ", Termsfont);

                        ph.Add(ch3);
                        ph1a.Add(ph);
                        ph1a.ExtraParagraphSpace = 3f;
                        ph1a.SpacingAfter = 3;
                        cell1.AddElement(ph1a);
                        cell1.BorderWidth = 0;
                        table.AddCell(cell1);

                        // WidthPercentage is measured against the page width inside the margins,
                        // so the table leaves a small gap at each side.
                        table.WidthPercentage = 95f;
                        table.HorizontalAlignment = Element.ALIGN_CENTER;
                        document.Add(table);


                        // Each pass looks up the buyer, takes a fresh reference number, adds one
                        // boxed table and a spacer to the PDF, commits that row's sale and
                        // purchase inserts, and appends fourteen fields to the summary. A failure
                        // in a later row leaves the earlier rows committed.
                        for (int i = 0; i < ord.Count; i++)
                        {
                        
                          string address;
                        // The address starts as a single space, not "", so a failed lookup prints
                        // ": " followed by a space in the PDF.
                        address = " ";
                                cmd.Parameters.Clear();
                                // Each row binds its own buyer id. This one parameter serves the
                                // four party_master lookups that follow, and each failed lookup
                                // leaves its value at the default.
                                cmd.Parameters.AddWithValue("@ppaid", ord[i].ppaid ?? "");
                                //buyer address
                                try
                                {
                                    cmd.CommandText = "Select CPA_ADDRESS from party_master where PA_NO=@ppaid";
                                    address = cmd.ExecuteScalar().ToString();
                                }
                                catch
                                { }

                                //buyer contact
                                string pacontact;
                                pacontact = "";
                                try
                                {
                                    cmd.CommandText = "Select Contactno from party_master where PA_NO=@ppaid";
                                    pacontact = cmd.ExecuteScalar().ToString();
                                }
                                catch
                                { }
                                //for buyer GSTN
                                string gstn;
                                gstn = "";
                                try
                                {
                                    cmd.CommandText = "Select gstno from party_master where PA_NO=@ppaid";
                                    gstn = cmd.ExecuteScalar().ToString();
                                }
                                catch
                                { }
                                //for fssai no
                                string fssai;
                                fssai = "";
                                try
                                {
                                    cmd.CommandText = "Select FSSAI from party_master where PA_NO=@ppaid";
                                    // The FSSAI number appears only in the returned summary; the
                                    // PDF table has no row for it.
                                    fssai = cmd.ExecuteScalar().ToString();
                                }
                                catch
                                { }

                                //find last id of sale register table



                                try
                            {
                                // The max query is rerun on every pass after the previous row's
                                // inserts have committed, so consecutive rows get increasing
                                // numbers. The @ppaid parameter still attached here is unused by
                                // this text.
                                cmd.CommandText = "select max(Convert(int,tno)) from sale_register";
                                sr = NextNumber(cmd).ToString();
                            }
                            catch
                            {
                                // A numbering failure aborts the whole request, so rows handled
                                // earlier stay committed while this row and later ones are not
                                // inserted.
                                throw;

                            }
                              
                                //sauda reference no.
                                columns = new float[2] { 20, 75 };

                                // The label column gets 20/95 and the value column 75/95 of about
                                // 561 points, roughly 118 and 443 points. The cells below fill the
                                // two columns in pairs, so they must be added in label-then-value
                                // order.
                                table = new PdfPTable(columns);

                                PdfPCell cell = new PdfPCell();
                                Paragraph ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(" Ref. No.", Termsfont12);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                // Label cells drop their right border and value cells drop their
                                // left, so each pair reads as one row. This first pair keeps its
                                // top border, and only the last pair keeps its bottom, which
                                // frames the ten pairs as a single box.
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthRight = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                // The reference shown is the company initial followed by the sale
                                // number; for example, "AB" and "57" print as ": AB57". The
                                // summary repeats the same value.
                                ch3 = new Chunk(": " + initial + sr.ToString(), Termsfont13);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthLeft = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);


                                //for buyer name
                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(" Buyer Name", Termsfont12);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                // The middle rows drop both top and bottom borders, so no
                                // horizontal lines appear between fields.
                                cell.BorderWidthTop = 0;
                                cell.BorderWidthRight = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                // The buyer name comes straight from the posted row, not from
                                // party_master.
                                ch3 = new Chunk(": " + ord[i].PPANM, Termsfont13);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthLeft = 0;
                                cell.BorderWidthTop = 0;
                       
                                    cell.AddElement(ph3);
                                table.AddCell(cell);
                                //buyer address
                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(" Buyer Address", Termsfont12);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthTop = 0;
                                cell.BorderWidthRight = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                // The address fetched from party_master for this row's buyer goes
                                // here.
                                ch3 = new Chunk(": " + address, Termsfont13);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthLeft = 0;
                                cell.BorderWidthTop = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);




                                //buyer contact

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(" Buyer Contact No.", Termsfont12);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthTop = 0;
                                cell.BorderWidthRight = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                // The contact number is filled from the lookup above and is empty
                                // when that lookup failed.
                                ch3 = new Chunk(": " + pacontact, Termsfont13);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthLeft = 0;
                                cell.BorderWidthTop = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                //Buyer GSTN
                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(" Buyer GSTIN", Termsfont12);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthTop = 0;
                                cell.BorderWidthRight = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                // The GSTIN comes from the gstno lookup above; a failed lookup
                                // prints only ": ".
                                ch3 = new Chunk(": " + gstn, Termsfont13);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthLeft = 0;
                                cell.BorderWidthTop = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                               

                                //Product
                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(" Product", Termsfont12);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthTop = 0;
                                cell.BorderWidthRight = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                // Product, brand, packaging, rate, quantity, weight, schedule date
                                // and terms are printed as the posted strings, with no formatting
                                // or checking.
                                ch3 = new Chunk(": " + ord[i].PNM, Termsfont13);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthLeft = 0;
                                cell.BorderWidthTop = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                //Brand
                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(" Brand", Termsfont12);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthTop = 0;
                                cell.BorderWidthRight = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(": " + ord[i].brand, Termsfont13);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthLeft = 0;
                                cell.BorderWidthTop = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);


                                //Packging
                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                // This label text is printed exactly as written.
                                ch3 = new Chunk(" Packaging (Bharati)", Termsfont12);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthTop = 0;
                                cell.BorderWidthRight = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(": " + ord[i].pkg, Termsfont13);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthLeft = 0;
                                cell.BorderWidthTop = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                //Rate
                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(" Rate", Termsfont12);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthTop = 0;
                                cell.BorderWidthRight = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(": " + ord[i].price, Termsfont13);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthLeft = 0;
                                cell.BorderWidthTop = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                //Qty
                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(" Qty", Termsfont12);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthTop = 0;
                                cell.BorderWidthRight = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(": " + ord[i].qty, Termsfont13);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthLeft = 0;
                                cell.BorderWidthTop = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                //Wt in Qtls
                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(" Wt in Qtl", Termsfont12);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthTop = 0;
                                cell.BorderWidthRight = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                // The weight prints here without a unit; the unit appears only in
                                // the label and in the summary field.
                                ch3 = new Chunk(": " + ord[i].wt, Termsfont13);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthLeft = 0;
                                cell.BorderWidthTop = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                //sch date

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(" Sch. Date", Termsfont12);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthTop = 0;
                                cell.BorderWidthRight = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                // The PDF shows the schedule date as posted, while the inserts use
                                // the normalised yyyyMMdd form computed below.
                                ch3 = new Chunk(": " + ord[i].sdt, Termsfont13);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthBottom = 0;
                                cell.BorderWidthLeft = 0;
                                cell.BorderWidthTop = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                //Terms and Conditions

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(" Terms and Condition", Termsfont12);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                // The terms pair keeps its bottom border, closing the box that the
                                // reference pair opened at the top.
                                cell.BorderWidthTop = 0;
                                cell.BorderWidthRight = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                cell = new PdfPCell();
                                ph3 = new Paragraph();
                                ph3.Alignment = Element.ALIGN_LEFT;
                                ph = new Phrase();
                                ch3 = new Chunk(": " + ord[i].terms, Termsfont13);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 2f;
                                ph3.SpacingAfter = 2;
                                cell.BorderWidthLeft = 0;
                                cell.BorderWidthTop = 0;
                                cell.AddElement(ph3);
                                table.AddCell(cell);

                                // This table uses the same 95 percent width and centring as the
                                // seller band, so the row boxes line up with it.
                                table.WidthPercentage = 95f;
                                table.HorizontalAlignment = Element.ALIGN_CENTER;
                                document.Add(table);

                                // An empty paragraph made of one newline separates this row's
                                // table from the next one.
                                ph3 = new Paragraph();

                                ph = new Phrase();
                                ch3 = new Chunk("\n", Termsfont);
                                ph.Add(ch3);
                                ph3.Add(ph);
                                ph3.ExtraParagraphSpace = 3f;
                                ph3.SpacingAfter = 3;
                                document.Add(ph3);



                                // Today's Indian date is the fallback. If the posted schedule date
                                // cannot be converted, the empty catch keeps it, so sautadate1
                                // always holds eight digits for the SQL below.
                                sautadate1 = indianTime.ToString("yyyyMMdd");
                                try
                                {
                                    // A convertible date is reformatted to yyyyMMdd using the
                                    // server's culture; any other input leaves the fallback in
                                    // place.
                                    sautadate1 = Convert.ToDateTime(ord[i].sdt).ToString("yyyyMMdd");
                                }
                                catch
                                { }

                                // Clearing removes the lookup parameter before the insert
                                // parameters are bound. Null string fields are sent as "", so no
                                // value is bound as a null.
                                cmd.Parameters.Clear();
                                // The sale number computed for this row becomes the @tno value in
                                // both registers.
                                cmd.Parameters.AddWithValue("@tno", sr.ToString());
                                cmd.Parameters.AddWithValue("@spaid", ord[i].spaid ?? "");
                                cmd.Parameters.AddWithValue("@ppaid", ord[i].ppaid ?? "");
                                cmd.Parameters.AddWithValue("@pid", ord[i].pid ?? "");
                                cmd.Parameters.AddWithValue("@qty", ord[i].qty ?? "");
                                cmd.Parameters.AddWithValue("@price", ord[i].price ?? "");
                                cmd.Parameters.AddWithValue("@sbkg", ord[i].sbkg ?? "");
                                cmd.Parameters.AddWithValue("@pbkg", ord[i].pbkg ?? "");
                                cmd.Parameters.AddWithValue("@pkg", ord[i].pkg ?? "");
                                cmd.Parameters.AddWithValue("@sbc", ord[i].sbc ?? "");
                                cmd.Parameters.AddWithValue("@pbc", ord[i].pbc ?? "");
                                // The insert uses this row's company id, while the folder and
                                // heading used the first row's.
                                cmd.Parameters.AddWithValue("@compid", ord[i].compid ?? "");
                                cmd.Parameters.AddWithValue("@wt", ord[i].wt ?? "");
                                cmd.Parameters.AddWithValue("@brand", ord[i].brand ?? "");
                                cmd.Parameters.AddWithValue("@terms", ord[i].terms ?? "");

                                //insert in sale_register table
                                SqlTransaction tr = conn.BeginTransaction();
                                // SqlClient requires the command to carry the connection's pending
                                // transaction, otherwise ExecuteNonQuery throws. Both register
                                // inserts then commit or fail together.
                                cmd.Transaction = tr;
                                // The insert has no column list, so the values must follow the
                                // table's column order exactly. The eight-digit dates are spliced
                                // in unquoted and converted to varchar, and the fixed '0', '' and
                                // 'Pending' literals fill columns the request does not supply. The
                                // purchase insert below repeats this layout with the buyer and
                                // seller ids swapped and the purchase-side @pbkg and @pbc values.
                                cmd.CommandText = "insert into sale_register values (Convert(varchar," + indianTime.ToString("yyyyMMdd") + ",1), @tno, @spaid, @ppaid, @pid, @qty, @price, @sbkg, '0', '', @pkg, @sbc, @compid, '', 'Pending', @wt, @brand, @terms, convert(varchar," + sautadate1 + ",1))";
                                cmd.ExecuteNonQuery();

                                //insert in  purchase_register
                                cmd.CommandText = "insert into Purchase_register values(Convert(varchar," + indianTime.ToString("yyyyMMdd") + ",1), @tno, @ppaid, @spaid, @pid, @qty, @price, @pbkg, '0', '', @pkg, @pbc, @compid, '', 'Pending', @wt, @brand, @terms, convert(varchar," + sautadate1 + ",1))";
                                cmd.ExecuteNonQuery();
                                // If the second insert throws, Commit is skipped, and the
                                // uncommitted pair is rolled back when the final finally closes
                                // the connection.
                                tr.Commit();




                                // Each row adds exactly fourteen fields, so one row gives a
                                // sixteen-field summary and two rows give thirty. Callers have to
                                // split on the backtick and read the fields by position.
                                sautadate = sautadate + "`" +initial+ sr.ToString();
                                sautadate = sautadate + "`" + ord[i].PPANM;
                                sautadate = sautadate + "`" + address;
                                sautadate = sautadate + "`" + pacontact;
                                sautadate = sautadate + "`" + gstn;
                                sautadate = sautadate + "`" + fssai;
                                sautadate = sautadate + "`" + ord[i].PNM;
                                sautadate = sautadate + "`" + ord[i].brand;

                                sautadate = sautadate + "`" + ord[i].pkg;
                                sautadate = sautadate + "`" + ord[i].price;
                                sautadate = sautadate + "`" + ord[i].qty;
                                // The weight gets a unit suffix here; for example, "12.5" becomes
                                // "12.5 Qtl.".
                                sautadate = sautadate + "`" + ord[i].wt+" Qtl.";
                                sautadate = sautadate + "`" + ord[i].sdt;
                                sautadate = sautadate + "`" + ord[i].terms;
                       

                        }





                        // All database work is done, so the connection closes before the PDF is
                        // finished. The later Close in the final finally is then a no-op.
                        conn.Close();
                        // Closing the document writes the finished PDF. Without this call the file
                        // would stay incomplete.
                        document.Close();

                        #endregion

                    }
                    finally
                    {
                        // This disposes the file stream even if building the document throws. The
                        // surrounding using disposes it as well, which a stream allows.
                        stream.Dispose();
                    }






                }




                // The summary is returned only after the PDF and every row's inserts have
                // completed.
                return sautadate;
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is passed to Fault, and its string is returned.
                // Work already committed, such as the pdf_master row and any finished register
                // rows, is not undone.
                return Fault(ex);

            }
            finally
            {
                // This runs on every path, including failures that leave a register transaction
                // uncommitted.
                conn.Close();
            }
        }

        /// <summary>
        /// Builds the per-company folder under baseFolder and refuses any id that escapes it.
        /// GetFullPath collapses ".." segments, so with compid "7" the result is root\7 and is
        /// accepted, while "..\x" resolves beside the root and throws. A rooted compid replaces the
        /// root in Path.Combine and is rejected too. A null or empty compid yields the root itself,
        /// which is accepted. Adding the separator to the prefix check stops a sibling such as
        /// "orderdeta2" from passing as inside "orderdeta".
        /// </summary>
        private static string CompanyFolder(string baseFolder, string compid)
        {
            // Trailing separators are trimmed so the equality test and the root-plus-separator
            // prefix test compare like with like.
            string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string folder = Path.GetFullPath(Path.Combine(root, compid ?? ""));
            // Path comparisons ignore case, matching how Windows treats file names.
            if (!folder.Equals(root, StringComparison.OrdinalIgnoreCase) && !folder.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid company id.");
            }
            return folder;
        }

    }
}
