/*
 * Runs the IronOcr processing end to end on generated scans: one file is made searchable in place,
 * bulk runs either write copies or replace the source, a marked area is read as an amount, and a
 * running job is cancelled. Each test builds fresh PDFs through ScanDocuments. IsOcrRecommended
 * serves as both precondition and done marker: it is expected true for an image-only scan and
 * false once a text layer has been written. PdfPig reads the words back to prove that the text
 * layer exists.
 */
using UglyToad.PdfPig;
using Welbevik.Archivar;
using Welbevik.Archivar.Documents;
using Welbevik.Archivar.Pdf;
using Welbevik.Archivar.Pdf.IronOcr;
using Welbevik.Archivar.Pdf.Syncfusion;
using Welbevik.Archivar.Scan.IronOcr;
using Welbevik.Archivar.Services;
using Xunit;

namespace Archivar.Tests.Scan;

public class OcrTests
{
    private readonly ExceptionUtility _exceptionUtility = new ExceptionUtility("test");

    /// <summary>
    /// Each test builds its own processing object, so flags such as HasError and AbortProcess never
    /// carry over from one test to another.
    /// </summary>
    private IronOcrProcessing NewProcessing() => new IronOcrProcessing(_exceptionUtility, new SyncfusionPdfHandler(_exceptionUtility));

    [Fact]
    public async Task ScannedPdfBecomesSearchableAndMarkedDone()
    {
        var path = ScanDocuments.ScannedPdf(1, "Rechnung Nummer 4711", "Betrag 1.234,50");
        using (var scan = PdfSharp.Pdf.IO.PdfReader.Open(path, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify))
        {
            // The text annotation lets the test show that OCR rewrites the page content but keeps
            // the existing annotations. The scan is saved back to the same path before processing
            // opens it.
            scan.Pages[0].Annotations.Add(new PdfSharp.Pdf.Annotations.PdfTextAnnotation { Contents = "geprüft", Rectangle = new PdfSharp.Pdf.PdfRectangle(new PdfSharp.Drawing.XRect(400, 700, 20, 20)) });
            scan.Save(path);
        }
        var processing = NewProcessing();
        Assert.True(processing.IsOcrRecommended(path));

        await processing.ProcessSingleDocumentAsync(path, new Progress<ProcessingProgress>());

        Assert.False(processing.HasError);
        using (var document = PdfDocument.Open(path))
        {
            Assert.Contains("Rechnung", string.Join(" ", document.GetPage(1).GetWords().Select(w => w.Text)));
            Assert.Equal("geprüft", Assert.Single(document.GetPage(1).GetAnnotations()).Content);
        }
        Assert.False(processing.IsOcrRecommended(path));
    }

    [Fact]
    public async Task BulkOcrWritesSearchableCopiesIntoTheOtherFolder()
    {
        var path = ScanDocuments.ScannedPdf(1, "Rechnung Nummer 4711");
        var original = File.ReadAllBytes(path);
        var folder = Directory.CreateTempSubdirectory().FullName;
        var reports = new List<OcrProgress>();
        var processing = NewProcessing();

        // The target folder differs from the source and the last argument is false. The searchable
        // result is therefore expected as a copy under the same file name, while the source bytes
        // stay identical.
        await processing.StartBulkProcessingAsync(folder, new[] { path }, new SynchronousProgress<OcrProgress>(reports.Add), false);

        var copy = Path.Combine(folder, Path.GetFileName(path));
        Assert.Contains(reports, r => r.IsFileProcess && r.FullPath == path && !r.HasError);
        Assert.False(processing.IsOcrRecommended(copy));
        using (var document = PdfDocument.Open(copy))
            Assert.Contains("Rechnung", string.Join(" ", document.GetPage(1).GetWords().Select(w => w.Text)));
        Assert.Equal(original, File.ReadAllBytes(path));
    }

    [Fact]
    public async Task BulkOcrMovingIntoTheSourceFolderKeepsTheSearchableFile()
    {
        var path = ScanDocuments.ScannedPdf(1, "Rechnung Nummer 4711");

        // Here the target is the source's own folder, the flag is true and there is no progress
        // reporter. The searchable file must end up at the original path and not be lost when
        // source and target coincide.
        await NewProcessing().StartBulkProcessingAsync(Path.GetDirectoryName(path), new[] { path }, null, true);

        using (var document = PdfDocument.Open(path))
            Assert.Contains("Rechnung", string.Join(" ", document.GetPage(1).GetWords().Select(w => w.Text)));
    }

    [Fact]
    public async Task AreaTextIsReadAndTheAmountCorrected()
    {
        var path = ScanDocuments.TextPdf("Rechnung Nummer 4711", "Betrag: 1.234,50");
        // This file has a real text layer, and only the given area is read. For an invoice cost
        // field the text "Betrag: 1.234,50" must come back as "1234.50", with the thousands
        // separator removed and the decimal comma turned into a point.
        var service = new TextScanService(new IronOcrTextScanEngine(_exceptionUtility), null, _exceptionUtility);

        // The second line: baseline at 140 pt, so the area from 118 to 148 pt (points, from the top left).
        var area = new System.Drawing.Rectangle(60, 118, 260, 30);

        Assert.Equal("1234.50", await service.ScanAsync(path, 0, area, DataField.InvoiceCost));
    }

    [Fact]
    public async Task RunningOcrIsCancelledAndTheFileLeftAsItWas()
    {
        // Six image pages give tesseract enough work that an abort set two seconds after the start
        // lands mid-run, not after completion.
        var path = ScanDocuments.ScannedPdf(6, "Rechnung Nummer 4711", "Betrag 1.234,50");
        var original = File.ReadAllBytes(path);
        var processing = NewProcessing();
        var messages = new List<string>();
        // The handler runs on the reporting thread. The delayed continuation sets AbortProcess
        // from the thread pool while ProcessSingleDocumentAsync is still being awaited.
        var progress = new SynchronousProgress<ProcessingProgress>(p =>
        {
            messages.Add(p.Message);
            // Two seconds after the chunk started, tesseract is reading one of its six pages.
            if (p.Message.EndsWith("wurde gestartet"))
                Task.Delay(2000).ContinueWith(_ => processing.AbortProcess = true);
        });

        await processing.ProcessSingleDocumentAsync(path, progress);

        Assert.Contains("wird abgebrochen", messages);
        // Cancelling must leave the original bytes untouched and the file still flagged as needing
        // OCR.
        Assert.Equal(original, File.ReadAllBytes(path));
        Assert.True(processing.IsOcrRecommended(path));
    }

    /// <summary>
    /// Progress&lt;T&gt; posts each report to the captured context or to the thread pool; this
    /// class instead calls the callback directly. Every report is therefore in the list before the
    /// awaited call returns, and the abort trigger fires while the chunk is still running.
    /// </summary>
    private class SynchronousProgress<T>(Action<T> report) : IProgress<T>
    {
        public void Report(T value) => report(value);
    }
}
