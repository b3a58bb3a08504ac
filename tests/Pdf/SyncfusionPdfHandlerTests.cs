/*
 * Tests the Syncfusion PDF handler on files from PdfFiles, reading results back with PdfSharp,
 * PdfPig-free checks and SignedCms. The tests cover page counting, the OCR mark, title setting,
 * merging, cutting, page removal, A4 redrawing, saving into filed files, annotations, signing with
 * a time stamp, the mailing copy and the mail size limit. Page order is checked through the
 * numbers Make draws.
 */
using System.Net;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Text.RegularExpressions;
using Welbevik.Archivar;
using Welbevik.Archivar.Pdf;
using Welbevik.Archivar.Pdf.Syncfusion;
using Xunit;

namespace Archivar.Tests.Pdf;

public class SyncfusionPdfHandlerTests : IDisposable
{
    private readonly PdfFiles _files = new();
    private readonly SyncfusionPdfHandler _handler = new(new ExceptionUtility("test") { IsLoggingActive = false });

    public void Dispose() => _files.Dispose();

    [Fact]
    public void CountsPagesAndReadsTheOcrMark()
    {
        var done = _files.Make("done.pdf", 3, ocrDone: true);
        var plain = _files.Make("plain.pdf", 1);

        Assert.Equal(3, _handler.PagesCount(done));
        Assert.True(_handler.HasCustomMetadata(done, "WelbevikOCR", "Done"));
        // The mark's value is compared case-sensitively.
        Assert.False(_handler.HasCustomMetadata(done, "WelbevikOCR", "done"));
        Assert.False(_handler.HasCustomMetadata(plain, "WelbevikOCR", "Done"));
    }

    [Fact]
    public void SetsTheTitleInPlace()
    {
        var file = _files.Make("a.pdf", 2);

        _handler.SetDocumentTitleAttribute(file, "Rechnung 4711");

        Assert.Equal("Rechnung 4711", PdfFiles.Info(file, "/Title"));
        Assert.Equal("1,2", PdfFiles.Pages(file));
    }

    [Fact]
    public void MergesPiecesInOrderAndTagsTheResult()
    {
        var first = _files.Make("1.pdf", 2);
        var second = _files.Make("2.pdf", 1);

        // The last argument marks the merged file as OCR done.
        _handler.MergeFiles(_files.Path("merged.pdf"), [first, second], true);

        Assert.Equal("1,2,1", PdfFiles.Pages(_files.Path("merged.pdf")));
        Assert.True(_handler.HasCustomMetadata(_files.Path("merged.pdf"), "WelbevikOCR", "Done"));
        Assert.Equal("Archivar", PdfFiles.Info(_files.Path("merged.pdf"), "/Creator"));
    }

    [Fact]
    public void ExportsAnInclusivePageRange()
    {
        var file = _files.Make("a.pdf", 5);

        // Zero-based and inclusive: 1 to 3 gives the pages drawn 2, 3 and 4. The caller deletes
        // the temporary file.
        var chunk = _handler.ExportPageRangeToTempFile(file, 1, 3);

        Assert.Equal("2,3,4", PdfFiles.Pages(chunk));
        File.Delete(chunk);
    }

    [Fact]
    public void RemovesPagesAndDeletesAFileLeftWithout()
    {
        var file = _files.Make("a.pdf", 4);
        var single = _files.Make("b.pdf", 1);

        // Indices are zero-based. Removing the only page of a file deletes the file.
        _handler.RemovePages(file, [0, 2]);
        _handler.RemovePages(single, [0]);

        Assert.Equal("2,4", PdfFiles.Pages(file));
        Assert.False(File.Exists(single));
    }

    [Fact]
    public void ConcatenatesAndRedrawsOversizedPagesOntoA4()
    {
        var a4 = _files.Make("a4.pdf", 1, ocrDone: true);
        // 842×1191 points is larger than A4 (595×842), so both of its pages are redrawn to A4.
        var a3 = _files.Make("a3.pdf", 2, ocrDone: true, width: 842, height: 1191);
        var landscape = _files.Make("landscape.pdf", 1, width: 842, height: 595);

        _handler.Concatenate([a4, a3], _files.Path("all.pdf"));
        _handler.Concatenate([a4, landscape], _files.Path("mixed.pdf"));

        var pages = PdfSharp.Pdf.IO.PdfReader.Open(_files.Path("all.pdf"), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).Pages;
        Assert.Equal(3, pages.Count);
        Assert.All(pages.Cast<PdfSharp.Pdf.PdfPage>(), p => Assert.Equal((595d, 842d), (p.Width.Point, p.Height.Point)));
        Assert.True(_handler.HasCustomMetadata(_files.Path("all.pdf"), "WelbevikOCR", "Done"));
        // A landscape A4 page is not oversized, and the OCR mark needs every source to carry it.
        Assert.Equal("1,1", PdfFiles.Pages(_files.Path("mixed.pdf")));
        Assert.False(_handler.HasCustomMetadata(_files.Path("mixed.pdf"), "WelbevikOCR", "Done"));
    }

