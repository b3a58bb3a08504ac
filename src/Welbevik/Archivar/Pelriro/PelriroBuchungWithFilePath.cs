/*
 * One row of a booking list that adds the open amount Saldo and a Hyperlink value for the voucher
 * file to the booking fields. The DisplayName attributes give the German column headers.
 * ApprovalExcelComment is marked not bindable, so data binding leaves it out.
 */
using System;
using System.ComponentModel;

namespace Welbevik.Archivar.Pelriro
{
    public class PelriroBuchungWithFilePath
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
        [DisplayName("Genehmigungsstatus")]
        public string ApprovalState { get; set; }
        [DisplayName("Beleg")]
        public Hyperlink FilePath { get; set; }
        [Bindable(BindableSupport.No)]
        public string ApprovalExcelComment { get; set; }
    }
}
