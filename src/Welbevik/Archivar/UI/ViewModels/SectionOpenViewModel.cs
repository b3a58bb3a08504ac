/*
 * Drives opening documents in the Archivar window. Files from the open command, dropped files or a
 * path from the accounting interop are checked against archive folders. The current PDF is then
 * unloaded, with saving on request, and the files are prepared into one path, optionally run
 * through text recognition, and announced to other view models through the Mediator. The class
 * also keeps the preset list and the selected preset in step with settings and Mandant changes
 * received over the Mediator, and writes hidden marker files into filing folders so later opens
 * can recognize archived files. One progress dialog in _controller is shared by the open flow, OCR
 * progress, cancelling and the window-closing handler, and _closeRequested lets a close during OCR
 * end the flow by shutting the window.
 */
using Welbevik.Archivar.Documents;
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Pdf;
using Welbevik.Archivar.Services;
using Welbevik.Archivar.Settings;
using Welbevik.Framework.UI.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welbevik.Archivar.UIServices;
using Welbevik.Archivar.UI.Models;
using System.Windows;
using Archivar.UIBase.Auxiliary;
using MahApps.Metro.Controls.Dialogs;
using Welbevik.Archivar.Accounting;

namespace Welbevik.Archivar.UI.ViewModels
{
    public class SectionOpenViewModel : ViewModelBase, IAsyncInitialization
    {
        #region Fields

        private readonly IPresetsService _presetsService;
        private readonly IDocumentsSelector _documentsSelector;
        private readonly IDocumentPreparingService _documentPreparingService;
        private readonly IOCRProcessing _ocrProcessing;
        private readonly IExceptionUtility _exceptionUtility;
        private readonly IDialogService _dialogService;
        private readonly IDocumentService _documentService;
        private readonly IPdfInteractor _pdfInteractor;
        private MandantPreset _selectedPreset;
        /// <summary>
        /// Taken from the selected Mandant's IsOcrOpeningActive; while false, opened files skip
        /// text recognition entirely.
        /// </summary>
        private bool _ocrOpeningActive = false;
        /// <summary>
        /// Path of the Mandant last received via the Mediator; used to detect a real change and to
        /// match settings updates to the current Mandant.
        /// </summary>
        private string _mandantPath;
        /// <summary>
        /// Title of the running step, reused by ReportProgress to build the failure title, e.g.
        /// "Automatische Texterkennung fehlgeschlagen".
        /// </summary>
        private string _progressTitle;
        /// <summary>
        /// Name of the hidden marker file; any folder containing it counts as archive, and
        /// OpenAsync refuses files from it.
        /// </summary>
        private const string ARCHIV_RECOGNITION_FILENAME = "archivar.archiv";
        /// <summary>
        /// Progress dialog of the current operation; the closing handler replaces it with its own
        /// dialog, so the final HideProgress in OpenAsync closes that one.
        /// </summary>
        private ProgressDialogController _controller;
        /// <summary>
        /// Set when the user confirms closing during OCR; it suppresses further progress messages
        /// and makes OpenAsync close the window instead of publishing the document.
        /// </summary>
        private bool _closeRequested = false;

        #endregion

        #region Constructors & Destructor

        /// <summary>
        /// Every service is required and a null one throws ArgumentNullException; accountingInterop
        /// is not stored, only subscribed, so received file paths open like a selection.
        /// </summary>
        public SectionOpenViewModel(IPresetsService presetsService, IDocumentsSelector documentsSelector, IDocumentPreparingService documentPreparingService, IOCRProcessing ocrProcessing, IExceptionUtility exceptionUtility,
            IDialogService dialogService, IDocumentService documentService, IPdfInteractor pdfInteractor, IAccountingInterop accountingInterop)
        {
            _presetsService = presetsService ?? throw new ArgumentNullException();
            _documentsSelector = documentsSelector ?? throw new ArgumentNullException();
            _documentPreparingService = documentPreparingService ?? throw new ArgumentNullException();
            _ocrProcessing = ocrProcessing ?? throw new ArgumentNullException();
            _exceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
            _dialogService = dialogService ?? throw new ArgumentNullException();
            _documentService = documentService ?? throw new ArgumentNullException();
            _pdfInteractor = pdfInteractor ?? throw new ArgumentNullException();
            if (accountingInterop == null) throw new ArgumentNullException();
            accountingInterop.FilePathReceived += AccountingInterop_FilePathReceived;

            ((Window)_dialogService.MainWindow).Closing += MainWindow_Closing;
            // Preset loading starts here without being awaited; callers can await Initialization
            // to know the list is ready.
            Initialization = InitializeAsync();
            OpenCommand = AsyncCommand.Create(OpenAsync, param => CanOpen);
            Register();
        }

