// Stand-in for iTextSharp 5's API over iTextSharp.LGPLv2.Core (a port of iTextSharp 4.1.6): thin
// subclasses of the Lgpl classes with their constructors forwarded, adding only the 5.x members this
// code calls (Font.FontFamily, Font(FontFamily,float,int,BaseColor), BaseColor.BLACK/WHITE/...).
extern alias Lgpl;
using System.IO;
using L = Lgpl::iTextSharp.text;

namespace iTextSharp.text
{
    public class BaseColor : L.BaseColor
    {
        public BaseColor(int red, int green, int blue) : base(red, green, blue) { }
        public static readonly BaseColor BLACK = new BaseColor(0, 0, 0), WHITE = new BaseColor(255, 255, 255),
            GRAY = new BaseColor(128, 128, 128), RED = new BaseColor(255, 0, 0),
            GREEN = new BaseColor(0, 255, 0), BLUE = new BaseColor(0, 0, 255);
    }

    public class Font : L.Font
    {
        public enum FontFamily { TIMES_ROMAN = L.Font.TIMES_ROMAN }
        public Font(FontFamily family, float size, int style, L.BaseColor color) : base((int)family, size, style, color) { }
    }

    public abstract class Element : L.Element { }

    public class Rectangle : L.Rectangle { public Rectangle(L.Rectangle rect) : base(rect) { } }

    public static class PageSize { public static readonly L.Rectangle A4 = L.PageSize.A4, A5 = L.PageSize.A5; }

    public class Document : L.Document
    {
        public Document() { }
        public Document(L.Rectangle pageSize) : base(pageSize) { }
        public Document(L.Rectangle pageSize, float left, float right, float top, float bottom) : base(pageSize, left, right, top, bottom) { }
    }

    public class Chunk : L.Chunk
    {
        public Chunk() { }
        public Chunk(string content) : base(content) { }
        public Chunk(string content, L.Font font) : base(content, font) { }
    }

    public class Phrase : L.Phrase { }

    public class Paragraph : L.Paragraph { }
}

namespace iTextSharp.text.pdf
{
    public class PdfPTable : L.pdf.PdfPTable { public PdfPTable(float[] relativeWidths) : base(relativeWidths) { } }

    public class PdfPCell : L.pdf.PdfPCell { }

    // Lgpl's PdfWriter cannot be subclassed from outside (its PdfDocument is internal): GetInstance hands the work to it.
    public class PdfWriter
    {
        public static PdfWriter GetInstance(L.Document document, Stream os)
        {
            L.pdf.PdfWriter.GetInstance(document, os);
            return new PdfWriter();
        }
    }
}
