using System.Drawing;

namespace Welbevik.Archivar.Scan
{
    /// <summary>
    /// Reads a QR code, preferably a Swiss QR-bill, from a rendered page.
    /// </summary>
    public interface IQrCodeScanEngine
    {
        QrCodeScanResult Scan(Bitmap bitmap, int pageIndex, string filename);
    }
}
