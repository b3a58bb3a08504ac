// Stands in for IronOcr's inputs (OcrInput, OcrPdfInput, PdfContents): each input names the PDF pages to read;
// the pages are rendered with Docnet.Core (PDFium) when the read runs, so an input may be disposed once the read has started.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Docnet.Core;
using Docnet.Core.Models;

namespace IronOcr
{
    public enum PdfContents
    {
        TextAndImages
    }

    public class OcrInput : IDisposable
    {
        internal readonly List<OcrPage> Pages = new List<OcrPage>();

        public int TargetDPI { get; set; } = 225;

        /// <summary>
        /// Tesseract finds skewed lines itself; the rendered page is not turned.
        /// </summary>
        public void Deskew(int maxRotation)
        {
        }

        /// <summary>
        /// Reads one page (0-based), cut to the given area in pixels at the given resolution.
        /// </summary>
        public void LoadPdfPage(string path, int pageIndex, int dpi, bool readTextLayer, IronSoftware.Drawing.Rectangle area)
        {
            Pages.Add(new OcrPage(path, pageIndex, dpi, area));
        }

        internal virtual IEnumerable<OcrPage> GetPages() => Pages;

        public void Dispose()
        {
        }
    }

    public class OcrPdfInput : OcrInput
    {
        private readonly string _file;

        public OcrPdfInput(string file, PdfContents pdfContents = PdfContents.TextAndImages)
        {
            _file = file;
        }

        internal override IEnumerable<OcrPage> GetPages()
        {
            int count;
            lock (DocLib.Instance)
            {
                using var reader = DocLib.Instance.GetDocReader(_file, new PageDimensions(1));
                count = reader.GetPageCount();
            }

            for (int i = 0; i < count; i++)
                yield return new OcrPage(_file, i, TargetDPI, null);
        }
    }

    internal class OcrPage
    {
        public OcrPage(string path, int index, int dpi, IronSoftware.Drawing.Rectangle area)
        {
            Path = path;
            Index = index;
            Dpi = dpi;
            Area = area;
        }

        public string Path { get; }

        public int Index { get; }

        public int Dpi { get; }

        public IronSoftware.Drawing.Rectangle Area { get; }

        /// <summary>
        /// Renders the page on white and writes it as a binary PPM, which tesseract reads.
        /// </summary>
        public void WriteImage(string imageFile)
        {
            byte[] bgra;
            int width, height;
            lock (DocLib.Instance)
            {
                using var reader = DocLib.Instance.GetDocReader(Path, new PageDimensions(Dpi / 72.0));
                using var page = reader.GetPageReader(Index);
                width = page.GetPageWidth();
                height = page.GetPageHeight();
                bgra = page.GetImage();
            }

            int left = 0, top = 0, right = width, bottom = height;
            if (Area != null)
            {
                left = Math.Clamp(Area.X, 0, width);
                top = Math.Clamp(Area.Y, 0, height);
                right = Math.Clamp(Area.X + Area.Width, left, width);
                bottom = Math.Clamp(Area.Y + Area.Height, top, height);
            }

            int w = Math.Max(right - left, 1), h = Math.Max(bottom - top, 1);
            var header = Encoding.ASCII.GetBytes($"P6\n{w} {h}\n255\n");
            var rgb = new byte[header.Length + w * h * 3];
            Array.Fill(rgb, (byte)255, header.Length, w * h * 3);
            header.CopyTo(rgb, 0);
            for (int y = top; y < bottom; y++)
            {
                for (int x = left; x < right; x++)
                {
                    int s = (y * width + x) * 4, d = header.Length + ((y - top) * w + (x - left)) * 3;
                    int alpha = bgra[s + 3];
                    for (int c = 0; c < 3; c++)
                        rgb[d + c] = (byte)((bgra[s + 2 - c] * alpha + 255 * (255 - alpha)) / 255);
                }
            }

            File.WriteAllBytes(imageFile, rgb);
        }
    }
}
