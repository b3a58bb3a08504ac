/*
 * Files a selected PDF, or some of its pages, into the filing location held by a MandantInfo. It
 * can also run pre-approval, or restart approval on a document that is already filed. SetFilePath
 * must succeed first, because every processing call reads the FilePath and IsPreApprovalFile it
 * sets. ProcessAsync, ProcessPreApprovalAsync and RestartProcessAsync each resolve the MandantInfo
 * through GetMandantInfoAsync and then call ProcessFileAndCreateApprovalAsync. That method gets
 * the destination from the ERP interaction, writes the chosen pages into an export file, runs the
 * approval dialog, finalizes and signs the file, stores it and removes the pages from the source.
 * Work files go under fixed names in the app data folder, so one call must finish before the next
 * starts.
 */
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Documents;
using Welbevik.Archivar.Pdf;
using Welbevik.Archivar.License;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Services
{
    public class DocumentService : IDocumentService
    {
        /// <summary>
        /// Writes the selected pages into the export file, and after filing removes those pages
        /// from the source PDF.
        /// </summary>
        private readonly IPdfHandler _pdfHandler;
        /// <summary>
        /// Produces the "-signed" copy of the export file.
        /// </summary>
        private readonly IPdfSigner _pdfSigner;
        /// <summary>
        /// Loads the MandantInfo for a path and records the document identifier after filing.
        /// </summary>
        private readonly IAccounting _accounting;
        /// <summary>
        /// Supplies the destination path, the pre-approval check, the approval dialog, file
        /// finalizing and the web requests that confirm filing.
        /// </summary>
        private readonly IERPInteraction _erpInteraction;
        private readonly ILicense _license;
        /// <summary>
        /// Logs failures that are deliberately not rethrown: backup restores and the background
        /// document id check.
        /// </summary>
        private readonly IExceptionUtility _exceptionUtility;
        /// <summary>
        /// Builds the paths of every work file: processing backup, export, signed copy and
        /// destination backup.
        /// </summary>
        private readonly AppDataHandler _appDataHandler;
        /// <summary>
        /// {0} receives GetDocIdText's result, which brings its own leading space, e.g. "Beleg 4711
        /// wird vorbereitet." or, without an id, "Beleg wird vorbereitet.".
        /// </summary>
        private const string INITIAL_FILEPROGRESS_MESSAGE = "Beleg{0} wird vorbereitet.";

        public DocumentService(IPdfHandler pdfHandler, IPdfSigner pdfSigner, IAccounting accounting, IERPInteraction erpInteraction, ILicense license, IExceptionUtility exceptionUtility)
        {

            // Every dependency is required; the ArgumentNullException carries no parameter name,
            // so the stack trace shows which one was null.
            _pdfHandler = pdfHandler ?? throw new ArgumentNullException();
            _pdfSigner = pdfSigner ?? throw new ArgumentNullException();
            _accounting = accounting ?? throw new ArgumentNullException();
            _erpInteraction = erpInteraction ?? throw new ArgumentNullException();
            _license = license ?? throw new ArgumentNullException();
            _exceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
            // Created here rather than injected, so all work files of every instance end up under
            // the same name pair.
            _appDataHandler = new AppDataHandler("Welbevik", "Archivar");
        }

        /// <inheritdoc/>
        public bool IsProcessing { get; set; }

        /// <inheritdoc/>
        public string FilePath { get; private set; }

        /// <inheritdoc/>
        public bool IsPreApprovalFile { get; private set; }

        /// <inheritdoc/>
        public void SetFilePath(string filePath, bool isPreApprovalFile)
        {
            // The FileNotFoundException carries no path, so the caller has to know which file it
            // passed.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException();
            }

            // Lowercased so ".PDF" is accepted as well as ".pdf".
            var fileExtension = Path.GetExtension(filePath).ToLower();

            if (fileExtension != ".pdf")
            {
                throw new ArgumentException("Keine Pdf Datei! Dateierweiterung: " + fileExtension);
            }

            // Both values are set only after validation, so a rejected path leaves the previous
            // selection in place.
            FilePath = filePath;
            IsPreApprovalFile = isPreApprovalFile;
        }
        /// <inheritdoc/>
        public bool IsApprovalModuleActive(MandantInfo info)
        {
            // All four conditions must hold. A null info counts as "approval not deactivated", so
            // the result then depends only on the build and the licence.
            return ArchivarVersionHelper.IsExternArchivar() && _license.HasLicense && _license.IsExternApprovalModulActive && (info == null || !info.IsMandantApprovalInactive);
        }

        /// <inheritdoc/>
        public async Task<bool> ProcessPreApprovalAsync(ProcessingArgumentsBase args, MandantInfo mandantInfo)
        {

            if (args == null)
            {
                throw new ArgumentNullException();
            }
            // Checked again because the file can vanish after SetFilePath. If SetFilePath never
            // succeeded, FilePath is null, File.Exists returns false and this throws.
            if (!File.Exists(FilePath))
            {
                throw new ApplicationException(string.Format("Datei zum Ablegen wurde nicht gefunden: {0}", FilePath));
            }

            // The passed info is replaced when it is null or belongs to a different MandantPath.
            mandantInfo = await GetMandantInfoAsync(args, mandantInfo);

            args.Progress?.Report(new ProcessingProgress() { Message = "Beleg wird verarbeitet" });

            // Pre-approval skips the private-path and document-limit checks of ProcessAsync, never
            // files as private and always uses Replace. It also does not record the document id
            // afterwards.
            await ProcessFileAndCreateApprovalAsync(args, mandantInfo, "Vorgenehmigung erfolgreich", false, 0, 0, null, PdfSavingType.Replace);

            return true;
        }

        /// <inheritdoc/>
        public async Task<bool> ProcessAsync(ProcessingArguments args, MandantInfo mandantInfo)
        {
            if (args == null)
            {
                throw new ArgumentNullException();
            }
            if (!File.Exists(FilePath))
            {
                throw new ApplicationException(string.Format("Datei zum Ablegen wurde nicht gefunden: {0}", FilePath));
            }

            mandantInfo = await GetMandantInfoAsync(args, mandantInfo);

            // Private filing needs a second path, and this is checked before the document limit,
            // so this error takes precedence.
            if (args.IsPrivateDocument && string.IsNullOrEmpty(mandantInfo.PrivateFilingPath))
            {
                throw new ApplicationException("Es ist kein Ablagepfad für vertrauliche Dokumente in den PELRIRO Einstellungen hinterlegt.");
            }

            // The limit is enforced before any file work, so a blocked filing leaves no work files
            // behind.
            CheckDocumentLimitation(mandantInfo);

            args.Progress?.Report(new ProcessingProgress() { Message = string.Format(INITIAL_FILEPROGRESS_MESSAGE, GetDocIdText(args.DocumentIdentifier)) });
            // savingType defaults to InsertNew, so the destination must not exist yet unless
            // ProcessingType is None.
            await ProcessFileAndCreateApprovalAsync(args, mandantInfo, "Beleg erfolgreich abgelegt", args.IsPrivateDocument, 0, 0, null);

            if (args.ProcessingType != ProcessingType.None)
            {
                // CheckAndSetDocIdIfNotExists is async void, so ProcessAsync returns true without
                // waiting for it, and its failures are only logged.
                CheckAndSetDocIdIfNotExists(mandantInfo.MandantPath, mandantInfo.Password, args.DocumentIdentifier);
            }

            return true;
        }
        /// <inheritdoc/>
        public async Task<bool> RestartProcessAsync(RestartProcessingArguments args, MandantInfo mandantInfo)
        {
            if (args == null)
            {
                throw new ArgumentNullException("Keine Argumente für RestartProcessAsync!");
            }
            mandantInfo = await GetMandantInfoAsync(args, mandantInfo);

            string progressMessage;

            // The message only announces the step; the success text is built separately below.
            if (args.ProcessingType == ProcessingType.ArchiveRepeatPreapprovalOrApproval)
            {
                progressMessage = "Vorgenehmigungsprozess für den Beleg wird gestartet";
            }
            else if (args.ProcessingType == ProcessingType.Approval)
            {
                progressMessage = string.Format("Genehmigungsprozess für den Beleg{0} wird gestartet.", GetDocIdText(args.DocumentIdentifier));
            }
            else
            {
                progressMessage = string.Format(INITIAL_FILEPROGRESS_MESSAGE, GetDocIdText(args.DocumentIdentifier));
            }
            args.Progress?.Report(new ProcessingProgress() { Message = progressMessage });

            try
            {
                // Any option other than the two checked below leaves None, which skips all PDF
                // writing and storing in ProcessFileAndCreateApprovalAsync.
                var pdfSavingType = PdfSavingType.None;
                // Options map to saving: AppendToCurrentFile gives Overwrite,
                // ReplaceCurrentFile gives Replace, and anything else keeps the filed PDF untouched
                // (None).
                if (args.Option == RestartApprovalDocumentOptions.AppendToCurrentFile)
                {
                    pdfSavingType = PdfSavingType.Overwrite;
                }
                else if (args.Option == RestartApprovalDocumentOptions.ReplaceCurrentFile)
                {
                    pdfSavingType = PdfSavingType.Replace;
                }

                // Assembled from parts: Approval with ReplaceCurrentFile gives "Genehemigung und
                // Beleg erfolgreich angepasst", Approval with no file option gives "Genehemigung
                // erfolgreich angepasst", and other types give "Beleg erfolgreich angepasst".
                string approvalSuccessProgressMessage = "";
                if (args.ProcessingType == ProcessingType.Approval)
                {
                    approvalSuccessProgressMessage = "Genehemigung ";
                    if (pdfSavingType != PdfSavingType.None) approvalSuccessProgressMessage += "und Beleg ";
                }
                else if (args.ProcessingType == ProcessingType.ArchiveRepeatPreapprovalOrApproval)
                {
                    approvalSuccessProgressMessage = "Vorgenehmigung ";
                }
                else
                {
                    approvalSuccessProgressMessage = "Beleg ";
                }
                approvalSuccessProgressMessage += "erfolgreich angepasst";

                // Privacy is derived from the identifier and the private filing path, not taken
                // from the arguments, so a restart keeps the document where it was filed.
                await ProcessFileAndCreateApprovalAsync(args, mandantInfo, approvalSuccessProgressMessage, PelriroFilingHelper.IsPrivateFile(args.DocumentIdentifier, mandantInfo.PrivateFilingPath), args.EditResponsibleUserId, args.EditResponsibleUserApprovalStateId, args.ExistingApprovalComment, pdfSavingType);
            }
            catch (Exception)
            {
                // Rethrows unchanged; the stack trace is preserved.
                throw;
            }
            return true;

        }

        /// <summary>
        /// The central filing pipeline shared by all three public entry points. savingType decides
        /// whether a PDF is written at all: with None, only the approval dialog and the web
        /// requests run.
        /// </summary>
        private async Task ProcessFileAndCreateApprovalAsync(ProcessingArgumentsBase args, MandantInfo mandantInfo, string finishText,
            bool isPrivateDocument, int editResponsibleUserId = 0, int editResponsibleUserApprovalStateId = 0, string existingApprovalComment = null,
            PdfSavingType savingType = PdfSavingType.InsertNew)
        {
            // Resolved first, because both the existence rules below and the export file name
            // depend on it.
            var destinationPath = await _erpInteraction.DetermineDestinationPathAsync(mandantInfo, args.DocumentIdentifier, args.Progress, isPrivateDocument,
                args.ProcessingType, args.PreOrApprovalId, existingApprovalComment);

            // Approval, Correction and repeat work on a document that is already filed, so it must
            // exist. Every other type except None must not find one. None accepts either state.
            if (args.ProcessingType == ProcessingType.Approval || args.ProcessingType == ProcessingType.Correction || args.ProcessingType == ProcessingType.ArchiveRepeatPreapprovalOrApproval)
            {
                if (!File.Exists(destinationPath))
                {
                    throw new ApplicationException(string.Format("Der Beleg{0} wurde nicht gefunden!", GetDocIdText(args.DocumentIdentifier)));
                }
            }
            else if (File.Exists(destinationPath) && args.ProcessingType != ProcessingType.None)
            {
                throw new ApplicationException(string.Format("Beleg{0} ist bereits abgelegt.", GetDocIdText(args.DocumentIdentifier)));
            }

            // Only runs when the MandantInfo uses pre-approval, a real processing type is set, a
            // PDF will be written and the file was selected as a pre-approval file. A refusal
            // aborts through AbortException(false).
            if (mandantInfo.IsMandantPreApprovalActive && args.ProcessingType != ProcessingType.None && savingType != PdfSavingType.None && IsPreApprovalFile)
            {
                args.Progress?.Report(new ProcessingProgress() { Message = "Vorgenehmigung wird überprüft" });

                if (!await _erpInteraction.CanProcessPreApprovalAsync(mandantInfo.Id, FilePath))
                {
                    throw new AbortException(false);
                }
            }

            // this backup file is used to avoid locked files of pdf handler
            var workfileBackupPath = _appDataHandler.BuildPath("ProcessingBackupFile.pdf");

            // The backup is made only when writing, and each call overwrites the previous one.
            // SaveAs and RestoreBackupFile read from it instead of FilePath.
            if (savingType != PdfSavingType.None)
            {
                File.Copy(FilePath, workfileBackupPath, true);
            }

            try
            {
                // The page range is inclusive: PageFrom 2 and PageTo 4 give Range(2, 3) = [2, 3,
                // 4]. If PageTo is lower than PageFrom - 1, the count is negative and
                // Enumerable.Range throws.
                var pages = Enumerable.Range(args.PageFrom, args.PageTo - args.PageFrom + 1).ToArray();

                var fileName = Path.GetFileNameWithoutExtension(destinationPath);
                // The name follows the destination, e.g. "RE-100.pdf" gives "RE-100-export.pdf" in
                // the app data folder.
                var exportFilePath = _appDataHandler.BuildPath(string.Format("{0}-export.pdf", fileName));

                // Dateien in den letzten Zustand kopieren, auf den Aktionen durchgeführt werden sollen
                if (savingType == PdfSavingType.Overwrite || savingType == PdfSavingType.None)
                {
                    // For Overwrite and None, work starts from the currently filed document, so
                    // pages are appended to it or the approval acts on it.
                    if (File.Exists(destinationPath))
                    {
                        File.Copy(destinationPath, exportFilePath, true);
                    }
                }

                if (savingType != PdfSavingType.None)
                {
                    // The synchronous SaveAs runs on the thread pool so the caller's thread stays
                    // free during PDF work.
                    await Task.Run(() =>
                    {
                        _pdfHandler.SaveAs(workfileBackupPath, exportFilePath, pages, savingType);
                    });
                }


                // The approval dialog runs before finalizing and signing, so the signature covers
                // the finished file. The restart flag is set only for the Approval type.
                await ExecuteApprovalProcessAsync(args, exportFilePath, editResponsibleUserId, editResponsibleUserApprovalStateId, args.ProcessingType == ProcessingType.Approval);

                if (savingType != PdfSavingType.None)
                {
                    // Finalizing comes before signing, because changes after signing would alter
                    // the signed content.
                    _erpInteraction.FinalizeFile(exportFilePath);

                    if (args.ProcessingType != ProcessingType.None)
                    {
                        // From here on, exportFilePath points to the signed copy whenever signing
                        // took place.
                        exportFilePath = await SignPDFAsync(args, fileName, exportFilePath, mandantInfo.IsPdfSignLtvDisabled);
                    }

                    // InsertNew gives false, so StoreDocumentAsync uses File.Move, which fails if
                    // a file already sits at the destination.
                    bool overwriteFile = savingType == PdfSavingType.Overwrite || savingType == PdfSavingType.Replace;

                    args.Progress?.Report(new ProcessingProgress() { Message = "Beleg wird abgelegt." });

                    // Task.Run unwraps the task returned by the async lambda, so this await waits
                    // until storing has completed.
                    await Task.Run(() => StoreDocumentAsync(destinationPath, exportFilePath, workfileBackupPath, pages, overwriteFile));
                }
                else
                {
                    //execute this aswell in pre approval, because the pre approval mandant credentials might be different from normal approval
                    await _erpInteraction.ExecuteWebRequestsAsync(IsPreApprovalFile);
                }

                // ReloadDocument tells the receiver that the filed PDF changed, which happens only
                // when a saving type was used.
                args.Progress?.Report(new ProcessingProgress() { IsProgressFinished = true, Message = finishText, ReloadDocument = savingType != PdfSavingType.None });
            }
            catch (Exception)
            {
                // weiterwerfen und mindestens im .Finally() aufräumen
                throw;
            }
            finally
            {
                // Runs on success and on failure. With None, this call made no backup.
                File.Delete(workfileBackupPath);
            }
        }

        private async Task<MandantInfo> GetMandantInfoAsync(ProcessingArgumentsBase args, MandantInfo mandantInfo)
        {
            // Reported before loading so the user sees progress during the possibly slow lookup.
            args.Progress?.Report(new ProcessingProgress() { Message = string.Format("Mandant wird überprüft.") });
            try
            {
                // A passed info is reused only if it matches the requested MandantPath.
                // args.IsApprovalModuleActive is recomputed only on reload, so otherwise the
                // caller's value stands.
                if (mandantInfo == null || mandantInfo.MandantPath != args.MandantPath)
                {
                    // ConfigureAwait(false) lets the rest of this method run on a thread-pool
                    // thread.
                    mandantInfo = await Task.Run(() => _accounting.GetMandantInfo(args.MandantPath)).ConfigureAwait(false);
                    args.IsApprovalModuleActive = IsApprovalModuleActive(mandantInfo);
                }
            }
            // Settings that failed to reload for the requested path are not replaced by those of
            // another client.
            catch { mandantInfo = null; }

            // A failed load and a thrown exception both end here with the same message, and the
            // original exception is discarded.
            if (mandantInfo == null)
            {
                throw new ApplicationException("Mandantinformationen konnten nicht geladen werden.");
            }

            // Only null is rejected here; later file operations rely on this path.
            if (mandantInfo.EffectiveFilingPath == null)
            {
                throw new ApplicationException("Der Mandant hat keinen Ablagepfad definiert.");
            }

            return mandantInfo;
        }

        /// <summary>
        /// Counts only top-level PDF files in the effective filing path plus the private path, if
        /// one is set and exists. No licence or a limit of zero or less means unlimited.
        /// </summary>
        private void CheckDocumentLimitation(MandantInfo mandantInfo)
        {
            if (!_license.HasLicense || _license.DocumentLimitationPerMandant <= 0)
            {
                return;
            }

            int filingCount = 0;

            filingCount += Directory.GetFiles(mandantInfo.EffectiveFilingPath, "*.pdf", SearchOption.TopDirectoryOnly).Length;

            if (!string.IsNullOrEmpty(mandantInfo.PrivateFilingPath) && Directory.Exists(mandantInfo.PrivateFilingPath))
            {
                filingCount += Directory.GetFiles(mandantInfo.PrivateFilingPath, "*.pdf", SearchOption.TopDirectoryOnly).Length;

            }

            // The check uses >=, so with a limit of 100, 60 filed plus 40 private files block the
            // next filing.
            if (filingCount >= _license.DocumentLimitationPerMandant)
            {
                throw new ApplicationException(string.Format("Ablegen nicht möglich. Die maximale Anzahl an Belegen ({0}) wurde für diesen Mandanten erreicht.", _license.DocumentLimitationPerMandant));
            }
        }

        private async Task ExecuteApprovalProcessAsync(ProcessingArgumentsBase args, string exportFilePath, int editResponsibleUserId, int editResponsibleUserApprovalStateId, bool isRestartApproval)
        {
            // The dialog runs if the module is active or the type is None, ArchivePreapproved or
            // the repeat type. Otherwise only a restart approval fails; other types skip silently.
            if (args.IsApprovalModuleActive || args.ProcessingType == ProcessingType.None || args.ProcessingType == ProcessingType.ArchivePreapproved || args.ProcessingType == ProcessingType.ArchiveRepeatPreapprovalOrApproval)
            {
                try
                {
                    await _erpInteraction.CheckAccountStateAsync();
                    await _erpInteraction.ShowPrepareVendorInvoiceDialogAsync(args.Progress, editResponsibleUserId, editResponsibleUserApprovalStateId, isRestartApproval, args.IsApprovalModuleActive);
                }
                catch (Exception)
                {
                    // The export file is removed before rethrowing, so a cancelled dialog leaves
                    // no partial export behind.
                    File.Delete(exportFilePath);
                    throw;
                }

            }
            else if (isRestartApproval)
            {
                throw new ApplicationException("Genehmigungsmodul ist nicht aktiviert!");
            }
        }

        private async Task<string> SignPDFAsync(ProcessingArgumentsBase args, string fileName, string exportFilePath, bool disabledLtv)
        {

            // Signing is mandatory in the Pritemex build. Elsewhere the licence can disable it.
            if (ArchivarVersionHelper.IsPritemexArchivar() || !_license.IsSignatureDisabled)
            {
                args.Progress?.Report(new ProcessingProgress() { Message = string.Format("Beleg{0} wird signiert.", GetDocIdText(args.DocumentIdentifier)) });

                var signFilePath = _appDataHandler.BuildPath(string.Format("{0}-signed.pdf", fileName));

                try
                {
                    // Task.Run unwraps the async SignAsync, so failures from inside it reach the
                    // catch below.
                    await Task.Run(() => _pdfSigner.SignAsync(exportFilePath, signFilePath, disabledLtv));
                }
                catch (Exception ex)
                {
                    var message = string.Format("Fehler beim Signieren des Belegs {0}.", args.DocumentIdentifier);
                    if (ex is System.Net.WebException)
                    {
                        // A WebException is taken as an unreachable time server, and the user is
                        // asked to retry later.
                        message += " Zeitserver ist temporär nicht erreichbar. Bitte versuchen Sie es später nochmals.";
                    }
                    throw new ApplicationException(message, ex);
                }
                finally
                {
                    // The unsigned export is deleted even when signing fails. On success the
                    // returned path becomes the signed copy.
                    File.Delete(exportFilePath);
                    exportFilePath = signFilePath;

                }
            }

            // When signing is skipped, the unsigned export path comes back unchanged.
            return exportFilePath;
        }

        private async Task StoreDocumentAsync(string destinationPath, string exportFilePath, string workfileBackupPath, int[] pages, bool overwrite)
        {
            // The target folder is created if missing, so a new filing structure needs no
            // preparation.
            var targetDirectory = Path.GetDirectoryName(destinationPath);
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }


            // Backupfile vom Beleg in der Ablage erstellen
            var destinationBackupPath = _appDataHandler.BuildPath(string.Format("{0}-destination_backup.pdf", Path.GetFileNameWithoutExtension(destinationPath)));
            // Lets the rollback tell "there was no earlier file" apart from "restore the earlier
            // version".
            bool destinationFileAlreadyExists = false;
            try
            {
                // If the export file is missing, nothing is copied and the method still goes on to
                // the web requests.
                if (File.Exists(exportFilePath))
                {
                    if (File.Exists(destinationPath))
                    {
                        destinationFileAlreadyExists = true;
                        // The filed version is saved before it is replaced, so a failed web
                        // request can restore it.
                        File.Copy(destinationPath, destinationBackupPath, true);
                    }

                    if (overwrite)
                    {
                        // Overwrite copies and then deletes the export file. A new filing moves
                        // the file instead.
                        File.Copy(exportFilePath, destinationPath, true);
                        File.Delete(exportFilePath);
                    }
                    else
                    {
                        File.Move(exportFilePath, destinationPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // The original text is kept only for lock violations, which name the file; other
                // errors get a generic note.
                var msg = ExceptionHelperEx.IsFileLockViolation(ex) ? ex.Message : "Es ist ein unbekannter Fehler aufgetreten.";

                ExceptionHelperEx.SetMessage(ex, "Beleg kann nicht abgelegt werden." + Environment.NewLine + Environment.NewLine + msg);

                throw ex;
            }

            try
            {
                // The web requests run only once the file is in place. If they fail, the earlier
                // version is restored or the new file is removed, and the original exception is
                // rethrown.
                await _erpInteraction.ExecuteWebRequestsAsync(IsPreApprovalFile);
            }
            catch (Exception)
            {
                try
                {
                    // falls solch ein Backupfile existiert, alten Zustand wiederherstellen
                    if (File.Exists(destinationBackupPath))
                    {
                        File.Copy(destinationBackupPath, destinationPath, true);
                        File.Delete(destinationBackupPath);
                    }
                    else if (!destinationFileAlreadyExists && File.Exists(destinationPath))
                    {
                        File.Delete(destinationPath);
                    }
                }
                catch (Exception e)
                {
                    // A failed restore is only logged, so the web request error stays the one the
                    // caller sees.
                    _exceptionUtility.LogException(e, "DocumentService.StoreDocumentAsync() --> Restore Backup File");
                }

                throw;
            }

            try
            {
                // Pages are removed from the source only after filing and the web requests have
                // succeeded, so the filed document is already final.
                await Task.Run(() => _pdfHandler.RemovePages(FilePath, pages));
            }
            catch (Exception ex)
            {
                // A lock violation keeps its message and leaves the source file as it is. Other
                // errors restore the source from the work backup and are wrapped in an
                // ApplicationException.
                var reason = "Es ist ein unbekannter Fehler aufgetreten.";

                if (ExceptionHelperEx.IsFileLockViolation(ex))
                {
                    reason = ex.Message;
                }
                else
                {
                    // probiere geöffnetes File wiederherzustellen
                    RestoreBackupFile(workfileBackupPath);

                    ex = new ApplicationException("", ex);
                }

                // The message states that filing itself succeeded, so the user does not file the
                // same document twice.
                ExceptionHelperEx.SetMessage(ex, "Die ausgewählten Seiten konnten nicht aus der geöffneten Pdf Datei entfernt werden." + Environment.NewLine + "Der Beleg wurde jedoch erfolgreich abgelegt." + Environment.NewLine + Environment.NewLine + reason);

                throw ex;
            }

            // remove backup of destination file, because the file was processed successfully
            if (!string.IsNullOrEmpty(destinationBackupPath) && File.Exists(destinationBackupPath))
            {
                // The destination backup is deleted only on full success. After a failed page
                // removal it stays in the app data folder.
                File.Delete(destinationBackupPath);
            }
        }

        /// <summary>
        /// Copies the work backup over FilePath. Failures are logged together with the user name
        /// rather than thrown, so the caller's original error still surfaces.
        /// </summary>
        private void RestoreBackupFile(string workfileBackupPath)
        {
            try
            {
                File.Copy(workfileBackupPath, FilePath, true);
            }
            catch (Exception e)
            {
                _exceptionUtility.LogException(e, Environment.UserName + ": DocumentService.RestoreBackupFile()");
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. Any exception from the background
        /// work is caught here and logged.
        /// </summary>
        private async void CheckAndSetDocIdIfNotExists(string mandantPath, string pwd, string documentIdentifier)
        {
            try
            {
                //asynchron Belegnr überprüfen und ggbf. eintragen (am Ende, um das Ablegen nicht warten lassen)
                await Task.Run(() =>
                {
                    // Runs on the thread pool after filing has finished, so the filing result does
                    // not wait on the accounting lookup.
                    _accounting.CheckAndSetDocIdIfNotExists(mandantPath, pwd, documentIdentifier);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _exceptionUtility.LogException(ex, Environment.UserName + ": DocumentService.CheckAndSetDocIdIfNotExists()");
            }
        }

        /// <summary>
        /// Returns the id with a leading space for use in messages, e.g. "4711" gives " 4711".
        /// Null, empty or "0" give "", so the text reads "Beleg wird …".
        /// </summary>
        private string GetDocIdText(string docId)
        {
            if (string.IsNullOrEmpty(docId) || docId == "0")
            {
                return "";
            }
            return " " + docId;
        }
    }
}
