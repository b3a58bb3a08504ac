/*
 * Reads the text inside a rectangle on a document page and cleans it for the data field it belongs
 * to. ScanAsync first asks the PDF interactor when a file is open there. It falls back to the scan
 * engine when that yields blank text or throws. Both results pass through the same corrector list,
 * and each corrector changes text only for its own DataField.
 */
using Welbevik.Archivar.Scan;
using Welbevik.Archivar.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Services
{
    public class CostDataFieldCorrector : ITextScanResultCorrector
    {
        public void Correct(TextScanResult result, DataField dataField)
        {
            if (dataField != DataField.InvoiceCost || String.IsNullOrEmpty(result?.Text))
            {
                return;
            }

            var resultText = result.Text;
            // Example: "1.234,50 EUR" becomes "1.234,50", then "1.234.50"; the last '.' is at
            // index 5, so the result is "1234" + ".50" = "1234.50". Text without digits ends as
            // "".
            resultText = Regex.Replace(resultText, @"[^0-9.,]", "");
            resultText = Regex.Replace(resultText, @",", ".");
            resultText = Regex.Replace(resultText, @"'", ".");
            var lastSeperatorIndex = resultText.LastIndexOf(".");

            // When there is no separator, or it sits at index 0 (".50"), the text stays as it is.
            if (lastSeperatorIndex > 0)
            {
                resultText = resultText.Substring(0, lastSeperatorIndex).Replace(".", "") + resultText.Substring(lastSeperatorIndex);
            }

            // The sign is restored only when the original text's first character is '-', for
            // example "-12,00" becomes "-12.00".
            if (result.Text.StartsWith("-"))
            {
                resultText = "-" + resultText;
            }

            result.Text = resultText;
        }
    }

    public class InvoiceNrDataFieldCorrector : ITextScanResultCorrector
    {
        public void Correct(TextScanResult result, DataField dataField)
        {
            if (dataField != DataField.InvoiceNumber || String.IsNullOrEmpty(result?.Text))
            {
                return;
            }

            var resultText = result.Text;
            // Keeps digits, '.', ',', '_', '\', '/', ASCII letters, lowercase ä/ö/ü and '-'; for
            // example "Nr: 12/45" becomes "Nr12/45". Uppercase umlauts are removed.
            resultText = Regex.Replace(resultText, @"[^0-9.,_\\/a-zA-Zäöü-]", "");
            result.Text = resultText;
        }
    }

    public class TextScanService : ITextScanService
    {
        private readonly ITextScanEngine _textScanEngine;
        private readonly IEnumerable<ITextScanResultCorrector> _scanCorrectors;
        private readonly IPdfInteractor _pdfInteractor;
        private readonly IExceptionUtility _exceptionUtility;

        public TextScanService(ITextScanEngine textScanEngine, IPdfInteractor pdfInteractor, IExceptionUtility exceptionUtility)
        {
            _textScanEngine = textScanEngine ?? throw new ArgumentNullException();
            _pdfInteractor = pdfInteractor;
            _exceptionUtility = exceptionUtility;
            // The corrector list is fixed here and applied in this order.
            _scanCorrectors = new List<ITextScanResultCorrector>
            {
                new CostDataFieldCorrector(),
                new InvoiceNrDataFieldCorrector()
            };
        }

        public async Task<string> ScanAsync(string documentPath, int pageIndex, Rectangle area, DataField dataField)
        {
            TextScanResult result = null;
            try
            {
                // A null interactor or no open file skips straight to the scan engine.
                if (_pdfInteractor?.IsFileOpen ?? false)
                {
                    var text = await Task.Run(() => _pdfInteractor.GetTextFromArea(pageIndex, area));
                    if (!String.IsNullOrEmpty(text))
                    {
                        result = new TextScanResult { Text = text };
                        foreach (var corrector in _scanCorrectors)
                        {
                            corrector.Correct(result, dataField);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the interactor or the correctors are only logged, and the engine
                // below is tried next.
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: TextScanService.ScanFromPdfEditor()");
            }

            // Blank text also covers a corrector that cleaned everything away, for example cost
            // text "EUR" becoming "", which sends the area to the engine.
            if (String.IsNullOrWhiteSpace(result?.Text))
            {
                // Exceptions from the engine propagate; a null result makes the method return
                // null.
                result = await _textScanEngine.ScanAsync(documentPath, pageIndex, area);

                if (result != null)
                {
                    foreach (var corrector in _scanCorrectors)
                    {
                        corrector.Correct(result, dataField);
                    }
                }
            }

            return result?.Text;
        }
    }
}
