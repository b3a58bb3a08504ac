using Welbevik.Archivar.Accounting;
using System.Collections.Generic;

namespace Welbevik.Archivar.Pelriro
{
    /// <summary>
    /// What the export of unfinished bookings writes: one sheet per booking type, into ExportFilePath
    /// (.xlsx or .pdf).
    /// </summary>
    public class ExportNotCompletedInvoicesOptions
    {
        public string ExportFilePath { get; set; }

        public List<PelriroBuchungType> ExportBuchungTypes { get; set; } = new List<PelriroBuchungType>();

        public PelriroFilingPath FilingPath { get; set; }

        /// <summary>
        /// The sheet title of a booking type; it also names the sheet.
        /// </summary>
        public string GetExportBuchungTitleFromType(PelriroBuchungType type)
        {
            switch (type)
            {
                case PelriroBuchungType.Kreditors:
                    return "Kreditoren";
                case PelriroBuchungType.Debitors:
                    return "Debitoren";
                case PelriroBuchungType.Fibu:
                    return "Fibu";
                case PelriroBuchungType.Anlagen:
                    return "Anlagen";
                default:
                    return "Andere";
            }
        }
    }
}
