/*
 * Row model for one posting that still lacks a stored document, as KreditorsObj produces it.
 * DisplayName supplies the German column captions, and Type is marked Bindable(No).
 */
using System;
using System.ComponentModel;

namespace Welbevik.Archivar.Sage50
{
    public class SageBuchung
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

        [Bindable(BindableSupport.No)]
        public SageBuchungType Type { get; set; }
    }
}
