using System;

namespace Welbevik.Archivar.Accounting
{
    /// <summary>
    /// Invoice data of a booked document, read from the accounting system for the approval dialog,
    /// the e-mail templates and the automatic export.
    /// </summary>
    public class InvoiceDocumentInformation
    {
        public int DocumentNr { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string InvoiceNr { get; set; }
        public string Vendor { get; set; }
        public decimal Amount { get; set; }
        public string Code { get; set; }
        public string Currency { get; set; }
    }
}
