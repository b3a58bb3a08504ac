using Welbevik.Archivar.Accounting;

namespace Welbevik.Archivar.Pelriro
{
    /// <summary>
    /// What the export of a payment run writes: one sheet titled DisplayTitle, into ExportFilePath
    /// (.xlsx or .pdf).
    /// </summary>
    public class ExportPaymentRunInvoicesOptions
    {
        public string ExportFilePath { get; set; }

        public string DisplayTitle { get; set; }

        public PelriroFilingPath FilingPath { get; set; }
    }
}