    [Fact]
    public void RepairRefusesAReadOnlyFile()
    {
        var file = _files.Make("a.pdf", 1);
        // The read-only flag is cleared after the assert so the folder can be deleted.
        File.SetAttributes(file, FileAttributes.ReadOnly);

        Assert.Throws<ReadonlyException>(() => _handler.RepairFile(file));
        File.SetAttributes(file, FileAttributes.Normal);
    }

    [Fact]
    public void SavesSelectedPagesAsNewFileAndAppendsToAFiledOne()
    {
        var work = _files.Make("work.pdf", 4, ocrDone: true);
        var filed = _files.Path("filed/receipt.pdf");

        // The indices are listed as [3, 1], yet pages come out in document order, "2,4". The
        // missing "filed" folder is created, and the OCR mark is carried over.
        _handler.SaveAs(work, filed, [3, 1], PdfSavingType.InsertNew);
        Assert.Equal("2,4", PdfFiles.Pages(filed));
        Assert.Equal("Done", PdfFiles.Info(filed, "/WelbevikOCR"));

        var protocol = _files.Make("protocol.pdf", 1);
        // Saving into the existing file with Overwrite adds the page after those already there,
        // "2,4,1". The mark is then set to NotCompleted.
        _handler.SaveAs(protocol, filed, [0], PdfSavingType.Overwrite);
        Assert.Equal("2,4,1", PdfFiles.Pages(filed));
        Assert.Equal("NotCompleted", PdfFiles.Info(filed, "/WelbevikOCR"));
    }

    [Fact]
    public void SavedPagesGetFreeTextFlattenedAndOtherAnnotationsPrinted()
    {
        var work = _files.Make("work.pdf", 1);
        PdfFiles.Annotate(work, "/FreeText", "/Square");

        _handler.SaveAs(work, _files.Path("out.pdf"), [0], PdfSavingType.Replace);

        var annotation = Assert.Single(PdfFiles.Annotations(_files.Path("out.pdf")));
        Assert.Equal("/Square", annotation.Elements.GetName("/Subtype"));
        // /F bit value 4 is the PDF Print flag, so the kept square annotation is set to print.
        Assert.Equal(4, annotation.Elements.GetInteger("/F") & 4);
    }

    [Fact]
    public void CarriesAnnotationsOverToAnotherFileAndFlattensThem()
    {
        var annotated = _files.Make("annotated.pdf", 1);
        PdfFiles.Annotate(annotated, "/Square", "/Circle");
        var target = _files.Make("ocr.pdf", 1);

        var annotations = _handler.ExportAllAnnotations(annotated);
        // Import uses up the exported file and deletes it. A second import with the same path
        // therefore returns false.
        Assert.True(_handler.ImportAllAnnotations(target, annotations));
        Assert.False(File.Exists(annotations));
        Assert.Equal(2, PdfFiles.Annotations(target).Count);
        Assert.False(_handler.ImportAllAnnotations(target, annotations));

        _handler.FlattenAllAnnotations(target);
        Assert.Empty(PdfFiles.Annotations(target));
        // After flattening no annotation is left. Each appearance is drawn into the page content,
        // giving one "Do" operator per former annotation.
        var operators = PdfSharp.Pdf.Content.ContentReader.ReadContent(PdfSharp.Pdf.IO.PdfReader.Open(target).Pages[0])
            .OfType<PdfSharp.Pdf.Content.Objects.COperator>().Count(o => o.OpCode.Name == "Do");
        Assert.Equal(2, operators);
    }

