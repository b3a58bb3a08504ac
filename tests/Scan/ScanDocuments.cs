/*
 * Generates the PDFs that the OCR tests read. TextPdf draws lines as real text. ScannedPdf renders
 * that text page with Docnet, converts the BGRA pixels into an in-memory 24-bit BMP and places it
 * full-page on each requested page, which leaves no text layer. A font resolver that ships its own
 * font data is installed so that PdfSharp can draw without system fonts.
 */
using Docnet.Core;
using Docnet.Core.Models;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using Welbevik.Archivar.Auxiliary;

namespace Archivar.Tests.Scan;

/// <summary>
/// PDFs for the OCR tests: lines of text drawn at 20 pt, one every 40 pt from a baseline at 100 pt (from the top).
/// </summary>
internal static class ScanDocuments
{
    public static string TextPdf(params string[] lines)
    {
        // ??= installs the resolver only once; later calls from other tests keep the first one in
        // PdfSharp's global settings.
        GlobalFontSettings.FallbackFontResolver ??= new ShippedFont();
        var document = new PdfDocument();
        var page = document.AddPage();
        page.Size = PdfSharp.PageSize.A4;
        using (var graphics = XGraphics.FromPdfPage(page))
        {
            for (int i = 0; i < lines.Length; i++)
                graphics.DrawString(lines[i], new XFont("SegoeWP", 20), XBrushes.Black, 72, 100 + 40 * i);
        }

        var path = TempFileHelper.GetFile(".pdf");
        document.Save(path);
        return path;
    }

    /// <summary>
    /// A scan: the text page rendered at 150 dpi and placed as one image on each page; no text layer.
    /// </summary>
    public static string ScannedPdf(int pages, params string[] lines)
    {
        var textPdf = TextPdf(lines);
        byte[] bgra;
        int width, height;
        // Rendering is serialized on the shared DocLib instance, so tests running in parallel
        // never use it at the same time.
        lock (DocLib.Instance)
        {
            // The scale factor 150/72 turns points into pixels at 150 dpi.
            using var reader = DocLib.Instance.GetDocReader(textPdf, new PageDimensions(150 / 72.0));
            using var pageReader = reader.GetPageReader(0);
            (width, height, bgra) = (pageReader.GetPageWidth(), pageReader.GetPageHeight(), pageReader.GetImage());
        }
        File.Delete(textPdf);

        // 24-bit BMP, rows bottom-up, each padded to 4 bytes; transparent pixels become white.
        int stride = (width * 3 + 3) & ~3;
        // The 54 bytes are the 14-byte file header plus the 40-byte info header. The stride is
        // width·3 rounded up to a multiple of 4: width 5 gives 15 + 3 = 18, and 18 & ~3 = 16.
        var bmp = new byte[54 + stride * height];
        using (var header = new BinaryWriter(new MemoryStream(bmp)))
        {
            // 0x4D42, written little-endian, gives the bytes "BM". Then come the total file size,
            // a reserved zero and the offset 54 at which the pixels start.
            header.Write((ushort)0x4D42); header.Write(bmp.Length); header.Write(0); header.Write(54);
            // The info header holds its own size (40), the width, a positive height (meaning
            // bottom-up rows), one plane and 24 bits per pixel. Then follow no compression, the
            // pixel data size, the two resolution fields and zero palette counts.
            header.Write(40); header.Write(width); header.Write(height); header.Write((ushort)1); header.Write((ushort)24);
            header.Write(0); header.Write(stride * height); header.Write(5906); header.Write(5906); header.Write(0); header.Write(0);
        }
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                for (int c = 0; c < 3; c++)
                {
                    int s = (y * width + x) * 4;
                    // Composites each channel over white with 255 − (255 − c)·a/255. A fully
                    // transparent pixel becomes 255; for c = 0 and a = 128 the result is 255 − 128
                    // = 127. Source row y goes to BMP row height − 1 − y.
                    bmp[54 + (height - 1 - y) * stride + x * 3 + c] = (byte)(255 - (255 - bgra[s + c]) * bgra[s + 3] / 255);
                }

        var document = new PdfDocument();
        // The same image object is drawn on every page, stretched to the full A4 size in points.
        using var image = XImage.FromStream(new MemoryStream(bmp));
        for (int i = 0; i < pages; i++)
        {
            var page = document.AddPage();
            page.Size = PdfSharp.PageSize.A4;
            using var graphics = XGraphics.FromPdfPage(page);
            graphics.DrawImage(image, 0, 0, page.Width.Point, page.Height.Point);
        }

        var path = TempFileHelper.GetFile(".pdf");
        document.Save(path);
        return path;
    }

    private class ShippedFont : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new FontResolverInfo("SegoeWP");

        public byte[] GetFont(string faceName) => PdfSharp.WPFonts.FontDataHelper.SegoeWP;
    }
}
