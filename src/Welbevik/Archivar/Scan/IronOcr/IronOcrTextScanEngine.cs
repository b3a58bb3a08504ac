/*
 * Runs OCR over a rectangle on one page of a document and returns the recognized text in a
 * TextScanResult. ScanAsync builds a new extractor on each call, which fills the result object
 * passed to it; any failure is logged with the current user name and then rethrown.
 */
using Welbevik.Archivar.Pdf.IronOcr;
using System;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Scan.IronOcr
{
    public class IronOcrTextScanEngine : ITextScanEngine
    {
        private readonly IExceptionUtility _exceptionUtility;
        public IronOcrTextScanEngine(IExceptionUtility exceptionUtility)
        {
            // A null utility is rejected here, so the catch block below can log without a null
            // check.
            _exceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
        }

        public async Task<TextScanResult> ScanAsync(string documentPath, int pageIndex, System.Drawing.Rectangle rectangle)
        {
            var scanResult = new TextScanResult();

            // An empty or negative area skips OCR and returns an empty result.
            if (rectangle.Width > 0 && rectangle.Height > 0)
            {
                try
                {
                    var extractor = new IronOcrExtractor(null);
                    // The extractor writes the recognized text into scanResult.
                    await extractor.GetTextFromAreaAsync(documentPath, pageIndex, rectangle, scanResult, true);
                }
                catch (Exception ex)
                {
                    _exceptionUtility.LogException(ex, Environment.UserName + ": IronOcrTextScanEngine.Scan()");
                    throw ex;
                }
            }

            // For an empty area this is the newly created result, untouched by OCR.
            return scanResult;
        }
    }
}
