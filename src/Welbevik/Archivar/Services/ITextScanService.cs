/*
 * Declares asynchronous text recognition of one rectangular area on a document page.
 */
using System.Drawing;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Services
{
    public interface ITextScanService
    {
        Task<string> ScanAsync(string documentPath, int pageIndex, Rectangle area, DataField dataField);
    }
}
