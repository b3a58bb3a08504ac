using System.Collections.Generic;

namespace Welbevik.Archivar.Scan
{
    /// <summary>
    /// Lets the user pick one of several codes found on a page; null when none is picked.
    /// </summary>
    public interface IQrCodeSelector
    {
        QrCodeScanResult QrCodeSelection(List<QrCodeScanResult> result);
    }
}
