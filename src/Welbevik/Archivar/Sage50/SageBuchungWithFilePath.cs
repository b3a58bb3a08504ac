/*
 * Row model holding the same fields as SageBuchung, plus a nullable amount still to pay (Saldo)
 * and a Hyperlink to the document file. DisplayName gives the German captions, and
 * ApprovalExcelComment is marked Bindable(No).
 */
using System;
using System.ComponentModel;

namespace Welbevik.Archivar.Sage50
{
    public class SageBuchungWithFilePath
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

        [DisplayName("zu zahlen")]
        public decimal? Saldo { get; set; }

        [DisplayName("Beleg")]
        public Hyperlink FilePath { get; set; }

        [Bindable(BindableSupport.No)]
        public string ApprovalExcelComment { get; set; }
    }
}
