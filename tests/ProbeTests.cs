/*
 * Calls the probe endpoints, then checks that the bare GetEmpDetails call writes a PDF with the
 * expected headings and an A5 page size.
 */
using Xunit;

// The service probes, no database.
public class ProbeTests
{
    [Fact]
    public void Probes_answer_and_GetEmpDetails_writes_the_test_deal_pdf()
    {
        Assert.Equal("jalraVo", (string)Api.Get("GetEmpDetails/7"));
        Assert.True((bool)Api.Post("AddEmpDetails"));
        var pdf = Path.Combine(Api.Root, "src/api/My/images/orderdeta/1/obvirix12.pdf");
        // Deleting the file first means finding it afterwards proves this call wrote it.
        if (File.Exists(pdf)) File.Delete(pdf);
        Assert.Equal("Obvirix Testing", (string)Api.Get("GetEmpDetails"));
        var text = Pdf.Text(pdf);
        Assert.Contains("Sauda Details", text);
        Assert.Contains("Date", text);
        Assert.Matches(@"Party Name\s+Item Name\s+Weight/\s*Rate", text);
        Assert.Contains("(A5)", Pdf.Info(pdf));
    }
}
