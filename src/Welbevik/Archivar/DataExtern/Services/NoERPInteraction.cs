/*
 * Drives one document through filing and an optional approval or pre-approval round. It keeps the
 * document's state in fields that a fixed sequence of interface calls fills and reads.
 * DetermineDestinationPathAsync resets that state and picks the target path.
 * CheckAccountStateAsync then reads the booking type and account state from accounting, and
 * ShowPrepareVendorInvoiceDialogAsync needs that type before it loads invoice data, fetches
 * responsible users from the web service and lets the approval selector decide. Later,
 * FinalizeFile sets the PDF title, and ExecuteWebRequestsAsync sends emails or saves approval
 * states, renames a new pre-approval file to its id, exports data and clears the mandant id.
 * Errors that must stop the run are thrown as ApplicationException or AbortException, while
 * preset, title, rename, export and cleanup errors are only logged.
 */
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.DataExtern.UI;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.DataExtern.Webservice.Response;
using Welbevik.Archivar.Documents;
using Welbevik.Archivar.Pdf;
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Security;
using Welbevik.Archivar.Settings;
using Welbevik.Archivar.UIServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Welbevik.Archivar.DataExtern.Services
{
    /// <summary>
    /// Every non-readonly field is per-document state written by one interface method and read by
    /// later ones, so an instance handles one document at a time and the calls must come in their
    /// pipeline order.
    /// </summary>
    public class NoERPInteraction : IERPInteraction
    {
        /// <summary>
        /// Injected services; the constructor rejects a null for each of them.
        /// </summary>
        private readonly IAccounting _accounting;
        private readonly IExceptionUtility _exceptionUtility;
        private readonly IPdfHandler _pdfHandler;
        private readonly ISettings _settings;
        private readonly IDialogService _dialogService;
        private readonly ICustomerSymmetricKeyService _customerSymmetricKey;
        private readonly global::Archivar.DataExtern.Services.IApprovalSelector _approvalSelector;
        private readonly IExternWebservice _webService;
        private readonly IJsonFileService _jsonFileService;

        /// <summary>
        /// Loaded from accounting for non-pre-approval runs in ShowPrepareVendorInvoiceDialogAsync,
        /// or later in ExportData. It stays null for pre-approvals, and then the invoice
        /// placeholders in GetFormattedEmailValue are replaced by nothing.
        /// </summary>
        private InvoiceDocumentInformation _invoiceDocumentInformation;
        /// <summary>
        /// Users returned by the web service. Their SendEmail flags decide whether
        /// ExecuteWebRequestsAsync mails them or only saves approval states. The field is null
        /// until ShowPrepareVendorInvoiceDialogAsync loads them, and it stays null when the
        /// approval is skipped.
        /// </summary>
        private List<ResponsibleUser> _responsibleUsers;

        /// <summary>
        /// Kept from ShowPrepareVendorInvoiceDialogAsync so that ExecuteWebRequestsAsync,
        /// SendEmails and DeletePreApproval can report progress without their own parameter.
        /// </summary>
        private IProgress<ProcessingProgress> _progress;

        private MandantInfo _mandantInfo;
        /// <summary>
        /// Loaded in ShowPrepareVendorInvoiceDialogAsync. It is null when loading failed, which is
        /// why every read of it is null-conditional.
        /// </summary>
        private MandantPreset _preset;
        /// <summary>
        /// Chosen by DetermineDestinationPathAsync. For a new pre-approval it may end with the
        /// literal "{PreApprovalId}_Archivar-Vorgenehmigung.pdf", which ExecuteWebRequestsAsync
        /// replaces once the web service has returned an id.
        /// </summary>
        private string _destinationFilePath;
        private string _documentIdentifier;
        private bool _isRestartApproval;
        private bool _isApprovalModuleActive;
        /// <summary>
        /// True for both pre-approval processing types. It turns off the account check, the invoice
        /// lookup, the PDF title and the template-based email subject.
        /// </summary>
        private bool _isPreApproval;
        private ProcessingType _processingType;
        /// <summary>
        /// Result of the approval selector. It is null until SelectApproval runs, and
        /// ExecuteWebRequestsAsync cannot save approval states without it.
        /// </summary>
        private IApprovalSetNameAndDescriptionViewModel _approvalSettings;
        /// <summary>
        /// Passed through to the web service. A value of zero or less makes SelectApproval require
        /// an approval when an existing pre-approval is repeated.
        /// </summary>
        private int _editResponsibleUserApprovalStateId;
        private bool _isPrivateDocument;
        /// <summary>
        /// Id parsed from a pre-approval file name by CanProcessPreApprovalAsync.
        /// DetermineDestinationPathAsync resets it to 0, so the id only survives if the check runs
        /// after that reset.
        /// </summary>
        private int _filePreApprovalId;
        private string _approvalComment;
        private string _preApprovalSubject;
        /// <summary>
        /// Id of an existing pre-approval or approval. It is used for the repeat path and for
        /// deletion, and it is sent to the web service.
        /// </summary>
        private int _preOrApprovalId;
        /// <summary>
        /// Booking type from the account state. It stays null for pre-approval types or when no
        /// state is found, and ShowPrepareVendorInvoiceDialogAsync refuses non-pre-approvals
        /// without it.
        /// </summary>
        private PelriroBuchungType? _buchType;
        /// <summary>
        /// Set by CheckAccountStateAsync when the account check fails for ArchivalFile or
        /// ArchivePreapprovalFile. It skips the approval selection and the approval web requests,
        /// while filing and export go on.
        /// </summary>
        private bool _skipApproval;

        /// <summary>
        /// Each dependency is required. A null throws ArgumentNullException without a parameter
        /// name.
        /// </summary>
        public NoERPInteraction(
            IAccounting accounting,
            IExceptionUtility exceptionUtility,
            IPdfHandler pdfHandler,
            ISettings settings,
            IDialogService dialogService,
            ICustomerSymmetricKeyService symmetricKeyService,
            global::Archivar.DataExtern.Services.IApprovalSelector approvalSelector,
            IExternWebservice webService,
            IJsonFileService jsonFileService)
        {
            _accounting = accounting ?? throw new ArgumentNullException();
            _exceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
            _pdfHandler = pdfHandler ?? throw new ArgumentNullException();
            _settings = settings ?? throw new ArgumentNullException();
            _dialogService = dialogService ?? throw new ArgumentNullException();
            _customerSymmetricKey = symmetricKeyService ?? throw new ArgumentNullException();
            _approvalSelector = approvalSelector ?? throw new ArgumentNullException();
            _webService = webService ?? throw new ArgumentNullException();
            _jsonFileService = jsonFileService ?? throw new ArgumentNullException();
        }

        #region Property

        /// <summary>
        /// Asks the settings for the preset of the current mandant path, which needs _mandantInfo
        /// from DetermineDestinationPathAsync. Any exception, including a null _mandantInfo, is
        /// logged and turned into a null result.
        /// </summary>
        private async Task<MandantPreset> LoadPreset()
        {
            try
            {
                return await _settings.GetPresetFromMandantPathAsync(_mandantInfo.MandantPath);
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: NoERPInteraction.{nameof(LoadPreset)}()");
            }
            return null;
        }

        /// <summary>
        /// Returns the SMTP setting chosen in the preset as encrypted JSON, or null when there is
        /// no preset, no selected Guid, no settings or no matching id. SendEmails passes the result
        /// on unchanged.
        /// </summary>
        private string GetPresetSMTPServerJson()
        {
            // A null Guid and Guid.Empty both count as no selection.
            if (_preset?.SelectedSMTPSettingGuid != null &&
                _preset.SelectedSMTPSettingGuid != Guid.Empty)
            {
                if (_settings?.SMTPSettings?.Count > 0)
                {
                    // If ids repeat, the first match wins.
                    var setting = _settings.SMTPSettings.FirstOrDefault(s => s.Id == _preset.SelectedSMTPSettingGuid);
                    if (setting != null)
                    {
                        // The setting is serialized and then encrypted with the customer key, so
                        // only ciphertext leaves this method.
                        var json = global::Archivar.DataExtern.JsonHelper.SerializeJson(setting);
                        var key = _customerSymmetricKey.Key;
                        return SymmetricDataManager.Encrypt(json, key);
                    }
                }
            }
            return null;
        }

        #endregion

        #region Interface

        /// <summary>
        /// First call for each document. It clears what earlier documents left in the fields and
        /// then picks the path by processing type: a new pre-approval path under
        /// EffectiveFilingPath, the existing file of preOrApprovalId for a repeat, or otherwise a
        /// path built from the private flag, identifier and both filing paths.
        /// </summary>
        public async Task<string> DetermineDestinationPathAsync(
            MandantInfo mandantInfo,
            string documentIdentifier,
            IProgress<ProcessingProgress> progress,
            bool isPrivateDocument,
            ProcessingType processingType,
            int preOrApprovalId,
            string existingApprovalComment)
        {
            // Reset here, so a pre-approval id that CanProcessPreApprovalAsync stored before this
            // call is lost.
            _filePreApprovalId = 0;
            _preOrApprovalId = preOrApprovalId;
            _isRestartApproval = false;
            _isApprovalModuleActive = false;
            _approvalSettings = null;
            _buchType = null;
            _skipApproval = false;
            // The caller's existing comment seeds the selector, which may replace it in
            // SelectApproval.
            _approvalComment = existingApprovalComment;
            _preApprovalSubject = null;
            _responsibleUsers = null;
            _invoiceDocumentInformation = null;

            _processingType = processingType;
            // Both pre-approval types count as pre-approval, including a repeated approval.
            _isPreApproval = _processingType == ProcessingType.ArchivePreapproved ||
                _processingType == ProcessingType.ArchiveRepeatPreapprovalOrApproval;
            _isPrivateDocument = isPrivateDocument;
            _documentIdentifier = documentIdentifier;

            _mandantInfo = mandantInfo;
            if (_processingType == ProcessingType.ArchivePreapproved)
            {
                _destinationFilePath = PelriroFilingHelper.GetPreApprovalDestinationPath(mandantInfo.EffectiveFilingPath);

            }
            else if (_processingType == ProcessingType.ArchiveRepeatPreapprovalOrApproval)
            {
                _destinationFilePath = PelriroFilingHelper.GetEffectivePreApprovalFilePath(preOrApprovalId, mandantInfo.EffectiveFilingPath);
            }
            else
            {
                _destinationFilePath = PelriroFilingHelper.GetEffectiveDestinationPath(
                    isPrivateDocument,
                    documentIdentifier,
                    mandantInfo.EffectiveFilingPath,
                    mandantInfo.PrivateFilingPath);
            }

            // No asynchronous work happens here; the awaited completed task only fits the async
            // signature.
            await Task.CompletedTask;
            return _destinationFilePath;
        }

        /// <summary>
        /// Reads the document's account state from accounting, keeps its booking type, and either
        /// passes, throws, or marks the approval as skipped.
        /// </summary>
        public async Task CheckAccountStateAsync()
        {
            // Pre-approvals have no accounting document yet, so _buchType stays null.
            // ShowPrepareVendorInvoiceDialogAsync accepts that because it loads no invoice data
            // for them.
            if (_processingType == ProcessingType.ArchivePreapproved ||
                _processingType == ProcessingType.ArchiveRepeatPreapprovalOrApproval)
            { return; }

            var state = await _accounting
                .GetDocumentAccountStateAsync(
                    _mandantInfo,
                    _documentIdentifier,
                    _mandantInfo.ApprovalSageAccountsInfo)
                .ConfigureAwait(false);
            // The type is taken before the null check, so it stays null when the document is not
            // found.
            _buchType = state?.Type;
            if (state == null)
            {
                throw new ApplicationException(string.Format("Beleg {0} in PELRIRO nicht gefunden.", _documentIdentifier));
            }
            else if (state.CheckAccountState(_mandantInfo.ApprovalSageAccountsInfo))
            {
                // A passing account check ends here with _skipApproval still false.
                return;
            }
            else if (state.HasErrors)
            {
                // Errors reported by the state are raised only after the account check has failed.
                throw new ApplicationException(state.ErrorMessage);
            }

            // A failed check without errors only marks the approval as skipped for these two
            // types. For any other type the method then returns with nothing set.
            if (_processingType == ProcessingType.ArchivalFile ||
                _processingType == ProcessingType.ArchivePreapprovalFile)
            {
                if (!state.CheckAccountState(_mandantInfo.ApprovalSageAccountsInfo))
                {
                    _skipApproval = true;
                }
            }
        }

        /// <summary>
        /// Loads the preset, invoice data and responsible users, and then lets the user choose the
        /// approval. It ends normally only when the user confirms or the approval is skipped.
        /// Aborts and deletions come back as exceptions.
        /// </summary>
        public async Task ShowPrepareVendorInvoiceDialogAsync(
            IProgress<ProcessingProgress> progress,
            int editResponsibleUserId,
            int editResponsibleUserApprovalStateId,
            bool isRestartApproval,
            bool isApprovalModuleActive)
        {
            _progress = progress;
            _isRestartApproval = isRestartApproval;
            _isApprovalModuleActive = isApprovalModuleActive;
            _editResponsibleUserApprovalStateId = editResponsibleUserApprovalStateId;
            _preset = await LoadPreset();

            if (_isPreApproval)
            {
                _invoiceDocumentInformation = null;
            }
            else
            {
                // CheckAccountStateAsync must have found the document first, or there is no
                // booking type to query invoice data with.
                if (!_buchType.HasValue)
                {
                    throw new ApplicationException("Der Buchungstyp von diesem Beleg konnte nicht ermittelt werden.");
                }
                progress?.Report(new ProcessingProgress { Message = "PELRIRO wird abgefragt." });
                _invoiceDocumentInformation = await _accounting
                    .GetInvoiceDocumentInformationAsync(_mandantInfo, _documentIdentifier, _buchType.Value)
                    .ConfigureAwait(false);
                if (_invoiceDocumentInformation == null)
                {
                    throw new ApplicationException(string.Format("Beleg {0} in PELRIRO nicht gefunden.", _documentIdentifier));
                }
            }

            //hat nur der Accountstate nicht gestimmt? , dann abbrechen
            if (_skipApproval == true)
            {
                // Invoice data is already loaded at this point, so the title and export still have
                // it, while _responsibleUsers stays null and no dialog is shown.
                return;
            }

            progress?.Report(new ProcessingProgress { Message = "Zuständige werden abgefragt." });
            // The users are copied into a list, but the list holds the same user objects, so
            // SetSendEmailState changes the objects the web service returned.
            var approvalSettings = await _webService.LoadApprovalSettings();
            _responsibleUsers = approvalSettings?.ResponsibleUsers?.ToList();

            // Checked after loading and before the user check, so an expired key is reported as
            // such and not as missing users.
            if (_webService.IsAccessKeyExpired)
            {
                throw new ApplicationException($"Der Schlüssel für die Datenbank ist abgelaufen.");
            }

            // An empty or null user list stops the run. The message names the preset and asks to
            // record a responsible user or to turn off the module, also naming pre-approval when
            // it is one.
            if (_responsibleUsers == null || !_responsibleUsers.Any())
            {
                if (_isPreApproval)
                {
                    throw new ApplicationException(
                    $"Es sind noch keine Zuständigen erfasst.{Environment.NewLine}" +
                    $"Da die Vorgenehmigung aktiviert ist müssen sie entweder einen Zuständigen erfassen " +
                    $"oder für diesen Mandanten ({_preset?.Name}) die Vorgenehmigung und das Genehmigungsmodul " +
                    $"deaktivieren.");
                }
                else
                {
                    throw new ApplicationException(
                        $"Es sind noch keine Zuständigen erfasst.{Environment.NewLine}" +
                        $"Da das Genehmigungsmodul aktiviert ist müssen sie entweder einen Zuständigen erfassen " +
                        $"oder für diesen Mandanten ({_preset?.Name}) das Genehmigungsmodul deaktivieren.");
                }
            }
            progress?.Report(new ProcessingProgress { Message = "Auswahl der Zuständigen." });
            // Only users flagged here or by the selector get emails in ExecuteWebRequestsAsync.
            SetSendEmailState(_responsibleUsers, editResponsibleUserId);

            //Departments
            var preselectedGroupId = 0;
            if (_preset != null)
            {
                preselectedGroupId = _preset.SelectedApprovalGroupId;
            }
            var confirmed = await SelectApproval(approvalSettings?.Departments?.ToList(), preselectedGroupId);

            // AbortProcess always throws AbortException(false), so declining ends the run by
            // exception rather than by a return value.
            if (!confirmed)
            {
                AbortProcess(progress);
            }
        }

        /// <summary>
        /// Writes the PDF title from the attachment-name template, for example
        /// "{BelegNr}_{Mandant}" with document 4711 and mandant "Nord" gives "4711_Nord". Here
        /// isPdfFile is false, so no ".pdf" is added. Pre-approvals get no title, and failures are
        /// only logged.
        /// </summary>
        public void FinalizeFile(string path)
        {
            try
            {
                if (!_isPreApproval)
                {
                    _pdfHandler.SetDocumentTitleAttribute(
                    path,
                    GetFormattedEmailValue(_settings.EmailAttachmentName, _documentIdentifier, _mandantInfo.Name, _preset?.Name));
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"NoERPInteraction.FinalizeFile()");
            }
        }

        /// <summary>
        /// Runs the web side after filing: emails or saved approval states, the pre-approval
        /// rename, or a document-number update for a pre-approval file. Export and mandant cleanup
        /// run only when nothing was thrown.
        /// </summary>
        public async Task ExecuteWebRequestsAsync(bool isPreApprovalFile)
        {
            // Stays the destination path unless the pre-approval rename succeeds, and it is the
            // path handed to the export.
            var realFilePath = _destinationFilePath;
            int newPreApprovalId = 0;
            var hasError = false;
            try
            {
                // A pre-approval always goes here; a normal approval only when the module is
                // active and the account check did not skip it. When neither applies, a
                // pre-approval file only gets its document number updated.
                if (_isPreApproval || (_isApprovalModuleActive && !_skipApproval))
                {
                    //Vorgenehmigung/Genehmigung mit Mail versenden oder nur webrequest bei normalen Archivvorgang.
                    var approval = _isPreApproval ? "Vorgenehmigung" : "Genehmigung";
                    // _responsibleUsers is non-empty here because
                    // ShowPrepareVendorInvoiceDialogAsync throws otherwise. If no user is flagged
                    // for email, the states are only saved.
                    if (_responsibleUsers.Any(ru => ru.SendEmail))
                    {
                        newPreApprovalId = await SendEmails(approval);
                    }
                    else
                    {
                        _progress?.Report(new ProcessingProgress { Message = $"{approval} wird gespeichert." });
                        // Without a selection result there is nothing to save, so the run fails
                        // with an ApplicationException.
                        if (_approvalSettings != null)
                        {
                            newPreApprovalId = await _webService.ResetApprovalStates(
                                _mandantInfo,
                                _documentIdentifier,
                                _approvalComment,
                                _approvalSettings,
                                _editResponsibleUserApprovalStateId,
                                _isPreApproval,
                                _preOrApprovalId,
                                _filePreApprovalId
                                );
                        }
                        else
                        {
                            throw new ApplicationException(
                                $"Fehler bei der {approval}! Der Beleg {_documentIdentifier} wurde nicht genemigt.");
                        }
                    }

                    // Example: "…\{PreApprovalId}_Archivar-Vorgenehmigung.pdf" with id 57 becomes
                    // "…\57_Archivar-Vorgenehmigung.pdf", which GetPreApprovalIdFromFilePath can
                    // later parse back to 57.
                    if (_isPreApproval &&
                        newPreApprovalId > 0 &&
                        _destinationFilePath.EndsWith("{PreApprovalId}_Archivar-Vorgenehmigung.pdf"))
                    {
                        try
                        {
                            //jetzt noch die preApprovalId in den Dateinamen einfügen, da diese erst davor erstellt wird.
                            realFilePath = _destinationFilePath.Replace("{PreApprovalId}", newPreApprovalId.ToString());
                            // A failed move is only logged, so processing goes on. realFilePath
                            // then goes back to the old name, so the export reports the file
                            // that exists.
                            File.Move(_destinationFilePath, realFilePath);
                        }
                        catch (Exception ex)
                        {
                            realFilePath = _destinationFilePath;
                            _exceptionUtility?.LogException(ex, $"NoERPInteraction.ExecuteWebRequests()");
                        }
                    }
                }
                else if (isPreApprovalFile)
                {
                    await UpdatePreApprovalBelegNr();
                }
            }
            catch
            {
                // Any exception, including a user abort from SendEmails, marks the run as failed
                // so the finally block skips export and cleanup. The bare throw keeps the original
                // exception.
                hasError = true;
                throw;
            }
            finally
            {
                if (!hasError)
                {
                    if (_settings?.ExportData?.IsActive == true)
                    {
                        await ExportData(_progress, realFilePath, _settings,
                            _mandantInfo, _documentIdentifier, _isPrivateDocument, newPreApprovalId);
                    }
                    // This call is not awaited because the method is async void, so
                    // ExecuteWebRequestsAsync may return before the mandant id is cleared.
                    ClearSageMandantId(_mandantInfo);
                }
            }
        }

        /// <summary>
        /// Returns true when an existing pre-approval file may be filed into mandantId. It returns
        /// false only when the user declines to move a pre-approval from another mandant, and it
        /// throws on an unreadable id, a failed move, or a state that is still open or rejected.
        /// </summary>
        public async Task<bool> CanProcessPreApprovalAsync(string mandantId, string filepath)
        {
            int preApprovalId = GetPreApprovalIdFromFilePath(filepath);
            // Stored before validation, so an invalid id is kept as well; the later users check it
            // for a value above 0.
            _filePreApprovalId = preApprovalId;
            if (preApprovalId <= 0)
            {
                throw new ApplicationException("VorgenehmigungsId konnte nicht aus Dateiname ermittelt werden.");
            }

            // A pre-approval that belongs to another mandant can only be processed after it is
            // moved, which the user must confirm.
            if (!await _webService.PreApprovalMandantExistsAsync(preApprovalId, mandantId))
            {
                var confirm = await _dialogService.ShowConfirmation("Warnung",
                    $"Diese Vorgenehmigung wurde in einem anderen Mandanten erstellt." +
                    $"{Environment.NewLine}{Environment.NewLine}" +
                    $"Möchten Sie die Vorgenehmigung jetzt in den aktuellen Mandanten verschieben?" +
                    $"{Environment.NewLine}Ansonsten kann die Datei nicht verarbeitet werden.");
                if (confirm)
                {
                    if (!await _webService.UpdatePreApprovalMandantAsync(preApprovalId, mandantId))
                    {
                        throw new ApplicationException(
                            $"Die Vorgenehmigung konnte nicht in den aktuellen Mandanten verschoben werden." +
                            $"{Environment.NewLine}" +
                            $"Bitte versuchen Sie es nochmal.");
                    }
                }
                else { return false; }
            }

            // The state is checked only after any move, against the current mandant.
            if (!await _webService.CheckPreApprovalStateAsync(preApprovalId, mandantId))
            {
                throw new ApplicationException("Die Vorgenehmigung kann noch nicht abgelegt werden, " +
                    "da sie abgelehnt wurde oder noch offen ist.");
            }
            return true;
        }

        #endregion

        #region Helper

        /// <summary>
        /// Builds the attachment and subject, has the web service send the emails, and turns its
        /// result into a return value or an exception. It returns the new pre-approval id, or 0
        /// when none came back.
        /// </summary>
        private async Task<int> SendEmails(string approvalText)
        {
            string pdfBase64String = null;
            // In path-only mode no PDF content is sent. The destination path goes to the web
            // service instead.
            var emailOnlyWithPath = _mandantInfo.EmailSendOnlyPathToDocument;
            if (!emailOnlyWithPath)
            {
                var sendFile = true;
                // For a file too large for email the user is told, and the emails go out with
                // pdfBase64String still null.
                if (_pdfHandler.IsCurrentFileSizeToLargeForEmail(_destinationFilePath))
                {
                    sendFile = false;
                    await _dialogService.ShowMessage("Email Anhang",
                    "Der Beleg ist zu gross (grösser als 14 MB) um als Emailanhang versendet zu werden. Deshalb werden die Emails ohne Anhang versendet.");
                }
                if (sendFile)
                {
                    _progress?.Report(new ProcessingProgress { Message = "Pdf-Datei wird komprimiert." });
                    pdfBase64String = _pdfHandler.GetCompressedBase64String(_destinationFilePath);
                    // If compression yields nothing, the uncompressed file bytes are sent as
                    // Base64 instead.
                    if (string.IsNullOrEmpty(pdfBase64String))
                    {
                        byte[] bytes = File.ReadAllBytes(_destinationFilePath);
                        pdfBase64String = Convert.ToBase64String(bytes);
                    }
                }
            }

            _progress?.Report(new ProcessingProgress { Message = "Emails werden verschickt." });
            string attachmentName = null;
            string subjectText = null;
            // Template-based subject and attachment name apply only to normal approvals. A
            // pre-approval uses "Vorgenehmigung: " plus the subject from the selector, and
            // otherwise subjectText stays null.
            if (!_isPreApproval)
            {
                var presetName = _preset != null ? _preset.Name : null;
                subjectText = GetFormattedEmailValue(_settings.EmailSubjectText, _documentIdentifier, _mandantInfo.Name, presetName);
                if (!emailOnlyWithPath)
                {
                    // With isPdfFile true, a template such as "{BelegNr}" with document 4711
                    // becomes "4711.pdf".
                    attachmentName = GetFormattedEmailValue(_settings.EmailAttachmentName, _documentIdentifier, _mandantInfo.Name, presetName, true);
                }
            }
            else if (!string.IsNullOrWhiteSpace(_preApprovalSubject))
            {
                subjectText = "Vorgenehmigung: " + _preApprovalSubject;
            }

            var jsonSMTPLogin = GetPresetSMTPServerJson();

            var emailResult = await _webService.SendEmails(
                _responsibleUsers,
                _mandantInfo,
                jsonSMTPLogin,
                pdfBase64String,
                emailOnlyWithPath ? _destinationFilePath : null,
                _documentIdentifier,
                _approvalComment,
                _editResponsibleUserApprovalStateId,
                _isPreApproval,
                _preOrApprovalId,
                _filePreApprovalId,
                attachmentName,
                subjectText);
            var newPreApprovalId = emailResult.PreApprovalId ?? 0;
            // An application abort throws, with a different message when an approval is restarted,
            // and a user abort throws AbortException through AbortProcess. A failed send only
            // reports that it was skipped, and ContinueProcess or any unknown value reports
            // success.
            switch (emailResult.ResponseResult)
            {
                case EmailResponseResult.ApplicationAbortProcess:
                    if (_isRestartApproval)
                    {
                        throw new ApplicationException(
                            $"Fehler bei Emailversand! {approvalText} für den Beleg {_documentIdentifier} konnte nicht aktualisiert werden.");
                    }
                    throw new ApplicationException(
                        $"Fehler bei Emailversand! Beleg{(!string.IsNullOrEmpty(_documentIdentifier) ? " " + _documentIdentifier : "")} konnte nicht abgelegt werden.");
                case EmailResponseResult.FailedButContinueProcess:
                    _progress?.Report(new ProcessingProgress { Message = $"Emailversand übersprungen." });
                    break;
                case EmailResponseResult.UserAbortProcess:
                    AbortProcess(_progress);
                    break;
                case EmailResponseResult.ContinueProcess:
                default:
                    _progress?.Report(new ProcessingProgress { Message = $"Emails wurden erfolgreich versandt." });
                    break;
            }
            return newPreApprovalId;
        }

        /// <summary>
        /// Sends the document number for a pre-approval file. It does nothing unless
        /// CanProcessPreApprovalAsync stored an id above 0 and a document identifier exists.
        /// </summary>
        private async Task UpdatePreApprovalBelegNr()
        {
            if (_filePreApprovalId > 0 && !string.IsNullOrEmpty(_documentIdentifier))
            {
                await _webService.UpdatePreApprovalBelegNr(_mandantInfo.Id, _filePreApprovalId, _documentIdentifier);
            }
        }

        /// <summary>
        /// Example: "…\57_Archivar-Vorgenehmigung.pdf" gives the file name
        /// "57_Archivar-Vorgenehmigung.pdf", then "57", then 57. A missing suffix or a prefix that
        /// is not a number, such as the unreplaced "{PreApprovalId}", returns 0, and callers treat
        /// any value of 0 or less as invalid.
        /// </summary>
        private int GetPreApprovalIdFromFilePath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return 0;
            }
            // The suffix comparison is case-sensitive.
            if (!filePath.EndsWith("_Archivar-Vorgenehmigung.pdf"))
            {
                return 0;
            }
            var filename = Path.GetFileName(filePath);
            if (int.TryParse(filename.Replace("_Archivar-Vorgenehmigung.pdf", ""), out int id))
            {
                return id;
            }
            return 0;
        }

        /// <summary>
        /// Runs the accounting call on a thread-pool thread. As an async void method it cannot pass
        /// exceptions to its caller, so they are caught and logged here.
        /// </summary>
        private async void ClearSageMandantId(MandantInfo mandantInfo)
        {
            try
            {
                await Task.Run(() => _accounting.ClearSageMandantId(mandantInfo))
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}: NoERPInteraction.ClearSageMandantId()");
            }
        }

        /// <summary>
        /// Replaces the placeholders one after another in a fixed order, for example "Rechnung
        /// {RgNr} von {RgSteller}" with InvoiceNr "R-12" and Vendor "V1" gives "Rechnung R-12 von
        /// V1". Invoice placeholders become empty without invoice data, and a null template throws
        /// inside the try, so it is logged and null is returned.
        /// </summary>
        private string GetFormattedEmailValue(string rawValue, string documentIdentifier, string mandantName, string mandantDisplayName, bool isPdfFile = false)
        {
            try
            {
                if (rawValue.Contains("{BelegNr}"))
                {
                    rawValue = rawValue.Replace("{BelegNr}", documentIdentifier);
                }
                if (rawValue.Contains("{Mandant}"))
                {
                    rawValue = rawValue.Replace("{Mandant}", mandantName);
                }
                if (rawValue.Contains("{Anzeigename}"))
                {
                    rawValue = rawValue.Replace("{Anzeigename}", mandantDisplayName);
                }
                if (rawValue.Contains("{RgDatum}"))
                {
                    // The date uses the day-month-year format with dashes. {Betrag} below uses
                    // "N2", so the amount gets two decimals and the current culture's separators.
                    rawValue = rawValue.Replace("{RgDatum}", _invoiceDocumentInformation?.InvoiceDate.ToString("dd-MM-yyyy"));
                }
                if (rawValue.Contains("{RgNr}"))
                {
                    rawValue = rawValue.Replace("{RgNr}", _invoiceDocumentInformation?.InvoiceNr);
                }
                if (rawValue.Contains("{RgSteller}"))
                {
                    rawValue = rawValue.Replace("{RgSteller}", _invoiceDocumentInformation?.Vendor);
                }
                if (rawValue.Contains("{Betrag}"))
                {
                    rawValue = rawValue.Replace("{Betrag}", _invoiceDocumentInformation?.Amount.ToString("N2"));
                }
                if (rawValue.Contains("{Waehrung}"))
                {
                    rawValue = rawValue.Replace("{Waehrung}", _invoiceDocumentInformation?.Currency);
                }
                // The ".pdf" suffix check is case-sensitive, so "x.PDF" becomes "x.PDF.pdf".
                if (isPdfFile && !rawValue.EndsWith(".pdf"))
                {
                    rawValue = rawValue + ".pdf";
                }
                return rawValue;
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}:Webservice.GetFormattedEmailAttachmentName()");
            }
            return null;
        }

        /// <summary>
        /// Never returns normally. Code after a call to it does not run.
        /// </summary>
        private void AbortProcess(IProgress<ProcessingProgress> progress)
        {
            progress?.Report(new ProcessingProgress { Message = "Wird abgebrochen..." });
            throw new AbortException(false);
        }

        /// <summary>
        /// Gets invoice data if it is still missing and a booking type is known, then builds the
        /// export JSON and posts it to a URL or writes it to a folder. Every failure is only
        /// logged, so the export cannot fail the run.
        /// </summary>
        private async Task ExportData(
            IProgress<ProcessingProgress> progress,
            string filePath,
            ISettings settings,
            MandantInfo mandantInfo,
            string documentIdentifier,
            bool isPrivateDocument,
            int newPreApprovalId)
        {
            try
            {
                // Pre-approval runs keep _buchType null and are therefore exported without invoice
                // data.
                if (_invoiceDocumentInformation == null && _buchType.HasValue)
                {
                    _invoiceDocumentInformation = await _accounting
                        .GetInvoiceDocumentInformationAsync(mandantInfo, documentIdentifier, _buchType.Value)
                        .ConfigureAwait(false);
                }

                progress?.Report(new ProcessingProgress { Message = "Daten exportieren." });
                var exportDate = DateTime.Now;

                var jsonRequest = _jsonFileService.GetAutomaticApprovalExportJsonDataString(
                    this._responsibleUsers,
                    _invoiceDocumentInformation,
                    exportDate,
                    filePath,
                    documentIdentifier,
                    isPrivateDocument,
                    _isPreApproval,
                    newPreApprovalId,
                    _approvalSettings,
                    _approvalComment
                    );
                if (settings.ExportData.IsWebUrl)
                {
                    if (string.IsNullOrWhiteSpace(settings.ExportData.Path))
                    {
                        return;
                    }
                    using var httpClient = new System.Net.Http.HttpClient();

                    string webLogin = settings.ExportData.OptionalWebUserName + ":" + settings.ExportData.OptionalWebPassword;
                    // The Basic header is sent only when a user name or password is set. An empty
                    // half still joins with the colon, so user "u" and no password encode "u:".
                    if (!string.IsNullOrEmpty(settings.ExportData.OptionalWebUserName) ||
                        !string.IsNullOrEmpty(settings.ExportData.OptionalWebPassword))
                    {
                        var webLoginBytes = Encoding.ASCII.GetBytes(webLogin);
                        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                            "Basic",
                            Convert.ToBase64String(webLoginBytes));
                    }


                    using var httpContent = new System.Net.Http.StringContent(jsonRequest, Encoding.UTF8, "application/json");
                    await httpClient.PostAsync(settings.ExportData.Path, httpContent);
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(settings.ExportData?.Path))
                    {
                        return;
                    }

                    if (!Directory.Exists(settings.ExportData.Path))
                    {
                        Directory.CreateDirectory(settings.ExportData.Path);
                    }

                    // The file is named after the export time down to the second. If a file with
                    // that name already exists, this export is dropped rather than overwriting it.
                    var exportJsonFile = Path.Combine(settings.ExportData.Path, $"{exportDate:yyyy-MM-dd_HH-mm-ss}.json");
                    if (File.Exists(exportJsonFile))
                    {
                        return; //don't override
                    }
                    File.WriteAllText(exportJsonFile, jsonRequest);
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, $"{Environment.UserName}");
            }
        }

        /// <summary>
        /// Flags the one user being edited for email. An id of 0 or less means none, and if no user
        /// matches, nothing changes. The caller guarantees a non-empty list.
        /// </summary>
        private void SetSendEmailState(List<ResponsibleUser> responsibleUsers, int editResponsibleUserId)
        {
            if (editResponsibleUserId <= 0) { return; }
            foreach (var user in responsibleUsers)
            {
                if (user.Id == editResponsibleUserId)
                {
                    user.SendEmail = true;
                    break;
                }
            }
        }

        private async Task<bool> SelectApproval(List<ResponsibleUserDepartment> groups, int preselectedGroupId)
        {
            // Example: repeating pre-approval 12 without an edited approval state, where
            // _editResponsibleUserApprovalStateId is 0 or less, makes requireApproval true.
            var requireApproval = _isPreApproval && _preOrApprovalId > 0 && _editResponsibleUserApprovalStateId <= 0;
            var result = _approvalSelector.GetApprovalSelection(_invoiceDocumentInformation, _responsibleUsers, _approvalSettings, groups, preselectedGroupId, _isPreApproval, requireApproval, _approvalComment);
            // The selection, comment and subject are written back before the delete check, so
            // later steps see the user's choices even on deletion.
            _approvalSettings = result.SetNameResult;
            _approvalComment = result.Comment;
            _preApprovalSubject = result.PreApprovalSubject;
            if (result.StartDeletePreApproval)
            {
                // DeletePreApproval returns without throwing only when it is not a pre-approval or
                // there is no id. Then false makes the caller abort through AbortProcess.
                await DeletePreApproval(result.DeletedPreApprovalMoveFile);
                return false;
            }
            return result.StartProcess;
        }

        /// <summary>
        /// Deletes the pre-approval on the web service, then either moves its file to the preset's
        /// input folder as a backup or deletes the file. It ends the run with AbortException(true)
        /// after success, or with an ApplicationException when the web deletion fails.
        /// </summary>
        private async Task DeletePreApproval(bool moveFile)
        {
            if (_isPreApproval && _preOrApprovalId > 0)
            {
                _progress?.Report(new ProcessingProgress { Message = "Vorgnehemigung wird gelöscht..." });

                string defaultInputPath = null;
                if (moveFile)
                {
                    defaultInputPath = _preset?.DefaultInputPath;
                    // Without an input path the file cannot be moved. Declining aborts with
                    // nothing deleted, and accepting switches to deleting the file.
                    if (string.IsNullOrEmpty(defaultInputPath))
                    {
                        var confirm = await _dialogService.ShowConfirmation("Vorgenehmigung löschen",
                            $"Es wurde kein Belegeingangspfad für den Mandanten '{_preset?.Name}' in den Einstellungen gefunden. " +
                            $"Deshalb kann der Beleg nicht verschoben werden und wird gelöscht.{Environment.NewLine}" +
                            $"Möchten Sie trotzdem fortfahren?");
                        if (!confirm)
                        {
                            throw new AbortException(false);
                        }
                        else
                        {
                            moveFile = false;
                        }
                    }
                }

                // The file is touched only after the web deletion succeeded, so a failed deletion
                // leaves it in place.
                var result = await _webService.DeletePreApproval(_mandantInfo.Id, _preOrApprovalId);
                if (result)
                {
                    _progress?.Report(new ProcessingProgress { Message = "Vorgnehemigung erfolgreich gelöscht..." });

                    if (moveFile)
                    {
                        _progress?.Report(new ProcessingProgress { Message = "Vorgnehemigung wird in Belegeingang verschoben..." });
                        // The backup name is "Vorgenehmigung_Backup_", then the time as
                        // day.month.year_hour-minute-second, then the id from the current file
                        // name (0 when it cannot be parsed), then ".pdf".
                        var backUpDestinationFilePath = Path.Combine(
                            defaultInputPath,
                            $"Vorgenehmigung_Backup_{DateTime.Now.ToString("dd.MM.yyyy_HH-mm-ss")}_{GetPreApprovalIdFromFilePath(_destinationFilePath)}.pdf");
                        File.Move(_destinationFilePath, backUpDestinationFilePath);
                        await _dialogService.ShowMessage("Beleg wiederhergestellt",
                            $"Der Beleg wurde erfolgreich wiederhergestellt. {Environment.NewLine}" + backUpDestinationFilePath);
                        _progress?.Report(new ProcessingProgress { Message = "Vorgnehemigung erfolgreich wiederhergestellt..." });
                    }
                    else
                    {
                        _progress?.Report(new ProcessingProgress { Message = "Vorgnehemigungsbeleg wird gelöscht..." });
                        File.Delete(_destinationFilePath);
                        _progress?.Report(new ProcessingProgress { Message = "Vorgnehemigung erfolgreich gelöscht..." });
                    }
                    // AbortException(true) ends the run after a completed deletion. AbortProcess
                    // and the declined confirmation use false instead.
                    throw new AbortException(true);
                }
                else
                {
                    throw new ApplicationException("Die Vorgenehmigung konnte nicht gelöscht werden.");
                }
            }
        }
        #endregion
    }
}
