// Stands in for Syncfusion.ExcelToPdfConverter. No served package converts workbooks to PDF: PDFsharp draws
// the used range of each sheet as a table on one A4 page, scaled down to fit, with the cells' text, number
// format, font size, weight and alignment. Where the machine has no fonts, the fonts PDFsharp ships are used.
using System;
using System.Linq;
using ClosedXML.Excel;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using Syncfusion.Pdf;
using Syncfusion.XlsIO;

namespace Syncfusion.ExcelToPdfConverter
{
    public enum GridLinesDisplayStyle
    {
        Auto
    }

    public enum LayoutOptions
    {
        FitSheetOnOnePage
    }

    public class ExcelToPdfConverterSettings
    {
        public GridLinesDisplayStyle DisplayGridLines { get; set; }

        public LayoutOptions LayoutOptions { get; set; }
    }

    public class ExcelToPdfConverter
    {
        private const double Margin = 36;
        private const double PointsPerCharacter = 5.25;
        private readonly XLWorkbook _book;

        public ExcelToPdfConverter(IWorkbook workbook)
        {
            _book = ((Workbook)workbook).Book;
        }

        /// <summary>
        /// The settings are not read: no grid lines are drawn and every sheet is shrunk onto one
        /// page, whereas Syncfusion applies the grid line and layout options it is given.
        /// </summary>
        public PdfDocument Convert(ExcelToPdfConverterSettings settings)
        {
            GlobalFontSettings.FallbackFontResolver ??= new ShippedFontResolver();
            var document = new PdfDocument();
            foreach (var sheet in _book.Worksheets)
            {
                var page = document.Pages.Add();
                var used = sheet.RangeUsed();
                if (used == null)
                {
                    continue;
                }
                var firstColumn = used.FirstColumn().ColumnNumber();
                var firstRow = used.FirstRow().RowNumber();
                var columnX = new double[used.ColumnCount() + 1];
                for (int c = 0; c < used.ColumnCount(); c++)
                {
                    columnX[c + 1] = columnX[c] + sheet.Column(firstColumn + c).Width * PointsPerCharacter;
                }
                var rowY = new double[used.RowCount() + 1];
                for (int r = 0; r < used.RowCount(); r++)
                {
                    rowY[r + 1] = rowY[r] + sheet.Row(firstRow + r).Height;
                }
                var size = page.Size;
                var scale = Math.Min(1, Math.Min((size.Width - 2 * Margin) / columnX.Last(), (size.Height - 2 * Margin) / rowY.Last()));

                using (var graphics = XGraphics.FromPdfPage(page.Page))
                {
                    graphics.TranslateTransform(Margin, Margin);
                    graphics.ScaleTransform(scale);
                    foreach (var cell in used.CellsUsed(c => !c.Value.IsBlank))
                    {
                        var column = cell.Address.ColumnNumber - firstColumn;
                        var row = cell.Address.RowNumber - firstRow;
                        var merged = cell.MergedRange();
                        var lastColumn = merged == null ? column : Math.Min(merged.LastColumn().ColumnNumber() - firstColumn, columnX.Length - 2);
                        var style = (cell.Style.Font.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular) | (cell.Style.Font.Italic ? XFontStyleEx.Italic : XFontStyleEx.Regular);
                        var font = new XFont(cell.Style.Font.FontName, cell.Style.Font.FontSize, style);
                        var box = new XRect(columnX[column] + 2, rowY[row], columnX[lastColumn + 1] - columnX[column] - 4, rowY[row + 1] - rowY[row]);
                        // Only right alignment is kept, so centred cells are drawn left-aligned,
                        // and text is always black, whereas Syncfusion keeps each cell's alignment
                        // and font colour.
                        var format = cell.Style.Alignment.Horizontal == XLAlignmentHorizontalValues.Right ? XStringFormats.CenterRight : XStringFormats.CenterLeft;
                        graphics.DrawString(cell.GetFormattedString(), font, XBrushes.Black, box, format);
                    }
                }
            }
            return document;
        }

        /// <summary>Resolves every family to the Segoe WP fonts that come with PDFsharp.</summary>
        private class ShippedFontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                return new FontResolverInfo(bold ? "SegoeWPBold" : "SegoeWP", false, italic);
            }

            public byte[] GetFont(string faceName)
            {
                return faceName == "SegoeWPBold" ? PdfSharp.WPFonts.FontDataHelper.SegoeWPBold : PdfSharp.WPFonts.FontDataHelper.SegoeWP;
            }
        }
    }
}
