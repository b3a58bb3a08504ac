using System.Drawing;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Scan
{
    /// <summary>
    /// Recognises the text inside an area (PDF points) of one page.
    /// </summary>
    public interface ITextScanEngine
    {
        Task<TextScanResult> ScanAsync(string documentPath, int pageIndex, Rectangle rectangle);
    }
}
