using System;

namespace Welbevik.Archivar.Sage50.InfoniqaDb
{
    /// <summary>
    /// One line of dbo.Buchung as the approval queries read it.
    /// </summary>
    public class InfoniqaBuchung
    {
        public int DocumentNr { get; set; }
        public string LastUserChanged { get; set; }
        public string InvoiceNr { get; set; }
        public DateTime InvoiceDate { get; set; }
        public decimal Amount { get; set; }
        public decimal FwAmount { get; set; }
        public string Currency { get; set; }
        public int Index { get; set; }
        public int Typ { get; set; }
    }
}