        #endregion

        #region Methods

        private async Task InitializeAsync()
        {
            await RefreshPresets();
        }

        private async Task RefreshPresets(ISettings settings = null)
        {
            // Without settings the presets are read from the service on a thread-pool thread; with
            // settings, as after a save, the saved list is used directly.
            var presets = settings == null ? await Task.Run(() => _presetsService.GetPresets()) : settings.Presets;
            // Archived presets are hidden and the rest sorted by name.
            Presets = presets.Where(p => !p.IsArchived).OrderBy(a => a.Name);
            OnPropertyChanged(nameof(Presets));
            // Picks the preset flagged as default Mandant, or null when none is; the setter then
            // notifies other view models.
            SelectedPreset = Presets.FirstOrDefault(a => a.IsDefaultMandant);
        }
        private void OnSelectedPresetChanged()
        {
            // Publishes the new selection, which may be null, to other view models.
            Mediator.NotifyColleagues(MediatorToken.PresetSelectionChanged(), SelectedPreset);
        }

        /// <summary>
        /// Lädt die beim Programmstart übergebene Datei (siehe App.xaml.cs -> "Wird für den Import von PDF-Dateien verwendet" )
        /// </summary>
        public void LoadStartDocument()
        {
            var startDocument = _documentPreparingService.GetStartDocument();

            if (startDocument != null)
            {
                // The start document is published with the copy flag passed as true, while
                // OpenAsync passes the selector's choice; nothing happens when there is no start
                // document.
                var args = new OnDocumentOpenedArgs(startDocument, true, _documentPreparingService.IsPreApprovalFile);
                Mediator.NotifyColleagues(MediatorToken.DocumentOpening(), args);
            }
        }

        private async Task OpenAsync()
        {
            // The open command passes no files, so the selector decides what to open.
            await OpenAsync(null);
        }

