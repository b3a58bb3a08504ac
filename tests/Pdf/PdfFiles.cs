/*
 * Builds small PDFs with PdfSharp whose pages can be told apart again, and reads back page order,
 * document info and annotations. It also makes a throw-away certificate for signing. Make draws a
 * square whose x position is the page number, and Pages reads that number back from each page. So
 * "1,2,3" after any copy, cut or merge shows which source pages ended up where.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Archivar.Tests.Pdf;

/// <summary>Small PDFs, made for each test in a folder of its own.</summary>
public sealed class PdfFiles : IDisposable
{
    /// <summary>
    /// One fresh temporary folder per instance, made when the object is created.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("archivar-pdf-").FullName;

    public string Path(string name) => System.IO.Path.Combine(Folder, name);

    /// <summary>A PDF whose pages draw a square at x = page number, of the given size in points.</summary>
    public string Make(string name, int pages, bool ocrDone = false, double width = 595, double height = 842)
    {
        var document = new PdfDocument();
        for (int i = 0; i < pages; i++)
        {
            var page = document.AddPage();
            page.Width = XUnit.FromPoint(width);
            page.Height = XUnit.FromPoint(height);
            // Fills a black 20×20 square at x = page number, y = 10. For the third page the stream
            // is "0 0 0 rg 3 10 20 20 re f".
            page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes("0 0 0 rg " + (i + 1) + " 10 20 20 re f"));
        }
        if (ocrDone)
        {
            // The OCR mark is a custom document info entry, /WelbevikOCR = Done.
            document.Info.Elements.SetString("/WelbevikOCR", "Done");
        }
        document.Save(Path(name));
        return Path(name);
    }

    /// <summary>Adds annotations with a normal appearance to the first page.</summary>
    public static void Annotate(string path, params string[] subtypes)
    {
        var document = PdfReader.Open(path, PdfDocumentOpenMode.Modify);
        var page = document.Pages[0];
        foreach (var subtype in subtypes)
        {
            // Each annotation gets a 50×20 form XObject, filled blue, as its normal appearance
            // (/AP /N). It is placed at the same rectangle on the first page.
            var appearance = new PdfDictionary(document);
            appearance.Elements.SetName("/Type", "/XObject");
            appearance.Elements.SetName("/Subtype", "/Form");
            appearance.Elements["/BBox"] = new PdfLiteral("[0 0 50 20]");
            appearance.CreateStream(Encoding.ASCII.GetBytes("0 0 1 rg 0 0 50 20 re f"));
            document.Internals.AddObject(appearance);
            var annotation = new PdfDictionary(document);
            annotation.Elements.SetName("/Type", "/Annot");
            annotation.Elements.SetName("/Subtype", subtype);
            annotation.Elements["/Rect"] = new PdfLiteral("[100 700 150 720]");
            var states = new PdfDictionary(document);
            states.Elements.SetReference("/N", appearance);
            annotation.Elements["/AP"] = states;
            document.Internals.AddObject(annotation);
            // The page's /Annots array is made when missing, and each annotation is added by
            // reference.
            var annots = page.Elements.GetArray("/Annots") ?? new PdfArray(document);
            page.Elements["/Annots"] = annots;
            annots.Elements.Add(annotation.Reference);
        }
        document.Save(path);
    }

    /// <summary>
    /// Returns every annotation of every page in page order, with indirect references resolved.
    /// </summary>
    public static List<PdfDictionary> Annotations(string path) =>
        PdfReader.Open(path, PdfDocumentOpenMode.Import).Pages.Cast<PdfPage>()
            .SelectMany(p => p.Elements.GetArray("/Annots")?.Elements.Select(Resolve) ?? [])
            .ToList();

    /// <summary>
    /// A reference gives its target dictionary and a direct dictionary gives itself. Anything else
    /// gives null.
    /// </summary>
    public static PdfDictionary Resolve(PdfItem item) =>
        (item as PdfSharp.Pdf.Advanced.PdfReference)?.Value as PdfDictionary ?? item as PdfDictionary;

    /// <summary>The page numbers that Make drew, in page order.</summary>
    public static string Pages(string path) =>
        string.Join(",", PdfReader.Open(path, PdfDocumentOpenMode.Import).Pages.Cast<PdfPage>().Select(p =>
            PdfSharp.Pdf.Content.ContentReader.ReadContent(p).OfType<PdfSharp.Pdf.Content.Objects.COperator>()
                .FirstOrDefault(o => o.OpCode.Name == "re")?.Operands[0] is PdfSharp.Pdf.Content.Objects.CInteger x ? x.Value.ToString() : "-"));

    public static string Info(string path, string key) => PdfReader.Open(path, PdfDocumentOpenMode.Import).Info.Elements.GetString(key);

    /// <summary>A self-signed certificate that may sign documents and time stamps.</summary>
    public static X509Certificate2 Certificate(string name = "CN=Archivar Test")
    {
        // A P-256 ECDSA key with a SHA-256 signed request.
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest(name, key, HashAlgorithmName.SHA256);
        // The extended key usage extension is added as critical.
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.8")], true));
        // Valid from one day back to one day ahead, so small clock differences do not matter.
        return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
    }

    public void Dispose()
    {
        // A file still held open must not fail the test, so IOException on cleanup is ignored.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
