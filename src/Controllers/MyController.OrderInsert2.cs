/*
 * Records a batch of brokered orders as paired sale and purchase rows, and can also render the
 * batch into one PDF contract note. It returns one result entry per order. The first posted order
 * supplies the company id and seller that drive the company lookups and the document header. Each
 * order then gets its buyer details from party_master and a fresh transaction number based on
 * sale_register. The company's shtype picks the path: "pdf" writes one file for the whole batch
 * and returns its link for every order, while anything else returns each order's looked-up
 * details. One open connection and one SqlCommand serve every query, and any exception that
 * escapes becomes a final entry holding Fault's text.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using WebApplication2.Models;
using System.IO;
using iTextSharp;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace WebApplication2.Controllers
{
    public partial class MyController : ApiController
    {
        /// <summary>
        /// Web API POST action whose body binds to a list of Order. An empty list produces no rows
        /// and an empty result: ord[0] throws inside the first swallowed lookup, so shtype stays
        /// empty and the non-PDF loop runs zero times. A null body also gets past the lookups, but
        /// fails at ord.Count in that loop and is reported through the outer catch.
        /// </summary>
        [HttpPost]
        public IEnumerable<Whatsappdeta> orderinsert2([FromBody] List<Order> ord)
        {
            // Declared outside the try so the catch can append a fault entry after whatever
            // entries were already added.
            List<Whatsappdeta> s1 = new List<Whatsappdeta>();
            // This single command object is reused for every lookup and insert below. Each step
            // only swaps CommandText, so whichever parameter set is loaded at that moment is what
            // the query sees.
            SqlCommand cmd = new SqlCommand();
            SqlConnection dc = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            int maxsno = 0;
            try
            {
                bool m3 = false;
                // Reads the "Brokers" entry from the configuration. If the entry is missing, the
                // indexer yields null, the property access throws, and the outer catch turns that
                // into a fault entry.
                dc.ConnectionString = ConfigurationManager.ConnectionStrings["Brokers"].ConnectionString;
                cmd.Connection = dc;
                // The connection stays open through all lookups, file numbering, inserts and
                // per-order transactions. It is closed at the end and again in finally.
                dc.Open();

                // Holds the current order's transaction number; it is reassigned on every loop
                // iteration before that order's inserts.
                string Tno = "";

                string str = "";
                string notification_id = "";

                string allmill = "";

                string shtype = "";
                string fpth = "";
                // FindSystemTimeZoneById throws if the host lacks this zone id, which ends in the
                // outer catch.
                TimeZoneInfo indianTimeZone = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
                // This one timestamp serves as the printed and returned order date (dd-MMM-yy) and
                // as the yyyyMMdd entry date stored with every row. All orders in a request
                // therefore share the same date.
                DateTime indiantime = TimeZoneInfo.ConvertTime(DateTime.Now, indianTimeZone);
                string pid = "1";
                // Stays "1" unless the PDF branch replaces it with the reserved document id; the
                // non-PDF path never reads it.
                string mid1 = "1";
                try
                {
                    // @cid and @spaid come from the first order only and are not cleared until the
                    // per-order loop, so the five header lookups below all reuse them. If ord is
                    // empty or null, the indexing throws before either parameter is added, so
                    // every following lookup also fails and is swallowed.
                    cmd.Parameters.AddWithValue("@cid", ord[0].compid ?? "");
                    cmd.Parameters.AddWithValue("@spaid", ord[0].spaid ?? "");
                    cmd.CommandText = "SELECT shtype FROM comp_master where cid=@cid";
                    // ExecuteScalar returns null when no row matches, so ToString throws and the
                    // empty catch leaves shtype as "". A NULL column arrives as DBNull, whose
                    // ToString is "". Either case leads to the non-PDF path.
                    shtype = cmd.ExecuteScalar().ToString();
                }
                catch
                {

                }
                string initial = "";
                try
                {
                    // Company initial, prefixed to each transaction number to form the reference
                    // shown on the document and in the result.
                    cmd.CommandText = "SELECT compinitial FROM comp_master where cid=@cid";
                    initial = cmd.ExecuteScalar().ToString();
                }
                catch
                {

                }
                string brokername = "";
                try
                {
                    // Broker name, printed as the large heading of the PDF. If the lookup fails it
                    // stays empty, so the heading is just blank lines.
                    cmd.CommandText = "SELECT cnm FROM comp_master where cid=@cid";
                    brokername = cmd.ExecuteScalar().ToString();
                }
                catch (Exception ex)
                {

                    brokername = "";
                }
                string brokeradd = "";
                try
                {
                    // Broker address, printed under the heading; a failed lookup leaves it empty.
                    cmd.CommandText = "SELECT cadd FROM comp_master where cid=@cid";
                    brokeradd = cmd.ExecuteScalar().ToString();
                }
                catch (Exception ex)
                {

                }
                string spaddress = "";
                try
                {
                    // Seller address keyed by the first order's spaid. It is printed once in the
                    // header, even though each order later inserts its own spaid.
                    cmd.CommandText = "Select CPA_ADDRESS from party_master where PA_NO=@spaid";
                    spaddress = cmd.ExecuteScalar().ToString();
                }
                catch
                {

                }
                // Only the exact, case-sensitive text "pdf" selects the document path; any other
                // value, including an empty one, goes to the else branch.
                if (shtype == "pdf")
                {

                    try
                    {
                        cmd.CommandText = "select max(Convert(int,pid)) from pdf_master";
                        // NextNumber receives the command with this max query, and its result
                        // becomes the document id and file name. The rethrowing catch sends any
                        // failure to the outer catch before a row or file is created.
                        mid1 = NextNumber(cmd).ToString();
                    }
                    catch
                    {
                        throw;
                    }

                    // Reserves the id in pdf_master before the file is written and outside any
                    // transaction, so the row remains even if a later step throws.
                    cmd.CommandText = "insert into pdf_master values('" + mid1.ToString() + "')";
                    cmd.ExecuteNonQuery();
                    // CompanyFolder receives the mapped base folder and the company id, and its
                    // result is the directory that is checked here, created when missing, and used
                    // for the file path. MapPath resolves the relative "images/orderdeta/" against
                    // the current request's virtual path.
                    if (Directory.Exists(CompanyFolder(HttpContext.Current.Server.MapPath("images/orderdeta/"), ord[0].compid)))
                    {

                    }
                    else
                    {
                        Directory.CreateDirectory(CompanyFolder(System.Web.HttpContext.Current.Server.MapPath("images/orderdeta/"), ord[0].compid));
                    }
                    // The file name is the reserved id plus ".pdf"; for example, id 42 gives
                    // ".../42.pdf" inside the company folder.
                    fpth = CompanyFolder(System.Web.HttpContext.Current.Server.MapPath("images/orderdeta/"), ord[0].compid) + "/" + mid1 + ".pdf";

                    // FileMode.Create truncates any existing file with the same name. The using
                    // block disposes the stream even if an order throws, but in that case
                    // doc.Close below is not reached.
                    using (FileStream newp = new FileStream(fpth, FileMode.Create, FileAccess.Write))
                    {
                        // A4 page whose margins, in points, are 2 left, 2 right, 10 top and 10
                        // bottom. GetInstance binds the writer to the stream, so content added
                        // after Open is written into it.
                        iTextSharp.text.Document doc = new iTextSharp.text.Document(PageSize.A4, 2, 2, 10, 10);
                        iTextSharp.text.pdf.PdfWriter writer = PdfWriter.GetInstance(doc, newp);

                        doc.Open();  //Open Document to write

                        // Fonts used below are all Times Roman: 20pt bold for the broker heading,
                        // 14pt bold italic for the title, 10pt bold or normal for the seller row
                        // and broker address, and 9pt bold labels with 9pt normal values in the
                        // order tables.
                        iTextSharp.text.Font fntHead = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 20f, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.BLACK);
                        iTextSharp.text.Font fntHead3 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 14f, iTextSharp.text.Font.BOLDITALIC, iTextSharp.text.BaseColor.BLACK);

                        iTextSharp.text.Font fnt = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 9f, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.BLACK);
                        iTextSharp.text.Font fnt2 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 9f, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.BLACK);
                        iTextSharp.text.Font fnt3 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 10f, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.BLACK);
                        iTextSharp.text.Font fnt4 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 10f, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.BLACK);
                        iTextSharp.text.Font fnt5 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 14f, iTextSharp.text.Font.UNDERLINE, iTextSharp.text.BaseColor.BLUE);

                        // Heading, address and the "Sauda Details" title are combined into one
                        // phrase so they stack in that order in a single centered paragraph. The
                        // embedded newlines produce the line breaks between them.
                        Chunk c4 = new Chunk("\n" + brokername + "\n\n", fntHead);

                        Chunk c4a = new Chunk(brokeradd + "\n\n", fnt4);
                        Chunk c5 = new Chunk("Sauda Details", fntHead3);

                        Phrase p5 = new Phrase();
                        p5.Add(c4);
                        p5.Add(c4a);
                        p5.Add(c5);



                        Paragraph para4 = new Paragraph();
                        para4.Alignment = Element.ALIGN_CENTER;
                        para4.Add(p5);
                        // Extra space is added after the heading block before the seller and date
                        // row.
                        para4.ExtraParagraphSpace = 4;
                        para4.SpacingAfter = 4;
                        doc.Add(para4);


                        Phrase addr = new Phrase();
                        Paragraph para3 = new Paragraph();
                        Chunk chunkaddr = new Chunk();

                        // A borderless two-column row with relative widths 65:30, giving the
                        // seller about 68% (65/95) and the date about 32% (30/95) of the table
                        // width.
                        float[] widths1 = new float[] { 65f, 30f };
                        PdfPTable table3a = new PdfPTable(widths1);

                        PdfPCell cell3a = new PdfPCell();
                        Paragraph para3a = new Paragraph();
                        para3a.Alignment = Element.ALIGN_LEFT;
                        addr = new Phrase();
                        // The seller name comes from the first order. The seller address goes on
                        // the next line, indented with spaces and set in the 9pt bold font.
                        Chunk c31 = new Chunk(" Seller Name : " + ord[0].SPANM + "\n", fnt3);
                        chunkaddr = new Chunk("                " + spaddress + "\n\n", fnt);

                        addr.Add(c31);
                        addr.Add(chunkaddr);
                        para3a.Add(addr);
                        para3a.ExtraParagraphSpace = 3;
                        para3a.SpacingAfter = 3;

                        cell3a.AddElement(para3a);
                        // A zero border width removes all four borders, so this row prints as
                        // plain text.
                        cell3a.BorderWidth = 0;
                        table3a.AddCell(cell3a);


                        cell3a = new PdfPCell();
                        para3a = new Paragraph();
                        para3a.Alignment = Element.ALIGN_RIGHT;
                        addr = new Phrase();
                        // Prints the request's India-time date, not the order's sdt. The month
                        // abbreviation follows the server's current culture.
                        chunkaddr = new Chunk("Sauda Date : " + indiantime.ToString("dd-MMM-yy") + " ", fnt3);
                        addr.Add(chunkaddr);
                        para3a.Add(addr);
                        para3a.ExtraParagraphSpace = 3;
                        para3a.SpacingAfter = 3;

                        cell3a.AddElement(para3a);
                        cell3a.BorderWidth = 0;
                        table3a.AddCell(cell3a);
                        // The table spans 95% of the width between the margins and is centered.
                        // The detail tables below use the same setting, so their edges line up.
                        table3a.WidthPercentage = 95;
                        table3a.HorizontalAlignment = Element.ALIGN_CENTER;

                        doc.Add(table3a);

                        // Each order adds one boxed detail block to the same document and then
                        // inserts its rows, so the whole batch ends up in one file.
                        for (int i = 0; i < ord.Count; i++)
                        {
                            // Clearing drops @cid and the first order's @spaid, and every value is
                            // then re-added from this order. Null fields are sent as empty
                            // strings.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@ppaid", ord[i].ppaid ?? "");
                            cmd.Parameters.AddWithValue("@spaid", ord[i].spaid ?? "");
                            cmd.Parameters.AddWithValue("@pid", ord[i].pid ?? "");
                            cmd.Parameters.AddWithValue("@qty", ord[i].qty ?? "");
                            cmd.Parameters.AddWithValue("@price", ord[i].price ?? "");
                            cmd.Parameters.AddWithValue("@sbkg", ord[i].sbkg ?? "");
                            cmd.Parameters.AddWithValue("@pbkg", ord[i].pbkg ?? "");
                            cmd.Parameters.AddWithValue("@pkg", ord[i].pkg ?? "");
                            cmd.Parameters.AddWithValue("@sbc", ord[i].sbc ?? "");
                            cmd.Parameters.AddWithValue("@pbc", ord[i].pbc ?? "");
                            cmd.Parameters.AddWithValue("@compid", ord[i].compid ?? "");
                            cmd.Parameters.AddWithValue("@wt", ord[i].wt ?? "");
                            cmd.Parameters.AddWithValue("@brand", ord[i].brand ?? "");
                            cmd.Parameters.AddWithValue("@terms", ord[i].terms ?? "");
                            // The buyer lookups are keyed by @ppaid. Each value keeps its starting
                            // default when no row is found: a single space for the address and
                            // empty text for the others.
                            string purpaaddress = " ";
                            try
                            {
                                cmd.CommandText = "Select CPA_ADDRESS from party_master where PA_NO=@ppaid";
                                purpaaddress = cmd.ExecuteScalar().ToString();
                            }
                            catch
                            {
                            }
                            string pacontact = "";
                            try
                            {
                                cmd.CommandText = "Select Contactno from party_master where PA_NO=@ppaid";
                                pacontact = cmd.ExecuteScalar().ToString();
                            }
                            catch
                            {
                            }
                            string purgstno = "";
                            try
                            {
                                cmd.CommandText = "Select gstno from party_master where PA_NO=@ppaid";
                                purgstno = cmd.ExecuteScalar().ToString();
                            }
                            catch
                            {
                            }
                            string purfssaino = "";
                            try
                            {
                                cmd.CommandText = "Select FSSAI from party_master where PA_NO=@ppaid";
                                purfssaino = cmd.ExecuteScalar().ToString();
                            }
                            catch
                            {
                            }
                            try
                            {
                                cmd.CommandText = "select max(Convert(int,tno)) from sale_register";
                                // The transaction number is derived from the current maximum tno
                                // via NextNumber, before this order's rows exist. The previous
                                // order was already committed, so each iteration reads a maximum
                                // that includes it. This read runs before the transaction below is
                                // opened.
                                Tno = NextNumber(cmd).ToString();
                            }
                            catch
                            {
                                throw;
                            }

                            // Two-column label/value table with relative widths 20:75, giving
                            // about 21% (20/95) for labels and 79% (75/95) for values.
                            float[] widths = new float[] { 20f, 75f };
                            PdfPTable table3 = new PdfPTable(widths);

                            // Cells are added in label/value pairs, 13 pairs making 13 rows. The
                            // border settings draw one outer box with no interior lines: labels
                            // drop their right border, values drop their left, every row but the
                            // last drops its bottom, and every row after the first drops its top.
                            PdfPCell cell3 = new PdfPCell();
                            Paragraph para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(" Ref. No.", fnt);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthRight = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            // The reference joins the company initial and the transaction number;
                            // for example, initial "AB" and Tno "57" print ": AB57".
                            chunkaddr = new Chunk(": " + initial + Tno, fnt2);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthLeft = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(" Buyer Name", fnt);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.BorderWidthRight = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            // The buyer name comes from the posted order, while the address,
                            // contact and GSTIN rows come from the party_master lookups above.
                            chunkaddr = new Chunk(": " + ord[i].PPANM, fnt2);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthLeft = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(" Buyer Address", fnt);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.BorderWidthRight = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(": " + purpaaddress, fnt2);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthLeft = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(" Buyer Contact No.", fnt);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.BorderWidthRight = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(": " + pacontact, fnt2);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthLeft = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(" Buyer GSTIN", fnt);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.BorderWidthRight = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(": " + purgstno, fnt2);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthLeft = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(" Product", fnt);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.BorderWidthRight = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            // Value rows print the posted fields exactly as sent. A null field
                            // prints as just ": ", because the ?? fallback applies only to the SQL
                            // parameters.
                            chunkaddr = new Chunk(": " + ord[i].PNM, fnt2);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthLeft = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(" Brand", fnt);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.BorderWidthRight = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(": " + ord[i].brand, fnt2);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthLeft = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(" Packaging (Bharati)", fnt);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.BorderWidthRight = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(": " + ord[i].pkg, fnt2);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthLeft = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(" Rate", fnt);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.BorderWidthRight = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(": " + ord[i].price, fnt2);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthLeft = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(" Qty", fnt);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.BorderWidthRight = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(": " + ord[i].qty, fnt2);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthLeft = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(" Wt in Qtl", fnt);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.BorderWidthRight = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(": " + ord[i].wt, fnt2);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthLeft = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(" Sch. Date", fnt);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.BorderWidthRight = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            // Shows the schedule date text as posted; the date stored in the
                            // registers is reformatted separately below.
                            chunkaddr = new Chunk(": " + ord[i].sdt, fnt2);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthBottom = 0;
                            cell3.BorderWidthLeft = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);


                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(" Terms and Condition", fnt);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            // The last row keeps its bottom border, which closes the outer box.
                            cell3.BorderWidthTop = 0;
                            cell3.BorderWidthRight = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            cell3 = new PdfPCell();
                            para4a = new Paragraph();
                            para4a.Alignment = Element.ALIGN_LEFT;
                            addr = new Phrase();
                            chunkaddr = new Chunk(": " + ord[i].terms, fnt2);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 2;
                            para4a.SpacingAfter = 2;

                            cell3.BorderWidthLeft = 0;
                            cell3.BorderWidthTop = 0;
                            cell3.AddElement(para4a);
                            table3.AddCell(cell3);

                            table3.WidthPercentage = 95;
                            table3.HorizontalAlignment = Element.ALIGN_CENTER;

                            doc.Add(table3);

                            // A blank-line paragraph after each block separates consecutive orders
                            // on the page.
                            para4a = new Paragraph();
                            addr = new Phrase();
                            chunkaddr = new Chunk("\n", fnt3);
                            addr.Add(chunkaddr);
                            para4a.Add(addr);
                            para4a.ExtraParagraphSpace = 3;
                            para4a.SpacingAfter = 3;
                            doc.Add(para4a);


                            // The stored schedule date defaults to today's eight-digit yyyyMMdd
                            // value.
                            string pdate = indiantime.ToString("yyyyMMdd");

                            try
                            {
                                // If sdt parses under the server's current culture, its date
                                // replaces the default in the same eight-digit form. A parse
                                // failure is swallowed, and the default stays.
                                pdate = Convert.ToDateTime(ord[i].sdt).ToString("yyyyMMdd");
                            }
                            catch { }
                            // Both inserts for this order run in one transaction that commits
                            // before the next order starts. Orders committed earlier stay stored
                            // if a later order throws.
                            SqlTransaction tr = dc.BeginTransaction();
                            cmd.Transaction = tr;
                            // Values are positional, so this list must match sale_register's
                            // column order. The sale row puts @spaid before @ppaid and uses @sbkg
                            // and @sbc. The entry date and schedule date are spliced in as
                            // eight-digit numbers for the server to convert, and fixed values fill
                            // the '0', the blank columns and the 'Pending' status.
                            cmd.CommandText = "insert into sale_register values (Convert(varchar," + indiantime.ToString("yyyyMMdd") + ",1), '" + Tno + "',@spaid,@ppaid,@pid,@qty,@price,@sbkg,'0','',@pkg,@sbc,@compid,'','Pending',@wt,@brand,@terms,convert(varchar," + pdate + ",1))";
                            cmd.ExecuteNonQuery();
                            // The purchase row reuses the same Tno but swaps the two parties and
                            // uses @pbkg and @pbc, so each side records the other as counterparty.
                            cmd.CommandText = "insert into Purchase_register values(Convert(varchar," + indiantime.ToString("yyyyMMdd") + ",1), '" + Tno + "',@ppaid,@spaid,@pid,@qty,@price,@pbkg,'0','',@pkg,@pbc,@compid,'','Pending',@wt,@brand,@terms,convert(varchar," + pdate + ",1))";
                            cmd.ExecuteNonQuery();
                            tr.Commit();

                            // Every entry on this path carries the same relative link to the
                            // shared file without its ".pdf" extension. For example, company "7"
                            // and id 42 give "api/My/images/orderdeta/7/42". Only ono and shtype
                            // are set.
                            s1.Add(new Whatsappdeta { ono = "api/My/images/orderdeta/" + ord[0].compid + "/" + mid1, shtype = shtype });
                        }
                        // Closing the document writes the PDF's final structure into the stream,
                        // once, after all orders have been added.
                        doc.Close();
                    }
                }
                else
                {

                    // The non-PDF path does the same parameter rebuild, buyer lookups, numbering
                    // and paired inserts as the document path. It writes no file and returns each
                    // order's details instead.
                    for (int i = 0; i < ord.Count; i++)
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@ppaid", ord[i].ppaid ?? "");
                        cmd.Parameters.AddWithValue("@spaid", ord[i].spaid ?? "");
                        cmd.Parameters.AddWithValue("@pid", ord[i].pid ?? "");
                        cmd.Parameters.AddWithValue("@qty", ord[i].qty ?? "");
                        cmd.Parameters.AddWithValue("@price", ord[i].price ?? "");
                        cmd.Parameters.AddWithValue("@sbkg", ord[i].sbkg ?? "");
                        cmd.Parameters.AddWithValue("@pbkg", ord[i].pbkg ?? "");
                        cmd.Parameters.AddWithValue("@pkg", ord[i].pkg ?? "");
                        cmd.Parameters.AddWithValue("@sbc", ord[i].sbc ?? "");
                        cmd.Parameters.AddWithValue("@pbc", ord[i].pbc ?? "");
                        cmd.Parameters.AddWithValue("@compid", ord[i].compid ?? "");
                        cmd.Parameters.AddWithValue("@wt", ord[i].wt ?? "");
                        cmd.Parameters.AddWithValue("@brand", ord[i].brand ?? "");
                        cmd.Parameters.AddWithValue("@terms", ord[i].terms ?? "");
                        string purpaaddress = " ";
                        try
                        {
                            // Same buyer lookups keyed by @ppaid, with the same fallback defaults
                            // when a row is missing.
                            cmd.CommandText = "Select CPA_ADDRESS from party_master where PA_NO=@ppaid";
                            purpaaddress = cmd.ExecuteScalar().ToString();
                        }
                        catch
                        {
                        }
                        string pacontact = "";
                        try
                        {
                            cmd.CommandText = "Select Contactno from party_master where PA_NO=@ppaid";
                            pacontact = cmd.ExecuteScalar().ToString();
                        }
                        catch
                        {
                        }
                        string purgstno = "";
                        try
                        {
                            cmd.CommandText = "Select gstno from party_master where PA_NO=@ppaid";
                            purgstno = cmd.ExecuteScalar().ToString();
                        }
                        catch
                        {
                        }
                        string purfssaino = "";
                        try
                        {
                            cmd.CommandText = "Select FSSAI from party_master where PA_NO=@ppaid";
                            purfssaino = cmd.ExecuteScalar().ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            cmd.CommandText = "select max(Convert(int,tno)) from sale_register";
                            // Same numbering rule: this order's number is based on the maximum
                            // tno, which already includes the orders committed in earlier
                            // iterations.
                            Tno = NextNumber(cmd).ToString();
                        }
                        catch
                        {
                            throw;
                        }

                        string pdate = indiantime.ToString("yyyyMMdd");

                        try
                        {
                            // Same schedule-date rule: today's yyyyMMdd unless sdt parses under
                            // the current culture.
                            pdate = Convert.ToDateTime(ord[i].sdt).ToString("yyyyMMdd");
                        }
                        catch { }
                        // One transaction per order covers the sale and purchase inserts, which
                        // use the same positional layouts and party swap as in the document path.
                        SqlTransaction tr = dc.BeginTransaction();
                        cmd.Transaction = tr;
                        cmd.CommandText = "insert into sale_register values (Convert(varchar," + indiantime.ToString("yyyyMMdd") + ",1), '" + Tno + "',@spaid,@ppaid,@pid,@qty,@price,@sbkg,'0','',@pkg,@sbc,@compid,'','Pending',@wt,@brand,@terms,convert(varchar," + pdate + ",1))";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "insert into Purchase_register values(Convert(varchar," + indiantime.ToString("yyyyMMdd") + ",1), '" + Tno + "',@ppaid,@spaid,@pid,@qty,@price,@pbkg,'0','',@pkg,@pbc,@compid,'','Pending',@wt,@brand,@terms,convert(varchar," + pdate + ",1))";
                        cmd.ExecuteNonQuery();
                        tr.Commit();

                        // The entry combines the reference (initial + Tno), the request date, the
                        // first order's seller name, this order's buyer lookups and its posted
                        // fields. It also carries the FSSAI value, which the document path does
                        // not print.
                        s1.Add(new Whatsappdeta { ono = initial + Tno, odt = indiantime.ToString("dd-MMM-yy"), seller = ord[0].SPANM, purchase = ord[i].PPANM, puradd = purpaaddress, purcnt = pacontact, purgstno = purgstno, purfssaino = purfssaino, productnm = ord[i].PNM, brand = ord[i].brand, pkg = ord[i].pkg, price = ord[i].price, qty = ord[i].qty, wt = ord[i].wt, sdt = ord[i].sdt, terms = ord[i].terms, shtype = shtype });

                    }
                }

                // Closes on success; finally closes again, and SqlConnection allows repeated Close
                // calls.
                dc.Close();
                // ToList returns a new list holding the same entries.
                return s1.ToList();
            }
            catch (Exception ex)
            {
                // Fault's text for the exception becomes the ono of a final entry. The entries
                // before it match the orders committed before the failure, since an entry is only
                // added after its transaction commits.
                s1.Add(new Whatsappdeta { ono = Fault(ex) });
                return s1.ToList();

            }
            finally
            {
                // Runs on both the success and the fault return paths, so the connection is closed
                // either way.
                dc.Close();
            }


        }



    }
}