        private async Task OpenAsync(string[] filesToOpen)
        {
            // Reset on every run so a close request from an earlier OCR run does not end this one.
            _closeRequested = false;

            // Ignored without any message while the document service is still processing.
            if (_documentService.IsProcessing) return;

            try
            {
                // Files from drops or the accounting interop are handed to the selector together
                // with the preset's default input folder; a null preset gives a null folder.
                var result = _documentsSelector.Start(SelectedPreset?.DefaultInputPath, filesToOpen);
                // No result or an empty file list ends the run before any dialog is shown; the
                // finally block still runs.
                if (result == null || result.Files == null || result.Files.Length == 0) return;

                // If even one file lies in a marked archive folder, the whole selection is
                // refused.
                if (result.Files.Any(f => IsArchivFile(f)))
                {
                    await _dialogService.ShowMessage("Dateien aus Archiv", "Sie haben eine oder mehrere Dateien aus dem Archivar Archiv ausgewählt." + Environment.NewLine +
                        "Diese können jedoch nicht mehr verarbeitet werden." + Environment.NewLine + Environment.NewLine +
                        "Verschieben Sie die gewünschen Dateien in den Belegeingang, damit sie diese verarbeiten können.");
                    // After the notice the selector is started again with no preselected files, so
                    // dropped or received paths are not retried.
                    await OpenAsync();
                    return;
                }



                // Dialog
                _progressTitle = "Dokument öffnen";
                // The progress dialog is shown before unloading because saving the current
                // document reports through this controller.
                _controller = await _dialogService.ShowProgressAsync(_progressTitle, _unloadText, true, true);

                await UnloadOpenFile();

                _controller.SetTitle(_progressTitle);
                _controller.SetMessage("Das Dokument wird vorbereitet...");

                // Preparation turns the selected files into one path; a null or empty result means
                // nothing is opened and the dialog just closes.
                var preparedFilePath = await _documentPreparingService.PrepareAsync(result.Files, result.CreateCopy);

                if (!string.IsNullOrEmpty(preparedFilePath))
                {
                    _controller.SetMessage("Das Dokument wurde erfolgreich vorbereitet.");

                    // OCR errors are reported inside CheckAndExecuteOCR and do not reach the catch
                    // below.
                    await CheckAndExecuteOCR(preparedFilePath);

                    // A close confirmed during OCR takes priority: dialogs are hidden and the main
                    // window closed, or the application shut down when there is no main window,
                    // and the document is not published.
                    if (_closeRequested)
                    {
                        await _dialogService.HideProgress(_controller);
                        await _dialogService.HideAllVisibleDialogs();
                        if (_dialogService.MainWindow != null)
                        {
                            ((Window)_dialogService.MainWindow).Close();
                        }
                        else
                        {
                            Application.Current.Shutdown();
                        }
                    }
                    else
                    {
                        var args = new OnDocumentOpenedArgs(preparedFilePath, result.CreateCopy, _documentPreparingService.IsPreApprovalFile);
                        // Other view models receive the prepared path, the copy flag and whether
                        // it is a pre-approval file.
                        Mediator.NotifyColleagues(MediatorToken.DocumentOpening(), args);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the user name and shown as a finished error, which
                // hides the progress and shows a message box.
                _exceptionUtility.LogException(ex, Environment.UserName + ": SectionOpenViewModel.OpenAsync()");
                await ReportProgress(new ProcessingProgress() { IsProgressFinished = true, Message = ex.Message, HasError = true });
            }
            finally
            {
                // Runs on every exit path, including the early returns, so no progress dialog
                // stays open.
                await _dialogService.HideProgress(_controller);
                await _dialogService.HideAllVisibleDialogs();
            }
        }


        private async Task ReportProgress(ProcessingProgress progress)
        {
            // Once closing is requested no message is shown, so a dialog cannot hold up the
            // shutdown.
            if (_closeRequested) return;

            // An error without text gets a generic German message so the message box is never
            // empty.
            if (progress.HasError && string.IsNullOrEmpty(progress.Message))
                progress.Message = "Ein unerwarteter Fehler ist aufgetreten";


            // Only a finished error hides the progress and shows a message box; everything else,
            // including a finished success, just updates the dialog text, and empty messages are
            // skipped.
            if (progress.IsProgressFinished && progress.HasError)
            {
                await _dialogService.HideProgress(_controller);
                await _dialogService.ShowMessage(_progressTitle + " fehlgeschlagen", progress.Message);
            }
            else
            {
                if (!string.IsNullOrEmpty(progress.Message)) _controller?.SetMessage(progress.Message);
            }
        }

        private async Task CheckAndExecuteOCR(string preparedFilePath)
        {
            try
            {
                // OCR runs only when enabled for the current Mandant and recommended for the
                // prepared file.
                if (_ocrOpeningActive)
                {
                    if (_ocrProcessing.IsOcrRecommended(preparedFilePath))
                    {
                        _progressTitle = "Automatische Texterkennung";
                        // OCR progress reports go through ReportProgress, so the same rules for
                        // errors and close requests apply to them.
                        var prog = new Progress<ProcessingProgress>(async args => { await ReportProgress(args); });

                        _controller.SetTitle(_progressTitle);
                        _controller.SetMessage("Texterkennung wird gestartet...");
                        // The dialog becomes cancelable only for OCR; cancelling is handled by
                        // Controller_Canceled, which sets AbortProcess.
                        _controller.SetCancelable(true);
                        _controller.Canceled += Controller_Canceled;

                        await ReportProgress(new ProcessingProgress() { Message = "Texterkennung wird gestartet..." });
                        // The flags are reset before each run because the cancel and closing
                        // handlers share them and they would otherwise carry over from an earlier
                        // run.
                        _ocrProcessing.AbortProcess = false;
                        _ocrProcessing.HasError = false;
                        _ocrProcessing.ErrorMessage = null;

                        await _ocrProcessing.ProcessSingleDocumentAsync(preparedFilePath, prog);
                        // AbortProcess set after the call means the run stopped early: by a close
                        // request (silent return), by an error (its message or a generic one), or
                        // by the user cancelling, which is reported as an error because the file
                        // is then not fully indexed.
                        if (_ocrProcessing.AbortProcess)
                        {
                            if (_closeRequested) return;

                            if (_ocrProcessing.HasError)
                                await ReportProgress(new ProcessingProgress() { IsProgressFinished = true, HasError = true, Message = _ocrProcessing.ErrorMessage ?? "Es ist ein unerwarteter Fehler aufgetreten." });
                            else
                                await ReportProgress(new ProcessingProgress() { IsProgressFinished = true, HasError = true, Message = "Achtung! Die Texterkennung wurde abgebrochen. Dadurch ist die Datei nicht vollständig Indexiert." });
                        }
                        else
                            await ReportProgress(new ProcessingProgress() { IsProgressFinished = true, Message = "Datei erfolgreich Indexiert." });
                    }
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility.LogException(ex, Environment.UserName + ": SectionOpenViewModel.CheckAndExecuteOCR()");
                // Shown like OpenAsync failures; the caller then goes on and publishes the
                // document unless closing was requested.
                await ReportProgress(new ProcessingProgress() { IsProgressFinished = true, Message = ex.Message, HasError = true });
            }
        }

        private readonly string _unloadText = "Das aktuelle Dokument wird entladen...";
        private async Task UnloadOpenFile()
        {
            // Saving happens only if the user agrees; the current PDF is closed either way.
            if (await CheckHasChangesAndAskForSaving())
                await _pdfInteractor.Save(_controller, true, "");
            _pdfInteractor.Close(true);
        }

        private async Task<bool> CheckHasChangesAndAskForSaving()
        {
            // Asks only for a loaded file that is not the temporary work file and has changes;
            // otherwise nothing is saved.
            if (!string.IsNullOrEmpty(_documentService.FilePath) && !_documentService.FilePath.EndsWith("TempWorkFile.pdf") && _pdfInteractor.HasChanges)
            {
                return await _dialogService.ShowConfirmation("Änderungen speichern", "Das offene PDF Dokument enthält noch ungespeicherte Änderungen. Möchten Sie die Änderungen jetzt speichern?");
            }
            return false;
        }

        /// <summary>
        /// Makes sure the filing folder exists and holds an empty hidden marker file, leaving an
        /// existing one untouched; returns false after logging when any file system call throws.
        /// </summary>
        private bool CreateArchivRecognitionFile(string filingPath)
        {
            try
            {
                var file = Path.Combine(filingPath, ARCHIV_RECOGNITION_FILENAME);

                if (!Directory.Exists(file)) Directory.CreateDirectory(filingPath);
                if (!File.Exists(file))
                {
                    using (File.Create(file))
                    {
                    }
                    File.SetAttributes(file, FileAttributes.Hidden);
                }

                return true;
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, Environment.NewLine + ": SectionOpenViewModel.CreateArchivRecognitionFile()");
            }
            return false;
        }

        /// <summary>
        /// Alle Dateien die im Ordner eine "archivar.archiv" haben sind aus dem Hauptverzeichnis.
        /// Die wollen wir nicht "OCRen"
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool IsArchivFile(string path)
        {
            try
            {
                // Checks only the file's own folder, not its parents; any exception, such as a
                // missing folder, is logged and counts as not archived.
                var folder = Path.GetDirectoryName(path);
                if (Directory.GetFiles(folder).Any(f => Path.GetFileName(f) == ARCHIV_RECOGNITION_FILENAME))
                    return true;
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, Environment.NewLine + ": SectionOpenViewModel.IsArchivFile()");
            }
            return false;
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// While OCR runs the close is always cancelled first, and the user is asked only when a
        /// progress dialog exists. On confirmation OCR is told to abort and a non-cancelable dialog
        /// replaces _controller; OpenAsync later sees _closeRequested and calls Close again, which
        /// this handler lets through when IsOCRRunning is false.
        /// </summary>
        private async void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (_ocrProcessing.IsOCRRunning)
            {
                e.Cancel = true;

                bool confirmedExit = false;
                if (_controller != null)
                    confirmedExit = await _dialogService.ShowConfirmation("Wirklich beenden?", "Die Texterkennung ist noch nicht fertig!" + Environment.NewLine + "Möchten Sie den Archivar trotzdem schliessen?");
                if (confirmedExit)
                {
                    _ocrProcessing.AbortProcess = true;
                    _closeRequested = true;
                    _controller = await _dialogService.ShowProgressAsync("Automatische Texterkennung", "Der Vorgang wird abgebrochen und danach wird der Archivar geschlossen! Bitte warten...", false, true);
                }
            }
        }

        private void Controller_Canceled(object sender, EventArgs e)
        {
            // Only the first cancel acts; it switches the dialog to an indeterminate,
            // non-cancelable state while OCR stops.
            if (!_ocrProcessing.AbortProcess)
            {
                _ocrProcessing.AbortProcess = true;
                _controller.SetCancelable(false);
                _controller.SetIndeterminate();
                _controller.SetMessage("Texterkennung wird abgebrochen...");
            }
        }

        void SectionOpenViewModel_OnSettingsSaved(object args)
        {
            if (args is ISettings s)
            {
                // Presets are rebuilt from the saved settings on the UI thread, then marker files
                // are written in the background for every preset with an alternate filing path,
                // with any failure ignored.
                Application.Current.Dispatcher.Invoke(async () => await RefreshPresets(s));

                Task.Run(() =>
                {
                    try
                    {
                        foreach (var preset in s.Presets)
                        {
                            if (!string.IsNullOrWhiteSpace(preset.AlternateFilingPath))
                                CreateArchivRecognitionFile(preset.AlternateFilingPath);
                        }
                    }
                    catch { }
                });
            }
        }

        void SectionOpenViewModel_OnMandantSelectionChanged(object args)
        {
            // A null argument switches OCR off; a non-null argument that is not a MandantInfo
            // changes nothing.
            if (args != null)
            {
                if (args is MandantInfo mandant)
                {
                    // Preset and OCR flag are updated only when the path differs from the last
                    // one, but the marker file below is written in every case.
                    if (_mandantPath != mandant.MandantPath)
                    {
                        _mandantPath = mandant.MandantPath;
                        // Paths are compared after PelriroPath on both sides; no match leaves
                        // SelectedPreset null.
                        SelectedPreset = Presets.FirstOrDefault(p => p.MandantPath.PelriroPath() == _mandantPath.PelriroPath());

                        _ocrOpeningActive = mandant.IsOcrOpeningActive;
                    }

                    Task.Run(() => CreateArchivRecognitionFile(mandant.EffectiveFilingPath));
                }
            }
            else
                _ocrOpeningActive = false;
        }

        void SectionOpen_OnSageSettingsChanged(object args)
        {
            if (args is MandantInfo mi)
            {
                // The OCR flag is taken over only when the changed Mandant is the current one; its
                // marker file is written in any case.
                if (mi.MandantPath.PelriroPath() == _mandantPath.PelriroPath())
                        _ocrOpeningActive = mi.IsOcrOpeningActive;

                Task.Run(() => CreateArchivRecognitionFile(mi.EffectiveFilingPath));
            }
        }

        async void SectionOpen_OnMandantArchived(object args)
        {
            // Any string argument triggers a full reload from the presets service on the UI
            // thread.
            if (args != null && args is string)
                await Application.Current.Dispatcher.Invoke(async () => await RefreshPresets());
        }

        async void SectionOpen_FilesDropped(object args)
        {
            // A non-empty dropped file list opens through the same flow as the open command,
            // starting at the selector.
            if (args != null && args is string[] files && files.Length > 0)
                await OpenAsync(files);
        }

        private async void AccountingInterop_FilePathReceived(object sender, FilePathEventArgs e)
        {
            // Empty paths are ignored; others are opened as a one-file selection.
            if (!string.IsNullOrEmpty(e.FilePath))
            {
                await OpenAsync(new string[] { e.FilePath });
            }
        }
        #endregion

        #region Properties

        public Task Initialization { get; }

        public ICommand OpenCommand { get; }

        /// <summary>
        /// Always true, so the open command is never disabled; OpenAsync guards busy states itself.
        /// </summary>
        public bool CanOpen => true;

        #endregion

        /// <summary>
        /// Set only by RefreshPresets and null until the first load finishes.
        /// </summary>
        public IEnumerable<MandantPreset> Presets { get; private set; }

        public MandantPreset SelectedPreset
        {
            get => _selectedPreset;
            set
            {
                // The reference check stops repeated notifications; Mediator colleagues are told
                // before the property-changed event fires.
                if (value == _selectedPreset) return;
                _selectedPreset = value;
                OnSelectedPresetChanged();
                OnPropertyChanged();
            }
        }

        #region Mediator
        /// <summary>
        /// Subscribes the five Mediator tokens this view model reacts to.
        /// </summary>
        private void Register()
        {
            Mediator.Register(MediatorToken.SettingsSaved(), SectionOpenViewModel_OnSettingsSaved);
            Mediator.Register(MediatorToken.MandantSelectionChanged(), SectionOpenViewModel_OnMandantSelectionChanged);
            Mediator.Register(MediatorToken.PelriroSettingsChanged(), SectionOpen_OnSageSettingsChanged);
            Mediator.Register(MediatorToken.MandantArchived(), SectionOpen_OnMandantArchived);
            Mediator.Register(MediatorToken.FilesDropped(), SectionOpen_FilesDropped);
        }

        /// <summary>
        /// Removes exactly the handlers Register adds.
        /// </summary>
        private void Unregister()
        {
            Mediator.Unregister(MediatorToken.SettingsSaved(), SectionOpenViewModel_OnSettingsSaved);
            Mediator.Unregister(MediatorToken.MandantSelectionChanged(), SectionOpenViewModel_OnMandantSelectionChanged);
            Mediator.Unregister(MediatorToken.PelriroSettingsChanged(), SectionOpen_OnSageSettingsChanged);
            Mediator.Unregister(MediatorToken.MandantArchived(), SectionOpen_OnMandantArchived);
            Mediator.Unregister(MediatorToken.FilesDropped(), SectionOpen_FilesDropped);
        }
        #endregion
    }
}
