/*
 * Holds order values as strings and can write a PDF with a fixed heading and a table header row.
 * pdfgenration needs a live ASP.NET request because it finds its folder through
 * HttpContext.Current.Server.MapPath, and HttpContext.Current is null outside a request. It makes
 * sure the folder exists, then opens a FileStream with FileMode.Create on a fixed file name, so
 * each call overwrites the previous file. The iTextSharp Document is opened, gets two centred
 * paragraphs and a four-column table, and is closed before the stream is disposed. All of the
 * PDF's text comes from literals and none from the object's properties.
 */
using System.Linq;
using System.Net.Http;
using System.Web.Http;


using WebApplication2.Models;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Data.OleDb;
using System.Net.Http.Headers;
using System.Web;
using System.Web.UI.WebControls;


using System.Data.Common;
using System.Web.UI;
using iTextSharp.text;
using iTextSharp.text.pdf;



namespace WebApplication2.Models
{
    public class Order
    {
        public string pid { get; set; }
        public string qty { get; set; }
        public string price { get; set; }
        public string amt { get; set; }
        public string uid { get; set; }

        /// <summary>
        /// spaid/ppaid, pbkg/sbkg and pbc/sbc come in pairs, and Orderdet has the same pairs; each
        /// value is a separate raw string.
        /// </summary>
        public string spaid { get; set; }

        public string ppaid { get; set; }

        public string pkg { get; set; }

        public string pbkg { get; set; }
        public string sbkg { get; set; }
        public string pbc { get; set; }
        public string sbc { get; set; }
        public string compid { get; set; }
        public string SPANM { get; set; }
        public string PPANM { get; set; }
        public string PNM { get; set; }

        public string wt { get; set; }

        public string brand { get; set; }

        public string terms { get; set; }

