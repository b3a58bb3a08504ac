/*
 * Drives the filing of a page section of the open PDF for the currently selected mandant. Choosing
 * a mandant path starts a background lookup of its MandantInfo, and the result is applied on the
 * UI thread only if that path is still current. The command availability properties read that
 * info, the license, the document identifier and the PDF state. ProcessPreApprovalCommand and both
 * branches of ProcessCommand (new filing, or restart of an already filed receipt) end in
 * StartProcessOrApproval. That method saves pending PDF edits, reads the page section, fills the
 * arguments, calls the document service and reports progress in a dialog. Mediator messages and
 * accounting interop events keep the mandant, settings, license and document state in sync.
 */
using Archivar.UIBase;
using Archivar.UIBase.Auxiliary;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.DataExtern.Webservice.Auxiliary;
using Welbevik.Archivar.Documents;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Services;
using Welbevik.Archivar.Settings;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UIServices;
using Welbevik.Framework.UI.Commands;
using Welbevik.Framework.UI.MVVM;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Welbevik.Archivar.UI.ViewModels
{
    public class SectionProcessingViewModel : ViewModelBase
    {
        /// <summary>
        /// The injected services are null-checked once in the constructor and never reassigned.
        /// </summary>
        private readonly IDocumentService _documentService;
        private readonly IAccountingInterop _accountingInterop;
        private readonly IMandantSelector _mandantSelector;
        private readonly IAccounting _accounting;
        private readonly IExceptionUtility _exceptionUtility;
        private readonly ILicense _license;
        private readonly IDialogService _dialogService;
        private readonly IPdfInteractor _pdfInteractor;

        /// <summary>
        /// Controller of the current progress dialog, assigned in StartProcessOrApproval;
        /// ReportProgress uses it to update the message or to close the dialog on an error.
        /// </summary>
        private ProgressDialogController _controller;
        /// <summary>
        /// Info loaded for MandantPath; it is null while a lookup runs or after one failed, which
        /// keeps CanProcess and CanProcessPreApproval false.
        /// </summary>
        private MandantInfo? _selectedMandant = null;
        private bool _isPrivateDocument;
        private string? _mandantPath;
        /// <summary>
        /// Required by CanProcess; it is cleared after a successful run and whenever the mandant
        /// path changes.
        /// </summary>
        private string? _documentIdentifier;
        private bool _isProcessing;
        private bool _isMandantLoading;
        private bool _isMandantLoadingFailed;
        /// <summary>
        /// Set by each entry point before StartProcessOrApproval and reused as the progress dialog
        /// title and in the error message caption.
        /// </summary>
        private string? _progressTitle;
        /// <summary>
        /// Acts as a marker: ReportProgress drops a finished progress carrying exactly this text,
        /// so an abort produces no error dialog.
        /// </summary>
        private const string ABORTMESSAGE = "Prozess wird abgebrochen";

        public SectionProcessingViewModel(IDocumentService documentService,
                                          IAccountingInterop accountingInterop,
                                          IMandantSelector mandantSelector,
                                          IAccounting accounting,
                                          IExceptionUtility exceptionUtility,
                                          ILicense license,
                                          IDialogService dialogService,
                                          IPdfInteractor pdfInteractor)
        {
            // A null dependency aborts construction before any event or mediator subscription is
            // made.
            _documentService = documentService ?? throw new ArgumentNullException();
            _accountingInterop = accountingInterop ?? throw new ArgumentNullException();
            _mandantSelector = mandantSelector ?? throw new ArgumentNullException();
            _accounting = accounting ?? throw new ArgumentNullException();
            _exceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
            _license = license ?? throw new ArgumentNullException();
            _dialogService = dialogService ?? throw new ArgumentNullException();
            _pdfInteractor = pdfInteractor ?? throw new ArgumentNullException();

            // From here on, the interop can change MandantPath and DocumentIdentifier from outside
            // at any time.
            _accountingInterop.DocumentIdentifierReceived += DocumentIdentifierReceived;
            _accountingInterop.FilePathReceived += AccountingInterop_FilePathReceived;

            SelectMandantCommand = new RelayCommand(param => SelectMandant(), param => this.CanSelectMandant);
            ProcessCommand = AsyncCommand.Create(ProcessFile, param => CanProcess);
            ProcessPreApprovalCommand = AsyncCommand.Create(ProcessPreApproval, param => CanProcessPreApproval);
            // Reset shares the CanProcess predicate, so the identifier can only be cleared while a
            // run could also be started.
            ResetDocumentIdentifierCommand = new RelayCommand(param => ResetDocumentIdentifier(), param => this.CanProcess);

            Register();
        }

        public bool IsMandantLoading
        {
            get { return _isMandantLoading; }
            set
            {
                if (value == _isMandantLoading)
                    return;

                _isMandantLoading = value;
                OnPropertyChanged(nameof(IsMandantLoading));
            }
        }

        public bool IsMandantLoadingFailed
        {
            get { return _isMandantLoadingFailed; }
            set
            {
                if (value == _isMandantLoadingFailed)
                    return;

                _isMandantLoadingFailed = value;
                OnPropertyChanged(nameof(IsMandantLoadingFailed));
            }
        }

        public bool IsPrivateDocumentSelectionVisible
        {
            // False while _selectedMandant is null, so the private option is hidden during a
            // lookup and after a failed one.
            get => !string.IsNullOrEmpty(_selectedMandant?.PrivateFilingPath);
        }

        public bool IsPrivateDocument
        {
            get { return _isPrivateDocument; }
            set
            {
                if (value == _isPrivateDocument)
                    return;

                _isPrivateDocument = value;
                OnPropertyChanged(nameof(IsPrivateDocument));
            }
        }

        public string? MandantDisplay
        {
            get => BuildMandantDisplay();
        }

        public string? MandantPath
        {
            get
            {
                return _mandantPath;
            }
            set
            {
                if (value == _mandantPath)
                    return;

                // OnSelectedMandantChanged clears the identifier and _selectedMandant
                // synchronously and returns at its first await. The MandantDisplay notification
                // below therefore shows the bare file name until the lookup completes and may add
                // the archived suffix.
                _mandantPath = value;
                // update _selectedMandant, because it is shown on user interface
                OnSelectedMandantChanged();

                OnPropertyChanged(nameof(MandantDisplay));
                OnPropertyChanged(nameof(MandantPath));
            }
        }

        public ICommand SelectMandantCommand { get; }

        public bool CanSelectMandant
        {
            // The mandant cannot change during a run, because the run reads MandantPath and
            // _selectedMandant.
            get => !IsProcessing;
        }

        public string? DocumentIdentifier
        {
            get
            {
                return _documentIdentifier;
            }

            set
            {
                // There is no equality check, so every assignment raises the notifications, even
                // assigning the same value again.
                _documentIdentifier = value;
                OnPropertyChanged(nameof(DocumentIdentifier));
                OnPropertyChanged(nameof(IsFileOpen));
                ProcessPropertiesChanged();
            }
        }

        public bool IsFileOpen
        {
            // Read live from the PDF interactor; bindings only see a change when IsFileOpen is
            // raised (identifier change, document-opened message, finished mandant lookup).
            get => _pdfInteractor.IsFileOpen;
        }

        private bool CanProcessBase
        {
            // Shared precondition: no run, a non-empty display name (which needs a non-empty
            // MandantPath), an open file, and no pending lookup.
            get => !IsProcessing && !string.IsNullOrEmpty(MandantDisplay) && IsFileOpen && !IsMandantLoading;
        }

        public bool CanProcessPreApproval
        {
            // Pre-approval also needs the licensed external approval module and pre-approval
            // enabled on the loaded mandant. It needs no identifier. A file path ending in
            // "_Archivar-Vorgenehmigung.pdf" returns false, so that output cannot be pre-approved
            // again.
            get => CanProcessBase
                && _license is not null
                && _license.HasLicense
                && _license.IsExternApprovalModulActive
                && (_selectedMandant?.IsMandantPreApprovalActive ?? false)
                && !_documentService.FilePath.EndsWith("_Archivar-Vorgenehmigung.pdf");
        }

        public bool CanProcess
        {
            // The effective filing path check implies a loaded _selectedMandant, which ProcessFile
            // dereferences without a null check.
            get => CanProcessBase && !string.IsNullOrEmpty(DocumentIdentifier) && !string.IsNullOrEmpty(_selectedMandant?.EffectiveFilingPath);
        }

        public IAsyncCommand ProcessCommand { get; }
        public IAsyncCommand ProcessPreApprovalCommand { get; }
        public ICommand ResetDocumentIdentifierCommand { get; }

        public bool IsProcessing
        {
            get
            {
                return _isProcessing;
            }

            set
            {
                if (value == _isProcessing)
                    return;

                _isProcessing = value;
                OnPropertyChanged(nameof(IsProcessing));
                // Mirrored into the document service on every change.
                _documentService.IsProcessing = _isProcessing;
            }
        }

        private async Task ProcessFile()
        {
            // Decided per mandant and handed through to StartProcessOrApproval, which copies it
            // onto the arguments.
            var isApprovalModuleActive = _documentService.IsApprovalModuleActive(_selectedMandant);

            // Wenn neuer Beleg, diesen ablegen
            if (string.IsNullOrEmpty(PelriroFilingHelper.GetEffectiveFilePath(DocumentIdentifier, _selectedMandant.EffectiveFilingPath, _selectedMandant.PrivateFilingPath)))
            {
                // An empty effective file path means no filed receipt exists for this identifier
                // under the filing or private path, so it is filed as new. Otherwise the restart
                // dialog below decides how to update it.
                await Process(isApprovalModuleActive);
                return;
            }

            // Wenn Beleg existiert, diesen aktualisieren
            await RestartApprovalProcess(isApprovalModuleActive);
        }

        private async Task ProcessPreApproval()
        {
            var isApprovalModuleActive = _documentService.IsApprovalModuleActive(_selectedMandant);

            _progressTitle = "Beleg vorgenehmigen";
            // The base argument type suffices, because StartProcessOrApproval routes
            // ArchivePreapproved without a cast.
            ProcessingArgumentsBase args = new ProcessingArgumentsBase
            {
                ProcessingType = ProcessingType.ArchivePreapproved,
            };

            // Always true, so pending PDF edits are saved first, and after a failure that is not a
            // save failure the document is reopened.
            bool processFile = true;

            await StartProcessOrApproval(args, processFile, isApprovalModuleActive);
        }

        private async Task Process(bool isApprovalModuleActive)
        {
            _progressTitle = "Beleg ablegen";
            // ArchivalFile routes to ProcessAsync, which casts to ProcessingArguments; this type
            // carries the private-document flag.
            var args = new ProcessingArguments()
            {
                IsPrivateDocument = IsPrivateDocument,
                ProcessingType = ProcessingType.ArchivalFile
            };

            var processFile = true;

            await StartProcessOrApproval(args, processFile, isApprovalModuleActive);
        }

        /// <summary>
        /// Asks how to update an already filed receipt. IsProcessing is set here as well as in
        /// StartProcessOrApproval, so the buttons stay disabled while the option dialog is open.
        /// Choosing Cancel leaves the method without doing anything.
        /// </summary>
        private async Task RestartApprovalProcess(bool isApprovalModuleActive)
        {
            try
            {
                IsProcessing = true;
                // Set before the dialog opens, so the catch below can use it in its error caption.
                _progressTitle = isApprovalModuleActive ? "Genehmigung wiederholen" : "Beleg anpassen";

                // Aktualisieren durchführen
                var opt = await _dialogService.GetRestartDocumentOption(isApprovalModuleActive);
                // Returning inside the try still runs the finally, so IsProcessing is reset after
                // a cancel.
                if (opt == RestartApprovalDocumentOptions.Cancel) return;
                
                // Approval when the module is active, Correction otherwise; both route to
                // RestartProcessAsync with the cast to RestartProcessingArguments.
                var args = new RestartProcessingArguments()
                {
                    Option = opt,
                    ProcessingType = isApprovalModuleActive ? ProcessingType.Approval : ProcessingType.Correction
                };

                // Wenn der Beleg neu hochgeladen werden soll, diese option wählen
                var processFile = opt == RestartApprovalDocumentOptions.AppendToCurrentFile || opt == RestartApprovalDocumentOptions.ReplaceCurrentFile;

                // processFile is true only for the append and replace options, so other options
                // neither save pending edits nor reopen the document after a failure.
                // StartProcessOrApproval sets and resets IsProcessing itself.
                await StartProcessOrApproval(args, processFile, isApprovalModuleActive);

            }
            catch (Exception ex)
            {
                // StartProcessOrApproval handles its own run errors, so this catch receives
                // failures of the option dialog and anything escaping StartProcessOrApproval's
                // handler or finally.
                _exceptionUtility.LogException(ex, $"{Environment.UserName}: SectionProcessingViewModel.RestartApprovalProcess()");
                var progress = new ProcessingProgress()
                {
                    IsProgressFinished = true,
                    Message = "Ein unbekannter Fehler ist aufgetreten",
                    HasError = true
                };
                // A finished progress with HasError makes ReportProgress show a message titled
                // with _progressTitle.
                await ReportProgress(progress);
            }
            finally
            {
                IsProcessing = false;
            }
        }

        private async Task StartProcessOrApproval(ProcessingArgumentsBase args, bool processFile, bool isApprovalModuleActive)
        {
            IsProcessing = true;
            // Declared outside the try so the handler can restore the page range that was
            // selected, e.g. pages 3 to 5.
            Tuple<int, int>? section = null;
            // Separates a failed save from later failures; only when saving did not fail is the
            // document reopened.
            bool isSaveFailed = false;

            try
            {
                // The dialog opens before saving because Save receives this controller.
                _controller = await _dialogService.ShowProgressAsync(_progressTitle!, "", true, true);

                try
                {
                    // Saves only when the file is going to be sent and the viewer holds edits.
                    if (processFile && _pdfInteractor.HasChanges)
                        await _pdfInteractor.Save(_controller, true, _progressTitle);
                }
                catch (Exception ex)
                {
                    isSaveFailed = true;
                    // Rethrown so the outer catch handles it with isSaveFailed set.
                    throw;
                }

                _controller.SetTitle(_progressTitle);
                _controller.SetMessage("Prozess wird gestartet...");

                // Item1 and Item2 become PageFrom and PageTo; a selection of pages 3 to 5 yields
                // PageFrom 3, PageTo 5.
                section = _pdfInteractor.GetSection();

                args.IsApprovalModuleActive = isApprovalModuleActive;
                args.MandantPath = MandantPath!;
                args.DocumentIdentifier = DocumentIdentifier!;
                args.PageFrom = section.Item1;
                args.PageTo = section.Item2;
                // Progress<T> captures the synchronization context at construction, normally the
                // UI thread when a command starts this. The async lambda is not awaited by the
                // reporter.
                args.Progress = new Progress<ProcessingProgress>(async arg => await ReportProgress(arg));

                // A false result leaves the identifier in place for another attempt; true clears
                // the identifier and the private flag.
                bool result = false;

                // The cast below depends on the caller building the matching argument type.
                // ArchivePreapproved uses the base type, Approval and Correction use RestartProcessingArguments,
                // and everything else uses ProcessingArguments.
                if (args.ProcessingType == ProcessingType.ArchivePreapproved)
                {
                    result = await _documentService.ProcessPreApprovalAsync(args, _selectedMandant);
                }
                else if (args.ProcessingType == ProcessingType.Approval || args.ProcessingType == ProcessingType.Correction)
                {
                    result = await _documentService.RestartProcessAsync((RestartProcessingArguments)args, _selectedMandant);
                }
                else
                {
                    result = await _documentService.ProcessAsync((ProcessingArguments)args, _selectedMandant);
                }

                // Wenn der Vorgang erfolgreich durchgeführt wurde, Belegnummer zurücksetzen
                if (result)
                    ResetDocumentIdentifier();
            }
            // Exception außerhalb des Download Teils kann abgefangen werden
            catch (Exception ex)
            {
                // The section and the two flags decide whether the document is reopened and the
                // page range restored.
                await HandleStartProcessOrApprovalException(ex, section, isSaveFailed, processFile);
            }
            finally
            {
                // Runs after success, failure and abort; re-raising availability afterwards lets
                // buttons reflect the cleared flag and identifier.
                await _dialogService.HideProgress(_controller);
                IsProcessing = false;
                ProcessPropertiesChanged();
            }
        }

        private async Task HandleStartProcessOrApprovalException(Exception ex, Tuple<int, int>? section, bool isSaveFailed, bool processFile)
        {
            // Every exception is logged, including an abort.
            _exceptionUtility.LogException(ex, $"{Environment.UserName}: SectionProcessingViewModel.StartProcessOrApproval()");
            // Message choice: abort gives the marker with no error flag; a file lock gives its own
            // message; ApplicationException and WebserviceException show their own text; anything
            // else shows the generic text.
            string msg = "";
            var hasError = true;

            // If the user cancelled the process make no sense to exception
            // This is handeld in the webservice strategy. But also needed for the restart process cancel button
            if (ex is AbortException)
            {
                msg = ABORTMESSAGE;
                hasError = false;
            }
            // FileLockViolation honorieren + Dokument neu laden
            else if (ExceptionHelperEx.IsFileLockViolation(ex))
                msg = ExceptionHelperEx.GetFileLockMessage(ex);

            else
                msg = (ex is ApplicationException or WebserviceException) ? ex.Message : "Ein unbekannter Fehler ist aufgetreten";

            var progress = new ProcessingProgress()
            {
                IsProgressFinished = true,
                Message = msg,
                HasError = hasError
            };
            // After reporting, a run that was sending the file and saved without error reopens
            // _documentService.FilePath; after a failed save the viewer keeps its state. A
            // captured section is then set back.
            await ReportProgress(progress);

            // Download laden, wenn vorher was im Dokument geändert wurde, aber nicht gesendet wurde
            if (!isSaveFailed && processFile)
                await _pdfInteractor.Open(_documentService.FilePath, _documentService.IsPreApprovalFile);

            // keep last section
            if (section != null)
                _pdfInteractor.SetSection(section);
        }

        /// <summary>
        /// Called by the service through Progress and directly by the error paths. Order: reload
        /// first, then the abort filter, then error or message handling.
        /// </summary>
        private async Task ReportProgress(ProcessingProgress progress)
        {
            // A reload request reopens the current file and scrolls to the top, whatever else the
            // progress carries.
            if (progress.ReloadDocument)
            {
                await _pdfInteractor.Open(_documentService.FilePath, _documentService.IsPreApprovalFile);
                _pdfInteractor.ScrollToTop();
            }

            // A finished abort ends here, so neither an error dialog nor a message update appears.
            if (progress.Message == ABORTMESSAGE && progress.IsProgressFinished)
                return;

            // The progress dialog is hidden before the message dialog is awaited; closing after
            // success is left to StartProcessOrApproval's finally.
            if (progress.IsProgressFinished && progress.HasError)
            {
                await _dialogService.HideProgress(_controller);
                await _dialogService.ShowMessage($"Fehler bei {_progressTitle}", progress.Message!);
            }
            else
            {
                // Reports without text keep the previous message on screen.
                if (!string.IsNullOrEmpty(progress.Message))
                    _controller?.SetMessage(progress.Message);
            }
        }

        private void ReactivateProcessButton()
        {
            // Damit der Processing Button aktives ist
            // Workaround for missing binding change event calls
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// These three depend on run, mandant, identifier and license state that raise no
        /// notification for them, so each change point calls this.
        /// </summary>
        private void ProcessPropertiesChanged()
        {
            OnPropertyChanged(nameof(CanProcess));
            OnPropertyChanged(nameof(CanProcessPreApproval));
            OnPropertyChanged(nameof(IsPrivateDocumentSelectionVisible));
        }

        /// <summary>
        /// For MandantPath "C:\Data\Mueller" the result is "Mueller", or "Mueller (archiviert)" for
        /// an archived mandant. If GetFileName throws, null is returned, which also makes
        /// CanProcessBase false.
        /// </summary>
        private string? BuildMandantDisplay()
        {
            string? name = null;

            // StartUp Preset nicht vorhanden
            if (string.IsNullOrEmpty(MandantPath))
                return null;

            try
            {
                name = Path.GetFileName(MandantPath);

                // Aktuell nur, wenn der Preset archiviert wird
                if (_selectedMandant?.IsArchived ?? false)
                    name += " (archiviert)";

            }
            catch
            {
                // Ignore
            }

            return name;
        }

        private void SelectMandant()
        {
            // A null out value means nothing was chosen and the current mandant stays; reselecting
            // the same path is a no-op in the setter.
            _mandantSelector.Start(_mandantPath, out var newMandantPath);
            if (newMandantPath != null)
                MandantPath = newMandantPath;
        }

        private void ResetDocumentIdentifier()
        {
            // Goes through the setters so bindings and availability are refreshed.
            DocumentIdentifier = null;
            IsPrivateDocument = false;
        }

        // Gets the selected mandant info in a background thread to not block user interface.
        private async void OnSelectedMandantChanged()
        {
            // These steps run synchronously inside the MandantPath setter; the rest runs after the
            // lookup. Example: picking A then B while A loads drops A's result because the saved
            // path no longer matches.
            ResetDocumentIdentifier();
            _selectedMandant = null;
            ProcessPropertiesChanged();

            var mandantPath = _mandantPath;
            // The continuation runs off the UI thread, so the updates below go through
            // Dispatcher.Invoke.
            MandantInfo? mandant = await GetNewMandant().ConfigureAwait(false);

            // Ui Thread
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A lookup for a client that is no longer selected is dropped; the newer
                // selection brings its own.
                if (mandantPath != _mandantPath)
                    return;

                // Keep mandant information for rest of process
                _selectedMandant = mandant;

                OnPropertyChanged(nameof(MandantDisplay));
                OnPropertyChanged(nameof(IsFileOpen));
                ProcessPropertiesChanged();
                // Other listeners receive the loaded info, which is null when the lookup failed.
                Mediator.NotifyColleagues(MediatorToken.MandantSelectionChanged(), mandant);
                ReactivateProcessButton();
            });
        }

        private async Task<MandantInfo?> GetNewMandant()
        {
            MandantInfo? mandant = null;

            // While the loading flag is set, CanProcessBase is false; it is cleared on both
            // success and failure.
            IsMandantLoading = true;
            IsMandantLoadingFailed = false;

            // An empty path yields null without a lookup and without setting the failed flag.
            if (!string.IsNullOrEmpty(_mandantPath))
            {
                try
                {
                    // Extern Webservicecall may take a moment. 
                    mandant = await Task.Run(() => _accounting.GetMandantInfo(_mandantPath)).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // A failed lookup is logged and flagged, and null is returned instead of
                    // rethrowing.
                    _exceptionUtility.LogException(ex, $"{Environment.UserName}: SectionProcessingViewModel.GetNewMandant()");
                    IsMandantLoadingFailed = true;
                }

            }

            IsMandantLoading = false;
            return mandant;
        }

        /// <summary>
        /// Only adopts the new info when it belongs to the client currently shown. The paths are
        /// compared in their normalised PelriroPath form.
        /// </summary>
        private void Processing_OnSageSettingsChanged(object? args)
        {
            // Display and availability are re-raised below even when the info belongs to another
            // mandant.
            if (args is MandantInfo mandant && PelriroPathEx.PelriroPath(mandant.MandantPath) == PelriroPathEx.PelriroPath(MandantPath))
                _selectedMandant = mandant;

            OnPropertyChanged(nameof(MandantDisplay));
            OnPropertyChanged(nameof(IsPrivateDocumentSelectionVisible));
            ProcessPropertiesChanged();
        }

        private async void Processing_OnSettingsSaved(object? args)
        {
            // The client info is held locally, since another selection may clear or replace it
            // while the preset is looked up.
            if (args is ISettings settings && _selectedMandant is MandantInfo selectedMandant)
            {
                // Only the alternative filing path and the archived flag are copied onto the held
                // info; only MandantDisplay is re-raised.
                MandantPreset? mandantPreset = await settings.GetPresetFromMandantPathAsync(selectedMandant.MandantPath, false, false);

                if (mandantPreset != null)
                {
                    selectedMandant.AlternativeFilingPath = mandantPreset.AlternateFilingPath;
                    selectedMandant.IsArchived = mandantPreset.IsArchived;

                    OnPropertyChanged(nameof(MandantDisplay));
                }
            }
        }

        /// <summary>
        /// Wird durch Dokument-Link ausgelöst. Antwort über Store und Fileservice.
        /// </summary>
        private void DocumentIdentifierReceived(object? sender, DocumentIdentifierEventArgs e)
        {
            if (e != null)
            {
                // Order matters: a path change clears the identifier synchronously, so the
                // identifier is assigned afterwards. An unchanged path skips the reload.
                MandantPath = e.MandantPath;
                DocumentIdentifier = e.DocumentIdentifier;

                // Aktivieren wenn Dokument geöffnet wird
                if (!string.IsNullOrEmpty(DocumentIdentifier))
                    ReactivateProcessButton();
            }
        }

        private void AccountingInterop_FilePathReceived(object? sender, FilePathEventArgs e)
        {
            // Events without a path leave the current selection as it is.
            if (!string.IsNullOrEmpty(e?.MandantPath))
                MandantPath = e.MandantPath;
        }

        private void SectionProcessingViewModel_OnPresetChanged(object? args)
        {
            // new clients starts at different location --> name-based-singleton
            if (args is MandantPreset preset && PelriroPathEx.PelriroPath(preset.MandantPath) != PelriroPathEx.PelriroPath(MandantPath))
                MandantPath = preset.MandantPath;
        }

        private void Processing_OnLicenseValidated(object? args)
        {
            // The license feeds CanProcessPreApproval, which has no notification of its own.
            ProcessPropertiesChanged();
        }

        /// <summary>
        /// It's important to refresh the UI after the document is opened and all commands are then enabled / disabled correctly
        /// </summary>
        private void Processing_OnDocumentOpened(object? args)
        {
            OnPropertyChanged(nameof(IsFileOpen));
            ProcessPropertiesChanged();
        }

        private void Processing_OnMandantArchived(object? args)
        {
            // Matches on the raw MandantPath string, then flags the held info so the display gains
            // the archived suffix.
            if (_selectedMandant != null && args != null && args is string archivedMandant && archivedMandant == _selectedMandant.MandantPath)
            {
                _selectedMandant.IsArchived = true;
                OnPropertyChanged(nameof(MandantDisplay));
            }
        }

        private void Register()
        {
            // Each mediator token is paired with one handler; Unregister removes exactly these
            // pairs.
            Mediator.Register(MediatorToken.PresetSelectionChanged(), SectionProcessingViewModel_OnPresetChanged);
            Mediator.Register(MediatorToken.LicenseValidated(), Processing_OnLicenseValidated);
            Mediator.Register(MediatorToken.PelriroSettingsChanged(), Processing_OnSageSettingsChanged);
            Mediator.Register(MediatorToken.SettingsSaved(), Processing_OnSettingsSaved);
            Mediator.Register(MediatorToken.DocumentOpenend(), Processing_OnDocumentOpened);
            Mediator.Register(MediatorToken.MandantArchived(), Processing_OnMandantArchived);
        }

        private void Unregister()
        {
            Mediator.Unregister(MediatorToken.PresetSelectionChanged(), SectionProcessingViewModel_OnPresetChanged);
            Mediator.Unregister(MediatorToken.LicenseValidated(), Processing_OnLicenseValidated);
            Mediator.Unregister(MediatorToken.PelriroSettingsChanged(), Processing_OnSageSettingsChanged);
            Mediator.Unregister(MediatorToken.SettingsSaved(), Processing_OnSettingsSaved);
            Mediator.Unregister(MediatorToken.DocumentOpenend(), Processing_OnDocumentOpened);
            Mediator.Unregister(MediatorToken.MandantArchived(), Processing_OnMandantArchived);
        }
    }
}