    [Fact]
    public async Task SignsWithATimeStampAndTheWelbevikFieldName()
    {
        var certificate = PdfFiles.Certificate();
        using var authority = new TimeStampAuthority.TimeStampAuthority(certificate);
        var file = _files.Make("a.pdf", 2);

        await _handler.SignPdfAsync(file, _files.Path("signed.pdf"), false, authority.Address.ToString(), certificate);

        var bytes = File.ReadAllBytes(_files.Path("signed.pdf"));
        var text = Encoding.Latin1.GetString(bytes);
        // The ByteRange [0 start end rest] covers the file except the signature contents. end +
        // rest must equal the file length.
        var range = Regex.Match(text, @"/ByteRange\s*\[0 (\d+) (\d+) (\d+)\s*\]");
        int start = int.Parse(range.Groups[1].Value), end = int.Parse(range.Groups[2].Value);
        Assert.Equal(bytes.Length, end + int.Parse(range.Groups[3].Value));
        // Rebuilds the signed bytes as everything outside the gap, for a detached CMS check.
        var cms = new SignedCms(new ContentInfo(bytes.Take(start).Concat(bytes.Skip(end)).ToArray()), true);
        // The hex lies between '<' and '>', so one character is skipped at each end. Zero padding
        // is trimmed, and if this leaves an odd length one '0' is put back before decoding.
        var hex = text.Substring(start + 1, end - start - 2).TrimEnd('0');
        cms.Decode(Convert.FromHexString(hex.Length % 2 == 0 ? hex : hex + "0"));
        // true checks the signature only, not the certificate chain.
        cms.CheckSignature(true);
        // The single unsigned attribute is the one the time-stamp server added.
        Assert.Single(cms.SignerInfos[0].UnsignedAttributes);
        Assert.Matches(@"/T\s*\(Welbevik Signatur \d\d\.\d\d\.\d{4} \d\d:\d\d\)", text);
        Assert.Contains("/ETSI.CAdES.detached", text);
        Assert.Equal(2, _handler.PagesCount(_files.Path("signed.pdf")));
    }

    [Fact]
    public async Task AnUnreachableTimeStampServerRefusesSigning()
    {
        var file = _files.Make("a.pdf", 1);

        // Port 9 on the loopback address serves no time stamps. Signing fails with a message
        // naming the time server, and no output is written.
        var error = await Assert.ThrowsAsync<WebException>(() => _handler.SignPdfAsync(file, _files.Path("signed.pdf"), true, "http://127.0.0.1:9/tsa", PdfFiles.Certificate()));

        Assert.Contains("Zeitserver", error.Message);
        Assert.False(File.Exists(_files.Path("signed.pdf")));
    }

    [Fact]
    public async Task AppendingAndMailingDropTheWelbevikSignature()
    {
        var certificate = PdfFiles.Certificate();
        using var authority = new TimeStampAuthority.TimeStampAuthority(certificate);
        var signed = _files.Path("signed.pdf");
        await _handler.SignPdfAsync(_files.Make("a.pdf", 1), signed, false, authority.Address.ToString(), certificate);

        var mailed = _files.Path("mailed.pdf");
        // The mailing copy is a base64 string of a compressed file. It is written back to disk to
        // check that it has no signature field.
        File.WriteAllBytes(mailed, Convert.FromBase64String(_handler.GetCompressedBase64String(signed)));
        // Appending a page to the signed file also removes its signature field.
        _handler.SaveAs(_files.Make("b.pdf", 1), signed, [0], PdfSavingType.AppendSelectedPages);

        Assert.Empty(PdfFiles.Annotations(mailed));
        Assert.Empty(PdfFiles.Annotations(signed));
        Assert.Equal("1,1", PdfFiles.Pages(signed));
        // A missing file gives null instead of an exception.
        Assert.Null(_handler.GetCompressedBase64String(_files.Path("missing.pdf")));
    }

    [Fact]
    public void OnlyFilesOfEmailSizeMayBeMailed()
    {
        var file = _files.Path("big.pdf");
        // The limit lies at 14000 KiB: one byte less is allowed, exactly 14000 × 1024 bytes is too
        // large, and a null path counts as not too large.
        File.WriteAllBytes(file, new byte[14000 * 1024 - 1]);
        Assert.False(_handler.IsCurrentFileSizeToLargeForEmail(file));
        File.WriteAllBytes(file, new byte[14000 * 1024]);
        Assert.True(_handler.IsCurrentFileSizeToLargeForEmail(file));
        Assert.False(_handler.IsCurrentFileSizeToLargeForEmail(null));
    }
}
