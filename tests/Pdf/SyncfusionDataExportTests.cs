/*
 * Checks the Excel and PDF exports of booking lists by reopening the written files with ClosedXML
 * and PdfPig. Unfinished bookings go one sheet per booking type. Payment runs are written in the
 * format named by the file extension.
 */
using ClosedXML.Excel;
using Welbevik.Archivar;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Ext.Syncfusion;
using Welbevik.Archivar.Pelriro;
using Xunit;

namespace Archivar.Tests.Pdf;

public class SyncfusionDataExportTests : IDisposable
{
    private readonly PdfFiles _files = new();
    /// <summary>
    /// The filing path shows up in each sheet's second row as "Ablagepfad: …".
    /// </summary>
    private readonly PelriroFilingPath _filingPath = new() { MandantFilingPath = @"\\server\ablage", PrivateMandantFilingPath = @"\\server\privat" };

    public void Dispose() => _files.Dispose();

    /// <summary>
    /// Every booking differs only by number and type, with the same amount of 12.5 CHF.
    /// </summary>
    private static PelriroBuchung Booking(string nr, PelriroBuchungType type) =>
        new() { DocumentNr = nr, InvoiceNr = "R-" + nr, Vendor = "Lieferant", Currency = "CHF", Amount = 12.5m, Type = type };

    [Fact]
    public void ExportsUnfinishedBookingsOneSheetPerTypeInDocumentOrder()
    {
        // The extension is upper case, and Excel is still written.
        var options = new ExportNotCompletedInvoicesOptions { ExportFilePath = _files.Path("offen.XLSX"), FilingPath = _filingPath };
        options.ExportBuchungTypes.AddRange([PelriroBuchungType.Kreditors, PelriroBuchungType.Debitors]);

        Assert.True(SyncfusionDataExport.ExportNotCompletedInvoices(options,
            [Booking("10", PelriroBuchungType.Kreditors), Booking("9", PelriroBuchungType.Kreditors), Booking("3", PelriroBuchungType.Debitors)]));

        using var book = new XLWorkbook(options.ExportFilePath);
        var sheet = book.Worksheet("Kreditoren");
        // A1 holds the sheet's type with its number of bookings, and the column headers are in row
        // 5.
        Assert.Equal("Kreditoren (2)", sheet.Cell("A1").GetString());
        Assert.Equal(@"Ablagepfad: \\server\ablage", sheet.Cell("A2").GetString());
        Assert.Equal(["Beleg-Nr", "OP/Rechnungs-Nr", "Rechnungssteller", "Gebucht am", "Währung", "Betrag", "Genehmigungsstatus"],
            sheet.Row(5).CellsUsed().Select(c => c.GetString()));
        // Rows from 6 on are sorted by document number as a number: 9 comes before 10, which plain
        // text order would reverse.
        Assert.Equal(["9", "10"], [sheet.Cell("A6").GetString(), sheet.Cell("A7").GetString()]);
        Assert.Equal("Debitoren (1)", book.Worksheet("Debitoren").Cell("A1").GetString());
    }

    [Fact]
    public void ExportsAPaymentRunWithLinksAndApprovalComments()
    {
        var invoices = new List<PelriroBuchungWithFilePath>
        {
            new() { DocumentNr = "7", Amount = 100m, Saldo = 40m, FilePath = new Hyperlink(@"\\server\ablage\7.pdf", "7.pdf"), ApprovalExcelComment = "genehmigt von A" },
            new() { DocumentNr = "8", Amount = 5m, ApprovalExcelComment = "offen" }
        };
        var options = new ExportPaymentRunInvoicesOptions { ExportFilePath = _files.Path("lauf.xlsx"), DisplayTitle = "Zahlungslauf 3", FilingPath = _filingPath };

        Assert.True(SyncfusionDataExport.ExportPaymentRunInvoices(options, invoices));

        using (var book = new XLWorkbook(options.ExportFilePath))
        {
            var sheet = book.Worksheet("Zahlungslauf 3");
            Assert.Equal("Beleg", sheet.Cell("I5").GetString());
            Assert.Equal(@"\\server\ablage\7.pdf", sheet.Cell("I6").GetHyperlink().ExternalAddress.OriginalString);
            Assert.Equal("genehmigt von A", sheet.Cell("A6").GetComment().Text);
            Assert.Equal("offen", sheet.Cell("A7").GetComment().Text);
            Assert.Equal("#,##0.00", sheet.Cell("G6").Style.NumberFormat.Format);
        }

        options.ExportFilePath = _files.Path("lauf.pdf");
        // The same options with a .pdf path give a PDF whose first page shows the title.
        Assert.True(SyncfusionDataExport.ExportPaymentRunInvoices(options, invoices));
        var text = UglyToad.PdfPig.PdfDocument.Open(options.ExportFilePath).GetPage(1).Text;
        Assert.Contains("Zahlungslauf 3", text);

        options.ExportFilePath = _files.Path("lauf.csv");
        // A .csv path is rejected, and no file is written.
        Assert.False(SyncfusionDataExport.ExportPaymentRunInvoices(options, invoices));
        Assert.False(File.Exists(options.ExportFilePath));
    }
}
