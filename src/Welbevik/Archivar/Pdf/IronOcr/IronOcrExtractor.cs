/*
 * Wraps one IronTesseract engine for two jobs: turning a whole PDF into a searchable PDF, and
 * reading the text inside a rectangle on one page. The engine is configured once in the
 * constructor. Because both jobs share its Configuration, each public operation first applies its
 * own rendering and segmentation settings. The running searchable-PDF read is kept in _ocrTask so
 * CancelCurrentTask can stop it. Engine progress is re-raised as OcrProgress with this extractor
 * as sender.
 */
using IronOcr;
using IronOcr.Events;
using Welbevik.Archivar;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Scan;
using Syncfusion.Pdf.Graphics;
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Rectangle = IronSoftware.Drawing.Rectangle;

namespace Welbevik.Archivar.Pdf.IronOcr
{
    public class IronOcrExtractor
    {
        private readonly IPdfHandler _pdfHandler;

        /// <summary>
        /// Both modes render at 225 DPI. TextExtractionDPI also scales the millimetre rectangle
        /// into pixels, so it must match the DPI passed to LoadPdfPage.
        /// </summary>
        private const int SearchablePdfDPI = 225;
        private const int TextExtractionDPI = 225;

        public IronOcrExtractor(IPdfHandler pdfHandler = null)
        {
            _pdfHandler = pdfHandler;

            _ocrEngine = GetConfiguredTesseract();
            _ocrEngine.OcrProgress += OcrEngine_OcrProgress;
        }

        /// <summary>
        /// The extractor itself is passed as sender so that subscribers can cast it back and call
        /// CancelCurrentTask.
        /// </summary>
        private void OcrEngine_OcrProgress(object sender, OcrProgressEventsArgs e)
        {
            OcrProgress?.Invoke(this, e);
        }

        public event EventHandler<OcrProgressEventsArgs> OcrProgress;

        private readonly IronTesseract _ocrEngine;
        /// <summary>
        /// Set only while a searchable-PDF read runs and cleared in MakePdfSearchableAsync's
        /// finally. Area text reads never store their task here, so they cannot be cancelled.
        /// </summary>
        private OcrReadTask _ocrTask;

        /// <summary>
        /// Start searchable pdf generating process
        /// </summary>
        private async Task MakePdfSearchableInternAsync(string file, string newFile, PdfContents pdfContents)
        {
            // The input is disposed only after the read has finished with it.
            OcrResult ocrResult;
            using (var ocrInput = new OcrPdfInput(file, pdfContents: pdfContents))
            {
                ocrInput.TargetDPI = SearchablePdfDPI;
                ocrInput.Deskew(45);
                // The read is limited to ten minutes, given to ReadAsync as 600000 milliseconds.
                _ocrTask = _ocrEngine.ReadAsync(ocrInput, (int)TimeSpan.FromMinutes(10).TotalMilliseconds);
                ocrResult = await _ocrTask;
            }

            // A cancelled read becomes an AbortException, which IronOcrProcessing catches to tell
            // a user abort apart from other failures.
            if (ocrResult.Cancelled)
                throw new AbortException(false);


            ocrResult.SaveAsSearchablePdf(newFile);
        }

        public async Task MakePdfSearchableAsync(string file, string newFile)
        {
            ApplySearchablePdfSettings();

            try
            {
                // Any existing target is removed first, so an output left from an earlier run is
                // not mistaken for the new result.
                if (File.Exists(newFile))
                    File.Delete(newFile);

                // With no handler there is no annotation export, and tempFile stays null.
                var tempFile = _pdfHandler?.ExportAllAnnotations(file);


                await MakePdfSearchableInternAsync(file, newFile, PdfContents.TextAndImages);

                // With a handler, annotations are imported back into the new file, and only if
                // that import reports false are they flattened there. Without a handler the
                // expression yields true but both calls are skipped.
                if (!(_pdfHandler?.ImportAllAnnotations(newFile, tempFile) ?? false))
                    _pdfHandler?.FlattenAllAnnotations(newFile);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Disposing and clearing here makes CancelCurrentTask return false once this run
                // has ended, whether it succeeded or threw.
                _ocrTask?.Dispose();
                _ocrTask = null;
            }
        }

