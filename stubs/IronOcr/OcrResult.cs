// Stands in for IronOcr's read task and result (OcrReadTask, OcrResult, IronOcr.Events): the text and mean word
// confidence come from tesseract's txt and tsv output; the searchable PDF is each original page with tesseract's
// text-only page drawn over it (PDFsharp), so its vectors stay; annotations are left off.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace IronOcr.Events
{
    public class OcrProgressEventsArgs : EventArgs
    {
    }
}

namespace IronOcr
{
    public class OcrReadTask : IDisposable
    {
        private readonly Task<OcrResult> _task;
        private readonly CancellationTokenSource _cancellation;

        internal OcrReadTask(Task<OcrResult> task, CancellationTokenSource cancellation)
        {
            _task = task;
            _cancellation = cancellation;
        }

        public TaskAwaiter<OcrResult> GetAwaiter() => _task.GetAwaiter();

        /// <summary>
        /// Stops the running tesseract; the result then reads as cancelled. Works after Dispose too.
        /// </summary>
        public void Cancel() => _cancellation.Cancel();

        /// <summary>
        /// Removes the page files a finished read kept for SaveAsSearchablePdf.
        /// </summary>
        public void Dispose()
        {
            if (_task.IsCompletedSuccessfully)
                _task.Result.DeleteFolder();
        }
    }

    public class OcrResult
    {
        private readonly List<(OcrPage Page, string TextPdf)> _pages = new List<(OcrPage, string)>();
        private readonly List<string> _texts = new List<string>();
        private readonly List<double> _confidences = new List<double>();

        internal OcrResult(string folder)
        {
            Folder = folder;
        }

        internal string Folder { get; }

        public bool Cancelled { get; internal set; }

        public string Text => string.Join(Environment.NewLine + Environment.NewLine, _texts);

        /// <summary>
        /// Mean confidence (0-100) of the words read; 0 when none was read.
        /// </summary>
        public double Confidence => _confidences.Count == 0 ? 0 : _confidences.Average();

        internal void AddPage(OcrPage page, string outBase, bool searchablePdf)
        {
            _texts.Add(File.ReadAllText(outBase + ".txt").Trim());
            // tsv columns: level … conf text; level 5 is a word, conf -1 marks no word.
            foreach (var columns in File.ReadLines(outBase + ".tsv").Skip(1).Select(l => l.Split('\t')))
            {
                if (columns.Length >= 12 && columns[0] == "5" && !string.IsNullOrWhiteSpace(columns[11]) &&
                    double.TryParse(columns[10], NumberStyles.Float, CultureInfo.InvariantCulture, out var confidence) && confidence >= 0)
                    _confidences.Add(confidence);
            }
            if (searchablePdf)
                _pages.Add((page, outBase + ".pdf"));
        }

        public void SaveAsSearchablePdf(string file)
        {
            var sources = new Dictionary<string, PdfDocument>();
            using var output = new PdfDocument();
            foreach (var (page, textPdf) in _pages)
            {
                if (!sources.TryGetValue(page.Path, out var source))
                    sources[page.Path] = source = PdfReader.Open(page.Path, PdfDocumentOpenMode.Import);
                var target = output.AddPage(source.Pages[page.Index]);
                // Like a page written fresh from the OCR result, it carries no annotations.
                target.Elements.Remove("/Annots");
                using var form = XPdfForm.FromFile(textPdf);
                using var graphics = XGraphics.FromPdfPage(target, XGraphicsPdfPageOptions.Append);
                graphics.DrawImage(form, 0, 0, target.Width.Point, target.Height.Point);
            }

            output.Save(file);
            foreach (var source in sources.Values)
                source.Dispose();
        }

        internal void DeleteFolder()
        {
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }
    }
}
