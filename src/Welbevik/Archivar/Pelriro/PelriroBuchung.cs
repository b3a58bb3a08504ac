/*
 * One row of the list of bookings that lack a document. The DisplayName attributes supply the
 * German column headers. Type is marked not bindable and keeps the ledger the booking came from,
 * and DocumentNr holds the booking's DocId as text.
 */
using Welbevik.Archivar.Accounting;
using System;
using System.ComponentModel;

namespace Welbevik.Archivar.Pelriro
{
    public class PelriroBuchung
    {
        [DisplayName("Beleg-Nr")]
        public string DocumentNr { get; set; }
        [DisplayName("OP/Rechnungs-Nr")]
        public string InvoiceNr { get; set; }
        [DisplayName("Rechnungssteller")]
        public string Vendor { get; set; }
        [DisplayName("Gebucht am")]
        public DateTime? InvoiceDate { get; set; }
        [DisplayName("Währung")]
        public string Currency { get; set; }
        [DisplayName("Betrag")]
        public decimal Amount { get; set; }
        [DisplayName("Genehmigungsstatus")]
        public string ApprovalState { get; set; }
        [Bindable(BindableSupport.No)]
        public PelriroBuchungType Type { get; set; }
    }
}
