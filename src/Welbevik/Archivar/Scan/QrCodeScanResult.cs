using System.Collections.Generic;
using System.Drawing;

namespace Welbevik.Archivar.Scan
{
    /// <summary>
    /// A decoded QR code; for a Swiss QR-bill the fields of the payment part.
    /// </summary>
    public class QrCodeScanResult
    {
        public string FullData { get; set; }

        public bool IsSwissQRInvoice { get; set; }

        public string QrIban { get; set; }

        public string CreditorName { get; set; }

        public string Amount { get; set; }

        public string AmountDisplay => Amount;

        public string Currency { get; set; }

        public string Reference { get; set; }

        public string ReferenceType { get; set; }

        /// <summary>
        /// Corners of a code that is no QR-bill, in page pixels.
        /// </summary>
        public List<PointF> Points { get; } = new List<PointF>();

        public override string ToString()
        {
            return IsSwissQRInvoice ? $"{CreditorName} {Currency} {AmountDisplay} {Reference}".Trim() : FullData;
        }
    }
}
