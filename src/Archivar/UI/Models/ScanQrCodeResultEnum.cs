/*
 * Result of a QR code scan: a code was read, or none found.
 */
namespace Archivar.UI.Models
{
    public enum ScanQrCodeResultEnum
    {
        Success,
        NoCodeFound
    }
}
