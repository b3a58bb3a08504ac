// Stands in for IronOcr's engine (IronTesseract and its configuration): each page is read by Debian's tesseract
// program (tesseract-ocr, tesseract-ocr-deu), found on the PATH or at TESSERACT_PATH.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IronOcr.Events;

namespace IronOcr
{
    public enum OcrLanguage
    {
        German,
        GermanBest
    }

    public enum TesseractPageSegmentationMode
    {
        AutoOsd = 1,
        Auto = 3
    }

    public class TesseractConfiguration
    {
        public string BlackListCharacters { get; set; }

        /// <summary>
        /// This stub never reads this flag, so no barcodes are found. IronOcr also reads barcodes
        /// when it is true.
        /// </summary>
        public bool ReadBarCodes { get; set; }

        public bool RenderSearchablePdf { get; set; }

        /// <summary>
        /// This stub never reads this flag, so no hOCR output is made. IronOcr renders hOCR when it
        /// is true.
        /// </summary>
        public bool RenderHocr { get; set; }

        public TesseractPageSegmentationMode PageSegmentationMode { get; set; } = TesseractPageSegmentationMode.Auto;
    }

    public class IronTesseract
    {
        private readonly List<OcrLanguage> _secondaryLanguages = new List<OcrLanguage>();

        public bool EnableTesseractConsoleMessages { get; set; }

        public TesseractConfiguration Configuration { get; } = new TesseractConfiguration();

        /// <summary>
        /// This stub never reads this flag: pages go to tesseract one after another, and each run
        /// is limited to one thread. IronOcr spreads the work over threads when it is true.
        /// </summary>
        public bool MultiThreaded { get; set; }

        /// <summary>
        /// This stub ignores this language and any secondary languages and always passes "deu" to
        /// tesseract. IronOcr reads with the languages that are set.
        /// </summary>
        public OcrLanguage Language { get; set; }

        /// <summary>
        /// Raised when each page starts and every half second while it is read.
        /// </summary>
        public event EventHandler<OcrProgressEventsArgs> OcrProgress;

        public void ClearSecondaryLanguages() => _secondaryLanguages.Clear();

        public void AddSecondaryLanguage(OcrLanguage language) => _secondaryLanguages.Add(language);

        public OcrReadTask ReadAsync(OcrInput input, int timeoutMs)
        {
            var pages = input.GetPages().ToList();
            var cancellation = new CancellationTokenSource(timeoutMs);
            var settings = new ReadSettings
            {
                // Debian has one German model; the "best" pack reads with it as well.
                Languages = "deu",
                BlackList = Configuration.BlackListCharacters,
                Psm = (int)Configuration.PageSegmentationMode,
                SearchablePdf = Configuration.RenderSearchablePdf,
                ConsoleMessages = EnableTesseractConsoleMessages
            };

            return new OcrReadTask(Task.Run(() => ReadPagesAsync(pages, settings, cancellation.Token)), cancellation);
        }

        private async Task<OcrResult> ReadPagesAsync(List<OcrPage> pages, ReadSettings settings, CancellationToken token)
        {
            var result = new OcrResult(Directory.CreateTempSubdirectory("ocr").FullName);
            try
            {
                for (int i = 0; i < pages.Count; i++)
                {
                    OcrProgress?.Invoke(this, new OcrProgressEventsArgs());
                    token.ThrowIfCancellationRequested();
                    var outBase = Path.Combine(result.Folder, "page" + i);
                    pages[i].WriteImage(outBase + ".ppm");
                    await RunTesseractAsync(outBase, pages[i].Dpi, settings, token);
                    result.AddPage(pages[i], outBase, settings.SearchablePdf);
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                result.Cancelled = true;
            }
            catch
            {
                result.DeleteFolder();
                throw;
            }

            // The page files stay for SaveAsSearchablePdf until the read task is disposed.
            if (!settings.SearchablePdf || result.Cancelled)
                result.DeleteFolder();
            return result;
        }

        private async Task RunTesseractAsync(string outBase, int dpi, ReadSettings settings, CancellationToken token)
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("TESSERACT_PATH") ?? "tesseract")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            start.Environment["OMP_THREAD_LIMIT"] = "1";
            foreach (var argument in new[] { outBase + ".ppm", outBase, "--dpi", dpi.ToString(), "--psm", settings.Psm.ToString(), "-l", settings.Languages })
                start.ArgumentList.Add(argument);
            if (!string.IsNullOrEmpty(settings.BlackList))
            {
                start.ArgumentList.Add("-c");
                start.ArgumentList.Add("tessedit_char_blacklist=" + settings.BlackList);
            }
            if (settings.SearchablePdf)
            {
                // Only the text goes into the page PDF; it is laid over the original page later.
                start.ArgumentList.Add("-c");
                start.ArgumentList.Add("textonly_pdf=1");
                start.ArgumentList.Add("pdf");
            }
            start.ArgumentList.Add("txt");
            start.ArgumentList.Add("tsv");

            using var process = Process.Start(start);
            var errors = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEndAsync();
            var exited = process.WaitForExitAsync(token);
            try
            {
                while (await Task.WhenAny(exited, Task.Delay(500)) != exited)
                    OcrProgress?.Invoke(this, new OcrProgressEventsArgs());
                await exited;
            }
            catch (OperationCanceledException)
            {
                process.Kill(true);
                throw;
            }

            if (settings.ConsoleMessages)
                Console.Error.Write(await errors);
            if (process.ExitCode != 0)
                throw new InvalidOperationException("tesseract: " + await errors + await output);
        }

        private class ReadSettings
        {
            public string Languages;
            public string BlackList;
            public int Psm;
            public bool SearchablePdf;
            public bool ConsoleMessages;
        }
    }
}
