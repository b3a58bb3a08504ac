/*
 * Declares a correction of a text scan result for a data field.
 */
using Welbevik.Archivar.Scan;

namespace Welbevik.Archivar.Services
{
    public interface ITextScanResultCorrector
    {
        void Correct(TextScanResult result, DataField dataField);
    }
}
