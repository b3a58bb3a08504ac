using Welbevik.Archivar.Accounting;
using System;

namespace Welbevik.Archivar.Sage50.InfoniqaDb
{
    /// <summary>
    /// One posting whose voucher has no filed PDF. Not selected by the queries, Type follows
    /// from Origin as the login type: origin 0 Fibu, 1 Debitoren, 2 Kreditoren, 3 others.
    /// </summary>
    public class InfoniqaNotCompletedBuchung
    {
        public int DocumentNr { get; set; }
        public string InvoiceNr { get; set; }
        public DateTime? InvoiceDate { get; set; }
        public decimal? Amount { get; set; }
        public decimal? FwAmount { get; set; }
        public string Currency { get; set; }
        public string BuchungText { get; set; }
        public int? ZahlungslaufNr { get; set; }
        public int Origin { get; set; }
        public int Index { get; set; }
        public int Typ { get; set; }
        public string Vendor { get; set; }
        public SageBuchungType Type => (SageBuchungType)(Origin + 1);
    }
}
