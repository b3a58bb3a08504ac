// Stands in for Syncfusion.Pdf.Graphics (page templates, unit conversion) over PDFsharp 6.2.4.
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfGraphicsUnit
    {
        Pixel,
        Point,
        Millimeter
    }

    /// <summary>A page of a loaded file, to be drawn onto another page.</summary>
    public class PdfTemplate
    {
        internal PdfTemplate(byte[] source, int pageIndex)
        {
            Source = source;
            PageIndex = pageIndex;
        }

        internal byte[] Source { get; }

        internal int PageIndex { get; }
    }

    public class PdfGraphics
    {
        private readonly PdfPageBase _page;

        internal PdfGraphics(PdfPageBase page)
        {
            _page = page;
        }

        /// <summary>
        /// Gives the whole page size, as this stub has no page margins; Syncfusion gives the page
        /// size less the margins.
        /// </summary>
        public SizeF ClientSize => _page.Size;

        public void DrawPdfTemplate(PdfTemplate template, PointF location, SizeF size)
        {
            using (var form = XPdfForm.FromStream(new MemoryStream(template.Source)))
            using (var graphics = XGraphics.FromPdfPage(_page.Page, XGraphicsPdfPageOptions.Append))
            {
                form.PageIndex = template.PageIndex;
                graphics.DrawImage(form, location.X, location.Y, size.Width, size.Height);
            }
            _page.Owner?.Changed();
        }
    }

    /// <summary>Screen pixels are 1/96 inch, points 1/72 inch.</summary>
    public class PdfUnitConvertor
    {
        private static float PerInch(PdfGraphicsUnit unit)
        {
            switch (unit)
            {
                case PdfGraphicsUnit.Pixel:
                    return 96f;
                case PdfGraphicsUnit.Millimeter:
                    return 25.4f;
                default:
                    return 72f;
            }
        }

        public float ConvertUnits(float value, PdfGraphicsUnit from, PdfGraphicsUnit to)
        {
            return value / PerInch(from) * PerInch(to);
        }

        public float ConvertFromPixels(float value, PdfGraphicsUnit to)
        {
            return ConvertUnits(value, PdfGraphicsUnit.Pixel, to);
        }

        public PointF ConvertFromPixels(PointF point, PdfGraphicsUnit to)
        {
            return new PointF(ConvertFromPixels(point.X, to), ConvertFromPixels(point.Y, to));
        }
    }
}
