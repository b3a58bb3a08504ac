/*
 * Runs the injected QR engine's synchronous Scan on a thread-pool thread so the caller is not
 * blocked; ConfigureAwait(false) lets the continuation resume without returning to the caller's
 * synchronization context.
 */
using Welbevik.Archivar.Scan;
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Services
{
    public class QrScanService : IQrScanService
    {
        private readonly IQrCodeScanEngine _qrCodeScanEngine;

        public QrScanService(IQrCodeScanEngine qrCodeScanEngine)
        {
            _qrCodeScanEngine = qrCodeScanEngine ?? throw new ArgumentNullException();
        }

        public async Task<QrCodeScanResult> Scan(Bitmap bitmap, int pageIndex, string filename)
        {
            return await Task.Run(() => _qrCodeScanEngine.Scan(bitmap, pageIndex, filename)).ConfigureAwait(false);
        }
    }
}
