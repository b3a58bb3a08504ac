/*
 * Runs OCR over PDFs in chunks of at most fifteen pages. Each chunk is exported to a temporary
 * file and made searchable by its own IronOcrExtractor on the thread pool, the results are merged
 * into one PDF, and the temporary pieces are deleted. ProcessSingleDocumentAsync merges back over
 * the source path. StartBulkProcessingAsync walks a file list, skips files already marked as
 * processed, and writes to an alternative directory or back over the source through the temp
 * directory. The shared AbortProcess flag is checked between files and chunks and on every OCR
 * progress event, where it cancels the running read.
 */
using IronOcr.Events;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Documents;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Pdf.IronOcr
{
    public class IronOcrProcessing : IOCRProcessing
    {
        private readonly IExceptionUtility _exceptionUtility;
        private readonly IPdfHandler _pdfHandler;
        /// <summary>
        /// Chunk count rounds up. For 31 pages, 31 / 15 = 2 with remainder 1, giving three chunks
        /// covering pages 0–14, 15–29 and 30–30.
        /// </summary>
        private const int IRON_OCR_PAGE_LIMIT = 15;

        public IronOcrProcessing(IExceptionUtility exceptionUtility, IPdfHandler pdfHandler)
        {
            this._exceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
            this._pdfHandler = pdfHandler ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// Setting this to true stops work at the next check. ProcessDocumentWithSplittingAsync
        /// also sets it together with HasError when an unexpected error occurs in a run that has a
        /// progress reporter.
        /// </summary>
        public bool AbortProcess { get; set; }

        public bool HasError { get; set; }

        public string ErrorMessage { get; set; }


        /// <summary>
        /// Only ProcessSingleDocumentAsync sets this flag. Bulk processing leaves it false.
        /// </summary>
        public bool IsOCRRunning { get; private set; }

        public bool IsOcrRecommended(string file)
        {
            // A document counts as already processed when its custom metadata WelbevikOCR equals
            // Done. Merging is expected to set this mark.
            return !_pdfHandler.HasCustomMetadata(file, "WelbevikOCR", "Done");
        }

        public async Task ProcessSingleDocumentAsync(string path, IProgress<ProcessingProgress> progress)
        {
            this.IsOCRRunning = true;
            progress?.Report(new ProcessingProgress() { Message = "Texterkennung wird gestartet..." });

            try
            {
                var pageCount = this._pdfHandler.PagesCount(path);

                // An empty document returns without OCR, and the finally block still resets
                // IsOCRRunning.
                if (pageCount == 0)
                    return;

                var pieces = await this.ProcessDocumentWithSplittingAsync(path, pageCount, progress);

                // The merge targets the source path itself, so the original is replaced by the
                // searchable version. It is skipped when an abort or an earlier error has set
                // AbortProcess, which is also the case in which pieces may be null.
                if (!this.AbortProcess)
                {
                    this.MergeFiles(path, pieces);
                }

                this.CleanUpTempFiles(pieces);
            }
            catch (Exception ex)
            {
                this._exceptionUtility.LogException(ex, $"{Environment.UserName}: IronOcrProcessing.ProcessSingleDocumentAsync()");
                // The original exception is logged and kept as the inner exception. Callers only
                // see a generic message.
                throw new Exception("Es ist ein unerwarteter Fehler aufgetreten.", ex);
            }
            finally
            {
                this.IsOCRRunning = false;
            }
        }

        public async Task StartBulkProcessingAsync(string alternativeDirectory, string[] files, IProgress<OcrProgress> progress, bool moveFiles)
        {
            progress?.Report(new OcrProgress() { Message = "Texterkennung wird gestartet..." });

            try
            {
                foreach (var file in files)
                {
                    if (this.AbortProcess)
                        break;

                    var pageCount = this._pdfHandler.PagesCount(file);

                    // An empty document is reported as a failed file and skipped, and the
                    // remaining files are still processed.
                    if (pageCount == 0)
                    {
                        progress?.Report(new OcrProgress()
                        {
                            HasError = true,
                            FullPath = file,
                            IsFileProcess = true,
                            Exception = new Exception("Dokument ist leer.")
                        });

                        continue;
                    }


                    await this.BulkProcessSingleDocumentAsync(alternativeDirectory, file, progress, pageCount, moveFiles);
                }
            }
            catch (Exception ex)
            {
                this._exceptionUtility.LogException(ex, $"{Environment.UserName}: IronOcrProcessing.StartBulkProcessingAsync()");
                throw ex;
            }
        }

        /// <summary>
        /// Success is reported as IsFileProcess = true. Any failure is reported once as an error
        /// entry and does not stop the caller's loop. A file already marked as processed returns
        /// without any progress report.
        /// </summary>
        private async Task BulkProcessSingleDocumentAsync(string alternativeOcrPath, string file, IProgress<OcrProgress> progress, int pageCount,
            bool moveFiles)
        {
            var fileName = Path.GetFileName(file);
            var newFile = Path.Combine(alternativeOcrPath ?? "", fileName);
            string[] pieces = null;

            try
            {
                var sameFile = false;

                // Without an alternative directory the result is built in the temp directory and
                // later moved back over the source. sameFile records that case.
                if (string.IsNullOrEmpty(alternativeOcrPath))
                {
                    newFile = TempFileHelper.GetDirectory() + fileName;
                    sameFile = true;
                }


                if (this.AbortProcess)
                    return;

                if (!this.IsOcrRecommended(file))
                    return;


                progress?.Report(new OcrProgress() { FullPath = file, IsFileProcess = false });

                // No progress reporter is passed, so splitting errors and aborts are rethrown into
                // the catch blocks below instead of being turned into flags.
                pieces = await this.ProcessDocumentWithSplittingAsync(file, pageCount);


                if (!this.AbortProcess)
                {
                    this.MergeFiles(newFile, pieces);

                    // The source is deleted only once the merged file exists, so a failed merge
                    // keeps the original. An output written over the source itself stays.
                    if ((moveFiles || sameFile))
                    {
                        // With an output directory and moveFiles, for example Out\a.pdf from
                        // In\a.pdf, the source is deleted and only the output remains. In the
                        // sameFile case the temp result then takes the source's place.
                        if (File.Exists(newFile) &&
                            File.Exists(file) &&
                            newFile != file)
                        {
                            File.Delete(file);
                        }

                        if (sameFile)
                            File.Move(newFile, file);
                    }
                }

                // An abort seen here leaves the file without a completion report.
                if (this.AbortProcess)
                    return;

                progress?.Report(new OcrProgress() { FullPath = file, IsFileProcess = true });
            }
            catch (AbortException)
            {
                progress?.Report(new OcrProgress()
                {
                    HasError = true,
                    FullPath = file,
                    IsFileProcess = true,
                    Message = "Vom Benutzer abgebrochen"
                });
            }
            catch (Exception ex)
            {
                progress?.Report(new OcrProgress()
                {
                    HasError = true,
                    FullPath = file,
                    IsFileProcess = true,
                    Exception = ex
                });

                this._exceptionUtility.LogException(ex, $"{Environment.UserName}: IronOcrProcessing.BulkProcessSingleDocumentAsync()");

                // A partial output is removed when it is a separate file from the source, which
                // includes the temp copy in the sameFile case.
                if (File.Exists(newFile) &&
                    File.Exists(file) &&
                    newFile != file)
                {
                    File.Delete(newFile);
                }
            }
            finally
            {
                this.CleanUpTempFiles(pieces);
            }
        }

        /// <summary>
        /// Returns the temp paths of the searchable chunks in page order. On an early abort the
        /// array is returned partly filled, with the unused entries null. With a progress reporter,
        /// failures are recorded on the instance and null is returned. Without one, they are
        /// rethrown.
        /// </summary>
        private async Task<string[]> ProcessDocumentWithSplittingAsync(string path, int pageCount, IProgress<ProcessingProgress> progress = null)
        {
            string[] pieces = null;

            try
            {
                int loopCount = pageCount / IRON_OCR_PAGE_LIMIT;

                if ((pageCount - (loopCount * IRON_OCR_PAGE_LIMIT)) > 0)
                    loopCount += 1;

                pieces = new string[loopCount];


                for (int i = 0; i < loopCount; i++)
                {
                    pieces[i] = TempFileHelper.GetFile(".pdf");

                    int fromPage = i * IRON_OCR_PAGE_LIMIT;
                    // toPage is inclusive and clamped to the last page, so the final chunk may be
                    // shorter than fifteen pages.
                    int toPage = Math.Min(pageCount - 1, (i + 1) * IRON_OCR_PAGE_LIMIT - 1);
                    var message = "Seite " + (fromPage + 1) + " bis " + (toPage + 1);

                    if (this.AbortProcess)
                        return pieces;

                    progress?.Report(new ProcessingProgress() { Message = "Verarbeitung von " + message + " wurde gestartet" });

                    string chunk = this._pdfHandler.ExportPageRangeToTempFile(path, fromPage, toPage);

                    try
                    {
                        await this.MakePdfSearchableAsync(chunk, pieces[i]);
                    }
                    finally
                    {
                        // The exported page range is deleted even if OCR fails, so only the pieces
                        // array tracks temporary files after this point.
                        File.Delete(chunk);
                    }

                    if (this.AbortProcess)
                        return pieces;

                    progress?.Report(new ProcessingProgress() { Message = message + " erfolgreich verarbeitet" });
                }

                return pieces;
            }
            catch (AbortException)
            {
                this.CleanUpTempFiles(pieces);
                // Bulk callers pass no progress and get the AbortException itself. Single-document
                // callers get a message instead, and fall through to the null return.
                if (progress == null)
                    throw;

                progress?.Report(new ProcessingProgress() { Message = "wird abgebrochen" });
            }
            catch (Exception e)
            {
                this.CleanUpTempFiles(pieces);
                if (progress == null)
                    throw;

                // Setting AbortProcess here also stops the caller from merging and halts later
                // work that checks the flag.
                this.ErrorMessage = "Es ist ein unerwarteter Fehler aufgetreten.";
                this.HasError = true;
                this.AbortProcess = true;
                this._exceptionUtility.LogException(e, $"{Environment.UserName}: IronOcrProcessing.ProcessDocumentWithSplittingAsync()");
            }

            return null;
        }

        private void CleanUpTempFiles(string[] files)
        {
            // Null entries left by an early abort are skipped. A failed delete is logged and does
            // not stop the remaining deletions.
            if (files == null)
                return;

            foreach (string file in files.Where(p => !String.IsNullOrEmpty(p)))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    this._exceptionUtility.LogException(ex, $"{Environment.UserName}: IronOcrProcessing.CleanUpTempFiles()");
                }
            }
        }

        private async Task MakePdfSearchableAsync(string file, string newFile)
        {
            if (this.AbortProcess)
                return;

            // Each chunk gets a new extractor, so its _ocrTask belongs only to this chunk's read.
            IronOcrExtractor ocrProcessor = new IronOcrExtractor(this._pdfHandler);

            try
            {
                ocrProcessor.OcrProgress += OcrProcessor_OcrProgress;
                // The extractor's work is moved onto the thread pool. The progress handler must be
                // attached before this point so an abort can reach the running read.
                await Task.Run(() => ocrProcessor.MakePdfSearchableAsync(file, newFile));
            }
            catch
            {
                throw;
            }
            finally
            {
                if (ocrProcessor != null)
                {
                    ocrProcessor.OcrProgress -= OcrProcessor_OcrProgress;
                }
            }
        }

        private void OcrProcessor_OcrProgress(object sender, OcrProgressEventsArgs e)
        {
            // Cancellation is polled, not pushed: setting AbortProcess only takes effect at the
            // next progress event of the current read. The read then ends cancelled and raises
            // AbortException.
            if (this.AbortProcess)
            {
                var ocrProcessor = sender as IronOcrExtractor;
                ocrProcessor?.CancelCurrentTask();
            }
        }

        private void MergeFiles(string path, string[] pieces)
        {
            // Writes the merged chunks to path. Callers still run CleanUpTempFiles on the same
            // pieces afterwards.
            this._pdfHandler.MergeFiles(path, pieces, true);
        }
    }
}
