using System;

namespace velriRel.Entities
{
    /// <summary>
    /// Zahlungsstatus der Rechnungen.
    /// Einzelner Rechnungszustände sind nicht in der Datenbank, sondern werden auf Basise der erweiterte Forderung berechnet.
    /// </summary>
    [Serializable]
    public enum InvoicePaymentState
    {
        /// <summary>
        /// Zahlungsstatus ist unbekannt
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Zahlungsstatus der Rechnung ist 'Nicht gebucht'
        /// </summary>
        NotBooked = 1,
        /// <summary>
        /// Zahlungsstatus der Rechnung ist 'Gebucht'
        /// </summary>
        Booked = 2,
        /// <summary>
        /// Zahlungsstatus der Rechnung ist 'Bezahlt'
        /// </summary>
        Paid = 3,
        /// <summary>
        /// Zahlungsstatus der Rechnung ist 'Abgebucht'
        /// </summary>
        Canceled = 4,
        /// <summary>
        /// Zahlungsstatus der Rechnung ist 'Teilweise Bezahlt'
        /// </summary>
        NotCompletlyPaid = 5
    }
}
