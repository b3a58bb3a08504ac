/*
 * Writes invoice lists to an Excel or PDF file, choosing the format from the export path's
 * extension. Each public export method checks the extension, builds a workbook inside a
 * short-lived ExcelEngine, then either saves it as .xlsx or hands it to ExportAsPdf for
 * conversion. The not-completed export makes one worksheet per requested type through
 * CreateExcelWorksheet, while the payment-run export lays out a single sheet itself. Both layouts
 * depend on DefineWorkbookStyle having registered three named styles first. Both also place the
 * imported data from row 5, below a three-line page header.
 */
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Pelriro;
using Syncfusion.ExcelToPdfConverter;
using Syncfusion.Pdf;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Welbevik.Archivar.Ext.Syncfusion
{
    public static class SyncfusionDataExport
    {
        /// <summary>
        /// Returns false without touching the file system when the extension is neither .pdf nor
        /// .xlsx; otherwise writes the file and returns true. Exceptions from building or saving
        /// are not caught here and reach the caller.
        /// </summary>
        public static bool ExportNotCompletedInvoices(ExportNotCompletedInvoicesOptions options, List<PelriroBuchung> invoices)
        {
            // Lower-casing lets "Report.PDF" count as PDF; a path with no extension gives an empty
            // string and falls through to the false result.
            var extension = Path.GetExtension(options.ExportFilePath).ToLower();
            var isPdf = extension == ".pdf";
            var isXlsx = extension == ".xlsx";

            if (!isPdf && !isXlsx)
            {
                return false;
            }

            // The workbook belongs to this engine, so it must be saved or converted before the
            // using block disposes the engine.
            using (ExcelEngine excelEngine = new ExcelEngine())
            {
                var workbook = GetNotCompletedInvoicesExcelWorkbook(options, invoices, excelEngine);

                if (isPdf)
                {
                    ExportAsPdf(workbook, options.ExportFilePath);
                }
                else if (isXlsx)
                {
                    workbook.SaveAs(options.ExportFilePath);
                }
            }

            return true;
        }
        /// <summary>
        /// Same flow as ExportNotCompletedInvoices, but the workbook holds a single payment-run
        /// sheet whose rows can carry approval comments.
        /// </summary>
        public static bool ExportPaymentRunInvoices(ExportPaymentRunInvoicesOptions options, List<PelriroBuchungWithFilePath> invoices)
        {
            var extension = Path.GetExtension(options.ExportFilePath).ToLower();
            var isPdf = extension == ".pdf";
            var isXlsx = extension == ".xlsx";

            if (!isPdf && !isXlsx)
            {
                return false;
            }

            using (ExcelEngine excelEngine = new ExcelEngine())
            {
                var workbook = GetPaymentRunWorkbook(options, invoices, excelEngine);

                if (isPdf)
                {
                    ExportAsPdf(workbook, options.ExportFilePath);
                }
                else if (isXlsx)
                {
                    workbook.SaveAs(options.ExportFilePath);
                }
            }

            return true;
        }
        private static void ExportAsPdf(IWorkbook workbook, string exportFilePath)
        {
            ExcelToPdfConverterSettings pdfSettings = new ExcelToPdfConverterSettings();
            pdfSettings.DisplayGridLines = GridLinesDisplayStyle.Auto;
            // Each worksheet is scaled to fit on one PDF page, so a long sheet is shrunk rather
            // than spread over several pages.
            pdfSettings.LayoutOptions = LayoutOptions.FitSheetOnOnePage;
            ExcelToPdfConverter pdfConverter = new ExcelToPdfConverter(workbook);
            PdfDocument pdfDocument = pdfConverter.Convert(pdfSettings);

            pdfDocument.Save(exportFilePath);
            // Close(true) releases the document once it has been written, so Save must come first.
            pdfDocument.Close(true);
        }
        private static IWorkbook GetNotCompletedInvoicesExcelWorkbook(ExportNotCompletedInvoicesOptions options, List<PelriroBuchung> invoices, ExcelEngine excelEngine)
        {
            var application = excelEngine.Excel;
            application.DefaultVersion = ExcelVersion.Excel2016;

            // One sheet is created per requested type up front, so the running index passed to
            // CreateExcelWorksheet addresses an existing sheet, in the same order as
            // ExportBuchungTypes.
            IWorkbook workbook = application.Workbooks.Create(options.ExportBuchungTypes.Count);
            // Styles must be registered before any sheet looks them up by name.
            DefineWorkbookStyle(workbook);

            var index = 0;

            foreach (var typeItem in options.ExportBuchungTypes)
            {
                // Rows are filtered to the current type and sorted numerically by document number,
                // so "10" comes after "9", unlike a string sort. Every DocumentNr must parse as an
                // int, or int.Parse throws while the sheet enumerates the rows.
                CreateExcelWorksheet(
                    options.GetExportBuchungTitleFromType(typeItem),
                    workbook,
                    index,
                    options.FilingPath,
                    invoices.Where(i => i.Type == typeItem).OrderBy(k => int.Parse(k.DocumentNr)));

                index++;
            }

            return workbook;
        }
        /// <summary>
        /// Builds one sheet titled options.DisplayTitle with data from row 5, laid out like
        /// CreateExcelWorksheet but spanning wider header ranges and adding per-row threaded
        /// comments.
        /// </summary>
        private static IWorkbook GetPaymentRunWorkbook(ExportPaymentRunInvoicesOptions options, List<PelriroBuchungWithFilePath> invoices, ExcelEngine excelEngine)
        {
            var application = excelEngine.Excel;
            application.DefaultVersion = ExcelVersion.Excel2016;

            IWorkbook workbook = application.Workbooks.Create(1);
            DefineWorkbookStyle(workbook);

            IWorksheet worksheet = workbook.Worksheets[0];
            worksheet.Name = options.DisplayTitle;
            // ImportData writes the property names as a header row at row 5, column 1, with the
            // invoices below it. The count it returns decides whether the column formatting
            // further down is applied.
            int rowCount = worksheet.ImportData(invoices, 5, 1, true);

            // Walks Rows from index 1 in step with the invoice list, and attaches the invoice's
            // approval text as a threaded comment only where that row's first cell equals the
            // invoice's document number.
            var index = 1;
            foreach (var invoice in invoices)
            {
                var row = worksheet.Rows[index];
                if (row.Cells[0].Value == invoice.DocumentNr)
                {
                    row.AddThreadedComment(invoice.ApprovalExcelComment);
                }

                index++;
            }

            // These names must match those registered in DefineWorkbookStyle.
            IStyle pageHeaderStyle = workbook.Styles["PageHeaderStyle"];
            IStyle pageHeader2Style = workbook.Styles["PageHeader2Style"];
            IStyle tableHeaderStyle = workbook.Styles["TableHeaderStyle"];

            // page header
            worksheet["A1"].Text = options.DisplayTitle;
            worksheet["A1"].CellStyle = pageHeaderStyle;
            worksheet["A2"].Text = "Ablagepfad: " + options.FilingPath.MandantFilingPath;
            worksheet["A2"].CellStyle = pageHeader2Style;
            worksheet["A3"].Text = "Ablagepfad für vertrauliche Dokumente: " + options.FilingPath.PrivateMandantFilingPath;
            worksheet["A3"].CellStyle = pageHeader2Style;
            // Columns are auto-fitted on the header cells before merging, and row 4 is merged as
            // an empty spacer between the header and the table.
            worksheet["A1:G3"].AutofitColumns();
            worksheet["A1:G1"].Merge();
            worksheet["A2:G2"].Merge();
            worksheet["A3:G3"].Merge();

            // merge header row
            worksheet["A4:G4"].Merge();

            // define table headers
            worksheet["A5:I5"].CellStyle = tableHeaderStyle;

            // Column index 6 is right-aligned with two decimals and a thousands separator whether
            // or not any rows were imported, so 1234.5 shows as 1,234.50.
            worksheet.Columns[6].HorizontalAlignment = ExcelHAlign.HAlignRight;
            worksheet.Columns[6].NumberFormat = "#,##0.00";
            worksheet.Columns[8].IndentLevel = 1;

            // The formatting of column indices 3 to 5 is applied only when ImportData reported
            // rows.
            if (rowCount > 0)
            {
                // format with recordset 
                worksheet.Columns[3].HorizontalAlignment = ExcelHAlign.HAlignRight;
                worksheet.Columns[4].HorizontalAlignment = ExcelHAlign.HAlignRight;
                worksheet.Columns[5].HorizontalAlignment = ExcelHAlign.HAlignRight;
                worksheet.Columns[5].NumberFormat = "#,##0.00";
            }

            // header and footer
            worksheet.PageSetup.CenterFooter = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
            // The footer shows the export time as day.month.year hours:minutes in the centre, and
            // "Seite current/total" on the right through Excel's &P and &N page codes.
            worksheet.PageSetup.RightFooter = "Seite &P/&N";
            // Zero leaves the number of pages tall unrestricted in the fit-to-page setup.
            worksheet.PageSetup.FitToPagesTall = 0;

            // adjust the columns width
            worksheet.UsedRange.AutofitColumns();

            // The returned workbook still belongs to excelEngine and is only usable until the
            // caller disposes that engine.
            return workbook;
        }
        private static void DefineWorkbookStyle(IWorkbook workbook)
        {
            // Registers the three named styles that both sheet builders read back by name: an 18
            // pt bold title, 9 pt italic filing-path lines and 11 pt bold table headers.
            IStyle pageHeaderStyle = workbook.Styles.Add("PageHeaderStyle");
            IStyle pageHeader2Style = workbook.Styles.Add("PageHeader2Style");
            IStyle tableHeaderStyle = workbook.Styles.Add("TableHeaderStyle");

            // define page header style
            pageHeaderStyle.Font.Color = ExcelKnownColors.Black;
            pageHeaderStyle.Font.Size = 18;
            pageHeaderStyle.Font.Bold = true;
            pageHeaderStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
            pageHeaderStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;

            //// define page header style
            pageHeader2Style.Font.Color = ExcelKnownColors.Black;
            pageHeader2Style.Font.Size = 9;
            pageHeader2Style.Font.Italic = true;
            pageHeader2Style.HorizontalAlignment = ExcelHAlign.HAlignLeft;
            pageHeader2Style.VerticalAlignment = ExcelVAlign.VAlignTop;

            //define tabel header style
            tableHeaderStyle.Font.Color = ExcelKnownColors.Black;
            tableHeaderStyle.Font.Bold = true;
            tableHeaderStyle.Font.Size = 11;
            tableHeaderStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
            tableHeaderStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;
        }

        /// <summary>
        /// Fills one pre-created sheet: it imports the rows at row 5, writes the title with the
        /// imported count and both filing paths above them, styles the header row and sets the
        /// footers.
        /// </summary>
        private static void CreateExcelWorksheet<T>(string title, IWorkbook workbook, int index, PelriroFilingPath filingPath, IEnumerable<T> invoices, bool isPaymentRun = false)
        {
            IWorksheet worksheet = workbook.Worksheets[index];
            worksheet.Name = title;
            int rowCount = worksheet.ImportData(invoices, 5, 1, true);

            IStyle pageHeaderStyle = workbook.Styles["PageHeaderStyle"];
            IStyle pageHeader2Style = workbook.Styles["PageHeader2Style"];
            IStyle tableHeaderStyle = workbook.Styles["TableHeaderStyle"];

            // page header
            worksheet["A1"].Text = title + " (" + rowCount.ToString() + ")";
            // The title carries the number ImportData returned, so a title "X" with a returned
            // count of 12 reads "X (12)".
            worksheet["A1"].CellStyle = pageHeaderStyle;
            worksheet["A2"].Text = "Ablagepfad: " + filingPath.MandantFilingPath;
            worksheet["A2"].CellStyle = pageHeader2Style;
            worksheet["A3"].Text = "Ablagepfad für vertrauliche Dokumente: " + filingPath.PrivateMandantFilingPath;
            worksheet["A3"].CellStyle = pageHeader2Style;
            // The header here spans columns A to F, one column narrower than on the payment-run
            // sheet.
            worksheet["A1:F3"].AutofitColumns();
            worksheet["A1:F1"].Merge();
            worksheet["A2:F2"].Merge();
            worksheet["A3:F3"].Merge();

            // merge header row
            worksheet["A4:F4"].Merge();

            // define table headers
            worksheet["A5:G5"].CellStyle = tableHeaderStyle;

            // Without imported rows, these columns keep their default alignment and number format.
            if (rowCount > 0)
            {
                // format with recordset 
                worksheet.Columns[3].HorizontalAlignment = ExcelHAlign.HAlignRight;
                worksheet.Columns[4].HorizontalAlignment = ExcelHAlign.HAlignRight;
                worksheet.Columns[5].HorizontalAlignment = ExcelHAlign.HAlignRight;
                worksheet.Columns[5].NumberFormat = "#,##0.00";
            }

            // header and footer
            worksheet.PageSetup.CenterFooter = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
            worksheet.PageSetup.RightFooter = "Seite &P/&N";
            worksheet.PageSetup.FitToPagesTall = 0;

            // adjust the columns width
            worksheet.UsedRange.AutofitColumns();
        }
    }
}