        public string sdt { get; set; }
        /// <summary>
        /// Returns true whenever it reaches the end. A failure in directory creation, file opening
        /// or PDF writing is thrown as an exception and never comes back as false.
        /// </summary>
        public bool pdfgenration()
        {
            // The folder must exist before the FileStream opens, because FileStream does not
            // create missing directories. The path is relative, so MapPath resolves it against the
            // directory of the current request's URL.
            if (System.IO.Directory.Exists(System.Web.HttpContext.Current.Server.MapPath("images/orderdeta/1")))
            {

            }
            else
            {
                System.IO.Directory.CreateDirectory(System.Web.HttpContext.Current.Server.MapPath("images/orderdeta/1"));
            }

            // Because the file name is fixed, each call that resolves to the same folder writes
            // the same 11.pdf and replaces the earlier file.
            string path = System.Web.HttpContext.Current.Server.MapPath("images/orderdeta/1") + "/11.pdf";
            // FileMode.Create truncates an existing file. The using block disposes the stream only
            // after document.Close() has run inside it.
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                Document document = new Document();
                // GetInstance ties the writer to the stream and must run before document.Open(),
                // or the added content is never written to the file.
                PdfWriter writer = PdfWriter.GetInstance(document, fs);

                document.Open();
                iTextSharp.text.Font bolded = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 42, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.BLACK);
                iTextSharp.text.Font subbodrbold = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 14, iTextSharp.text.Font.BOLDITALIC, iTextSharp.text.BaseColor.BLACK);
                iTextSharp.text.Font NRMLFONTRED = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 10, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.RED);
                iTextSharp.text.Font NRMLFONT = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 8, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.BLACK);
                iTextSharp.text.Font NRMLFONTWHITE = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 10, iTextSharp.text.Font.BOLD, iTextSharp.text.BaseColor.WHITE);
                iTextSharp.text.Font NRMLFONTBLACK = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 14, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.BLACK);
                iTextSharp.text.Font NRMLFONT2 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 14, iTextSharp.text.Font.UNDERLINE, iTextSharp.text.BaseColor.BLUE);
                iTextSharp.text.Chunk glue = new iTextSharp.text.Chunk(" ");
                iTextSharp.text.Chunk chunkForBuyerName = new iTextSharp.text.Chunk("TEST\n\n");
                iTextSharp.text.Chunk c = new iTextSharp.text.Chunk("Sauda Details");
                iTextSharp.text.Phrase phrase = new iTextSharp.text.Phrase();
                phrase.Add(c);
                iTextSharp.text.Paragraph paragraph = new iTextSharp.text.Paragraph();
                paragraph.Alignment = iTextSharp.text.Element.ALIGN_CENTER;
                paragraph.Add(phrase);
                // These 4-point gaps space the title. The Date line below uses 8.
                paragraph.ExtraParagraphSpace = 4f;
                paragraph.SpacingAfter = 4f;
                document.Add(paragraph);

                c = new iTextSharp.text.Chunk("Date");
                phrase = new iTextSharp.text.Phrase();
                phrase.Add(c);
                paragraph = new iTextSharp.text.Paragraph();
                paragraph.Alignment = iTextSharp.text.Element.ALIGN_CENTER;
                paragraph.Add(phrase);
                paragraph.ExtraParagraphSpace = 8f;
                paragraph.SpacingAfter = 8f;
                document.Add(paragraph);

                Phrase ph = new Phrase();
                Paragraph p = new Paragraph();
                Chunk chnk = new Chunk();
                // The relative widths 45:30:15:10 add up to 100. With WidthPercentage at 100, each
                // column gets that share of the usable page width; for example, Party Name gets
                // 45%.
                PdfPTable pdftable = new PdfPTable(new float[] { 45, 30, 15, 10 });

                // Each header cell repeats the same steps: a new cell and paragraph, white text
                // colour, a one-chunk phrase ending in a newline, a gray background, small
                // spacing, then AddCell. Cells fill the row from left to right in the same order
                // as the widths.
                PdfPCell cell0 = new PdfPCell();
                Paragraph p6 = new Paragraph();
                p6.Alignment = Element.ALIGN_CENTER;
                p6.Font.Color = BaseColor.WHITE;
                ph = new Phrase();
                chnk = new Chunk("Party Name" + "\n");
                ph.Add(chnk);
                p6.Add(ph);
                cell0.BackgroundColor = iTextSharp.text.BaseColor.GRAY;
                // This first cell uses 3-point spacing, and the other three cells use 2.
                p6.ExtraParagraphSpace = 3f;
                p6.SpacingAfter = 3f;
                cell0.AddElement(p6);
                pdftable.AddCell(cell0);
                // Reassigning cell0 and p6 starts the next column; the table already holds the
                // previous cell.
                cell0 = new PdfPCell();
                p6 = new Paragraph();
                p6.Alignment = Element.ALIGN_CENTER;


                p6.Font.Color = BaseColor.WHITE;


                ph = new Phrase();
                chnk = new Chunk("Item Name" + "\n");
                ph.Add(chnk);


                p6.Add(ph);

                cell0.BackgroundColor = iTextSharp.text.BaseColor.GRAY;

                p6.ExtraParagraphSpace = 2f;
                p6.SpacingAfter = 2f;
                cell0.AddElement(p6);

                pdftable.AddCell(cell0);

                cell0 = new PdfPCell();
                p6 = new Paragraph();

                // The last two columns are right-aligned, and the first two are centred.
                p6.Alignment = Element.ALIGN_RIGHT;
                p6.Font.Color = BaseColor.WHITE;


                ph = new Phrase();
                chnk = new Chunk("Weight/Qty" + "\n");
                ph.Add(chnk);


                p6.Add(ph);

                cell0.BackgroundColor = iTextSharp.text.BaseColor.GRAY;

                p6.ExtraParagraphSpace = 2f;
                p6.SpacingAfter = 2f;
                cell0.AddElement(p6);

                pdftable.AddCell(cell0);


                cell0 = new PdfPCell();
                p6 = new Paragraph();

                p6.Alignment = Element.ALIGN_RIGHT;
                p6.Font.Color = BaseColor.WHITE;


                ph = new Phrase();
                chnk = new Chunk("Rate" + "\n");
                ph.Add(chnk);


                p6.Add(ph);

                cell0.BackgroundColor = iTextSharp.text.BaseColor.GRAY;

                p6.ExtraParagraphSpace = 2f;
                p6.SpacingAfter = 2f;
                cell0.AddElement(p6);

                pdftable.AddCell(cell0);


                // This must be set before document.Add, because the table is laid out when it is
                // added.
                pdftable.WidthPercentage = 100;

                document.Add(pdftable);
                // Close writes the end of the PDF through the writer. It has to run inside the
                // using block while the stream is still open.
                document.Close();
            }
            return true;
        }


    }
}
