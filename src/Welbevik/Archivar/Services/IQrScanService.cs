using Welbevik.Archivar.Scan;
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Services
{
    /// <summary>
    /// Finds QR codes on one rendered page of a document.
    /// </summary>
    public interface IQrScanService
    {
        /// <summary>
        /// Scannt die übergebene Datei nach QR-Codes
        /// </summary>
        /// <param name="bitmap">Belegdatei</param>
        /// <param name="pageIndex">Seitenindex</param>
        /// <param name="filename">AMR-Dateiname</param>
        Task<QrCodeScanResult> Scan(Bitmap bitmap, Int32 pageIndex, String filename);
    }
}