        /// <summary>
        /// Returns false when no searchable-PDF read is running. Otherwise the running task gets
        /// the cancel.
        /// </summary>
        public bool CancelCurrentTask()
        {
            if (_ocrTask != null)
            {
                _ocrTask.Cancel();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The rectangle is in PDF points. The recognised text and confidence are written into the
        /// caller's scanResult, and the return value says whether any non-blank text was found. A
        /// rectangle with no width or height returns false without a read.
        /// </summary>
        public async Task<bool> GetTextFromAreaAsync(string documentPath, int pageIndex, System.Drawing.Rectangle rectangle, TextScanResult scanResult, bool retry = true)
        {
            var ironRectangle = PrepareSyncfusionPointAreaRectangleForIronOcr(rectangle);

            if (ironRectangle == null ||
                ironRectangle.Width <= 0 ||
                ironRectangle.Height <= 0)
            {
                return false;
            }


            // Switches the shared engine away from the searchable-PDF settings, which would
            // otherwise remain from a previous MakePdfSearchableAsync call.
            ApplyTextExtractionSettings();

            using (var ocrInput = new OcrInput())
            {
                ocrInput.TargetDPI = TextExtractionDPI;
                ocrInput.LoadPdfPage(documentPath, pageIndex, TextExtractionDPI, false, ironRectangle);

                // Area reads are limited to one minute (60000 ms).
                var result = await _ocrEngine.ReadAsync(ocrInput, (int)TimeSpan.FromMinutes(1).TotalMilliseconds);
                scanResult.Text = result.Text;
                scanResult.MeanConfidence = (float)result.Confidence;
            }

            // A blank result gets exactly one more try on a slightly larger area. The recursive
            // call passes retry as false so it cannot recurse again.
            if (string.IsNullOrWhiteSpace(scanResult?.Text) && retry)
            {
                var newRectangle = CreateBiggerRectangleForFailover(rectangle);
                return await GetTextFromAreaAsync(documentPath, pageIndex, newRectangle, scanResult, false);
            }

            return !string.IsNullOrWhiteSpace(scanResult?.Text);
        }

        private IronTesseract GetConfiguredTesseract()
        {
            // Characters in the blacklist are excluded from results, barcode reading is off, and
            // German is the main language.
            var ironTesseract = new IronTesseract
            {
                EnableTesseractConsoleMessages = false,
                Configuration =
                {
                    BlackListCharacters = "~^*}{][|@¢©«»°±·×‘’“”•…€™←↑→↓↔⇄⇒∅∼≅≈≠≤≥≪≫⌁⌘○◔◑◕●☐☑☒☕☮☯☺♡⚓✓✰",
                    ReadBarCodes = false
                },
                MultiThreaded = true,

                //Set this property to your desired document language pack.
                Language = OcrLanguage.German
            };

            // Clearing first leaves GermanBest as the only secondary language, whatever the engine
            // started with.
            ironTesseract.ClearSecondaryLanguages();
            //Optionally set up additional language packs
            //this would affect the scan performance
            ironTesseract.AddSecondaryLanguage(OcrLanguage.GermanBest);

            return ironTesseract;
        }

        private void ApplySearchablePdfSettings()
        {
            // Searchable-PDF mode renders the PDF and hOCR output and uses automatic segmentation
            // with orientation and script detection. ApplyTextExtractionSettings turns both
            // renders off and drops orientation detection.
            _ocrEngine.Configuration.RenderSearchablePdf = true;
            _ocrEngine.Configuration.RenderHocr = true;
            _ocrEngine.Configuration.PageSegmentationMode = TesseractPageSegmentationMode.AutoOsd;
        }

        private void ApplyTextExtractionSettings()
        {
            _ocrEngine.Configuration.RenderSearchablePdf = false;
            _ocrEngine.Configuration.RenderHocr = false;
            _ocrEngine.Configuration.PageSegmentationMode = TesseractPageSegmentationMode.Auto;
        }

        /// <summary>
        /// Points are converted to millimetres and truncated to whole numbers, then scaled to
        /// pixels at 225 DPI. With 1 pt = 25.4/72 mm, X = 100 pt gives 35 mm, and Width = 50 pt
        /// plus 3 pt tolerance gives 53 pt = 18.7 mm, kept as 18 mm. That is about 159 px at 225
        /// DPI.
        /// </summary>
        private Rectangle PrepareSyncfusionPointAreaRectangleForIronOcr(System.Drawing.Rectangle rectangle)
        {
            if (rectangle.Width <= 0 || rectangle.Height <= 0)
            {
                return null;
            }

            var converter = new PdfUnitConvertor();

            int x = (int)converter.ConvertUnits(rectangle.X, PdfGraphicsUnit.Point, PdfGraphicsUnit.Millimeter);
            int y = (int)converter.ConvertUnits(rectangle.Y, PdfGraphicsUnit.Point, PdfGraphicsUnit.Millimeter);

            //Provide some tolerance to avoid the situation where the region is too small to recognize any text in the given range.
            int width = (int)converter.ConvertUnits(rectangle.Width + 3, PdfGraphicsUnit.Point, PdfGraphicsUnit.Millimeter);
            int height = (int)converter.ConvertUnits(rectangle.Height + 3, PdfGraphicsUnit.Point, PdfGraphicsUnit.Millimeter);


            return new Rectangle(x, y, width, height, IronSoftware.Drawing.MeasurementUnits.Millimeters)
                .ConvertTo(IronSoftware.Drawing.MeasurementUnits.Pixels, TextExtractionDPI);
        }

        private System.Drawing.Rectangle CreateBiggerRectangleForFailover(System.Drawing.Rectangle rectangle)
        {
            // The area grows by up to 3 points at the left and top and by 5 in width and height.
            // For X = 10, Width = 50 the span 10–60 becomes 7–62. An X of 3 or less is clamped to
            // 0.
            return new System.Drawing.Rectangle(
                rectangle.X > 3 ? rectangle.X - 3 : 0,
                rectangle.Y > 3 ? rectangle.Y - 3 : 0,
                rectangle.Width + 5,
                rectangle.Height + 5);
        }
    }
}
