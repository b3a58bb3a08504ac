/*
 * Holds the display fields of one invoice document. DisplayAmount prefers the foreign-currency
 * amount when it is positive, and AmountCurrency puts the currency code in front of that amount.
 */
using System;

namespace Welbevik.Archivar.Sage50
{
    public class InvoiceDocumentData
    {
        public int DocumentNr { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string InvoiceNr { get; set; }
        public string Vendor { get; set; }
        public decimal Amount { get; set; }
        public decimal FwAmount { get; set; }
        public decimal DisplayAmount
        {
            get
            {
                // For example, FwAmount 0 with Amount 150 yields 150. A negative FwAmount also
                // falls back to Amount.
                return (FwAmount > 0) ? FwAmount : Amount;
            }
        }
        public string Code { get; set; }

        // currency
        public string Currency { get; set; }
        public string AmountCurrency
        {
            get
            {
                // With Currency "EUR" and DisplayAmount 1234.5 this gives "EUR " followed by
                // 1234.50, with two decimals and grouping from the current culture. A blank
                // currency leaves only the number.
                return (!string.IsNullOrWhiteSpace(Currency))
                    ? Currency + " " + DisplayAmount.ToString("N2")
                    : DisplayAmount.ToString("N2");
            }
        }
    }
}
