// Stands in for Syncfusion.XlsIO over ClosedXML. Named cell styles are kept by the stand-in and applied to
// the cells they are set on. ClosedXML has no threaded comments: AddThreadedComment writes a cell note.
// Rows and Columns count from the used range, as in XlsIO.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion
    {
        Excel2016
    }

    public enum ExcelHAlign
    {
        HAlignLeft,
        HAlignRight
    }

    public enum ExcelVAlign
    {
        VAlignTop,
        VAlignCenter
    }

    public enum ExcelKnownColors
    {
        Black
    }

    /// <summary>A link that ImportData writes as a hyperlink cell.</summary>
    public class Hyperlink
    {
        public Hyperlink(string address, string textToDisplay)
        {
            Address = address;
            TextToDisplay = textToDisplay;
        }

        public string Address { get; }

        public string TextToDisplay { get; }
    }

    public class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new Application();

        /// <summary>
        /// Releases nothing in this stub and leaves the ClosedXML workbooks undisposed, whereas
        /// XlsIO's engine closes and disposes its workbooks.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public interface IApplication
    {
        ExcelVersion DefaultVersion { get; set; }

        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Create(int worksheetCount);
    }

    public interface IWorkbook
    {
        IStyles Styles { get; }

        IWorksheets Worksheets { get; }

        void SaveAs(string fileName);
    }

    public interface IStyles
    {
        IStyle this[string name] { get; }

        IStyle Add(string name);
    }

    public interface IStyle
    {
        IFont Font { get; }

        ExcelHAlign HorizontalAlignment { get; set; }

        ExcelVAlign VerticalAlignment { get; set; }
    }

    public interface IFont
    {
        ExcelKnownColors Color { get; set; }

        double Size { get; set; }

        bool Bold { get; set; }

        bool Italic { get; set; }
    }

    public interface IWorksheets
    {
        IWorksheet this[int index] { get; }
    }

    public interface IWorksheet
    {
        string Name { get; set; }

        IRange this[string address] { get; }

        IRange[] Rows { get; }

        IRange[] Columns { get; }

        IRange UsedRange { get; }

        IPageSetup PageSetup { get; }

        int ImportData(IEnumerable data, int firstRow, int firstColumn, bool includeHeader);
    }

    public interface IRange
    {
        string Text { get; set; }

        string Value { get; }

        IStyle CellStyle { set; }

        IRange[] Cells { get; }

        ExcelHAlign HorizontalAlignment { set; }

        string NumberFormat { set; }

        int IndentLevel { set; }

        void Merge();

        void AutofitColumns();

        void AddThreadedComment(string text);
    }

    public interface IPageSetup
    {
        string CenterFooter { set; }

        string RightFooter { set; }

        int FitToPagesTall { set; }
    }

    internal class Application : IApplication, IWorkbooks
    {
        /// <summary>
        /// Stored but never read in this stub: SaveAs writes ClosedXML's .xlsx format whatever
        /// version is set, whereas XlsIO uses the version for the file format.
        /// </summary>
        public ExcelVersion DefaultVersion { get; set; }

        public IWorkbooks Workbooks => this;

        public IWorkbook Create(int worksheetCount) => new Workbook(worksheetCount);
    }

    internal class Workbook : IWorkbook, IStyles, IWorksheets
    {
        private readonly Dictionary<string, IStyle> _styles = new Dictionary<string, IStyle>();

        public Workbook(int worksheetCount)
        {
            for (int i = 1; i <= worksheetCount; i++)
            {
                Book.Worksheets.Add("Sheet" + i);
            }
        }

        internal XLWorkbook Book { get; } = new XLWorkbook();

        public IStyles Styles => this;

        public IWorksheets Worksheets => this;

        /// <summary>
        /// Only styles created with Add are known here, so a built-in name such as Normal throws
        /// KeyNotFoundException, whereas XlsIO's collection also holds the built-in styles.
        /// </summary>
        public IStyle this[string name] => _styles[name];

        public IWorksheet this[int index] => new Worksheet(Book.Worksheet(index + 1));

        public IStyle Add(string name)
        {
            _styles.Add(name, new Style());
            return _styles[name];
        }

        public void SaveAs(string fileName) => Book.SaveAs(fileName);
    }

    internal class Style : IStyle, IFont
    {
        public IFont Font => this;

        public ExcelHAlign HorizontalAlignment { get; set; }

        public ExcelVAlign VerticalAlignment { get; set; }

        public ExcelKnownColors Color { get; set; }

        public double Size { get; set; } = 11;

        public bool Bold { get; set; }

        public bool Italic { get; set; }

        internal void ApplyTo(IXLStyle style)
        {
            style.Font.FontColor = XLColor.Black;
            style.Font.FontSize = Size;
            style.Font.Bold = Bold;
            style.Font.Italic = Italic;
            style.Alignment.Horizontal = HorizontalAlignment == ExcelHAlign.HAlignRight ? XLAlignmentHorizontalValues.Right : XLAlignmentHorizontalValues.Left;
            style.Alignment.Vertical = VerticalAlignment == ExcelVAlign.VAlignTop ? XLAlignmentVerticalValues.Top : XLAlignmentVerticalValues.Center;
        }
    }

    internal class Worksheet : IWorksheet, IPageSetup
    {
        private readonly IXLWorksheet _sheet;

        public Worksheet(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        public string Name { get => _sheet.Name; set => _sheet.Name = value; }

        public IRange this[string address] => new Range(_sheet.Range(address));

        public IRange[] Rows => _sheet.RangeUsed()?.Rows().Select(r => new Range(r.AsRange())).ToArray<IRange>() ?? new IRange[0];

        public IRange[] Columns => _sheet.RangeUsed()?.Columns().Select(c => new Range(c.AsRange())).ToArray<IRange>() ?? new IRange[0];

        public IRange UsedRange => new Range(_sheet.RangeUsed() ?? _sheet.Range("A1"));

        public IPageSetup PageSetup => this;

        /// <summary>
        /// Each set of CenterFooter or RightFooter appends text to that footer section in this stub
        /// instead of replacing it as XlsIO does.
        /// </summary>
        public string CenterFooter { set => _sheet.PageSetup.Footer.Center.AddText(value); }

        public string RightFooter { set => _sheet.PageSetup.Footer.Right.AddText(value); }

        public int FitToPagesTall { set => _sheet.PageSetup.PagesTall = value; }

        /// <summary>
        /// Writes one row per item from firstRow (after a header row of DisplayName texts), one column
        /// per property that is not marked [Bindable(No)]; returns the number of items written.
        /// </summary>
        public int ImportData(IEnumerable data, int firstRow, int firstColumn, bool includeHeader)
        {
            var items = data.Cast<object>().ToList();
            var type = data.GetType().GetInterfaces().Concat(new[] { data.GetType() })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0]
                ?? items.FirstOrDefault()?.GetType() ?? typeof(object);
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<BindableAttribute>()?.Bindable != false).ToList();
            var row = firstRow;
            if (includeHeader)
            {
                for (int c = 0; c < properties.Count; c++)
                {
                    _sheet.Cell(row, firstColumn + c).Value = properties[c].GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? properties[c].Name;
                }
                row++;
            }
            foreach (var item in items)
            {
                for (int c = 0; c < properties.Count; c++)
                {
                    var cell = _sheet.Cell(row, firstColumn + c);
                    var value = properties[c].GetValue(item);
                    if (value is Hyperlink link)
                    {
                        cell.Value = link.TextToDisplay ?? link.Address;
                        cell.SetHyperlink(new XLHyperlink(link.Address));
                    }
                    else
                    {
                        cell.Value = XLCellValue.FromObject(value);
                    }
                }
                row++;
            }
            return items.Count;
        }
    }

    internal class Range : IRange
    {
        private readonly IXLRange _range;

        public Range(IXLRange range)
        {
            _range = range;
        }

        /// <summary>
        /// The setter writes only the range's first cell in this stub, whereas XlsIO sets every
        /// cell of the range.
        /// </summary>
        public string Text { get => _range.FirstCell().GetString(); set => _range.FirstCell().Value = value; }

        public string Value => _range.FirstCell().GetString();

        /// <summary>
        /// The named style's values are copied onto the cells at the moment it is set here, so
        /// later changes to that style don't reach them, whereas in XlsIO cells keep following the
        /// named style.
        /// </summary>
        public IStyle CellStyle { set => ((Style)value).ApplyTo(_range.Style); }

        public IRange[] Cells => _range.Cells().Select(c => new Range(c.AsRange())).ToArray<IRange>();

        public ExcelHAlign HorizontalAlignment { set => _range.Style.Alignment.Horizontal = value == ExcelHAlign.HAlignRight ? XLAlignmentHorizontalValues.Right : XLAlignmentHorizontalValues.Left; }

        public string NumberFormat { set => _range.Style.NumberFormat.Format = value; }

        public int IndentLevel { set => _range.Style.Alignment.Indent = value; }

        public void Merge() => _range.Merge();

        public void AutofitColumns()
        {
            _range.Worksheet.Columns(_range.FirstColumn().ColumnNumber(), _range.LastColumn().ColumnNumber())
                .AdjustToContents(_range.FirstRow().RowNumber(), _range.LastRow().RowNumber());
        }

        public void AddThreadedComment(string text) => _range.FirstCell().CreateComment().AddText(text);
    }
}
