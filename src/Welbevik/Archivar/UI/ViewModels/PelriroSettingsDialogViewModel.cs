/*
 * Edits per-company settings and the per-user keyboard shortcut entries of an external accounting
 * program. LoadData reads the shortcut entries from the current user's registry, then loads a
 * MandantInfo record through IAccounting and copies its fields into bindable properties. Save
 * closes the running accounting process if there is one, writes the edited fields back into the
 * same MandantInfo, then adds or removes the shortcut registry values. It then asks the view to
 * close through RequestCloseDialog. Registry value names are built from the entry assembly's
 * directory, so the shortcuts this model recognises depend on where the program runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Welbevik.Archivar;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.License;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UIServices;
using Welbevik.Framework.UI.Commands;
using Welbevik.Framework.UI.MVVM;
using Microsoft.Win32;
using Archivar.UIBase.Services;
using System.Threading.Tasks;

namespace Welbevik.Archivar.UI.ViewModels
{
    public class PelriroSettingsDialogViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Data strings for the default shortcuts. They are written when a shortcut is enabled and
        /// no matching value exists, and on load an exact match with them selects the fixed label
        /// instead of the custom one.
        /// </summary>
        private const string OpenDocumentDefaultRegistryValue = "Archivar Ablage Dokument öffnen,79,0,1,1,24";
        private const string ExportNotCompletedInvoicesDefaultRegistryValue = "Archivar Export unvollständige Buchungen,69,0,1,1,18";
        private const string ApprovalOverviewDefaultRegistryValue = "Archivar Genehmigungsübersicht,82,0,1,1,19";
        private const string ApprovalFullOverviewDefaultRegistryValue = "Archivar Genehmigungsübersicht alle Belege,71,0,1,1,34";
        /// <summary>
        /// Relative path under HKEY_CURRENT_USER; loading opens it read-only and saving opens it
        /// read-write.
        /// </summary>
        private const string SageShortCutsRegistryPath = @"Software\SESAM Software\5.0\SESAM\ShortCutKeys";

        #endregion

        #region Variables

        private ICommand _saveCommand;
        private ICommand _abortCommand;
        
        /// <summary>
        /// The path and password are only handed to GetMandantInfo when loading.
        /// </summary>
        private readonly string _mandantPath;
        private readonly string _mandantPasswd;
        private bool _isLtvDisabled;
        /// <summary>
        /// Starts as true, so approval counts as inactive until a loaded MandantInfo says
        /// otherwise.
        /// </summary>
        private bool _isApprovalInactive = true;
        /// <summary>
        /// Set only by a load that succeeds; saving overwrites its fields, saves the same instance
        /// and publishes it.
        /// </summary>
        private MandantInfo _info;
        private readonly string _exePath;
        /// <summary>
        /// Prefix of every registry value name this model looks for: a fixed string, the executable
        /// directory and a fixed subfolder. SetRegistryValue appends the script file name to it.
        /// </summary>
        private readonly string _registryBaseValue;

        private readonly IExceptionUtility _exceptionUtility;
        private readonly IAccounting _accounting;
        private readonly IAccountingInterop _accountingInterop;
        private readonly IDialogService _dialogService;
        private readonly LicenseInfo _licenseInfo;

        #endregion

        #region Init

        /// <summary>
        /// The first three dependencies throw on null; licenseInfo may be null, which only hides
        /// the approval option. The dialog service is created here around the given window.
        /// </summary>
        public PelriroSettingsDialogViewModel(IExceptionUtility exceptionUtility,
                                           IAccounting accounting,
                                           IAccountingInterop accountingInterop,
                                           LicenseInfo licenseInfo,
                                           MetroWindow window,
                                           string mandantPath,
                                           string mandantPassword)
        {
            _exceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
            _accounting = accounting ?? throw new ArgumentNullException();
            _accountingInterop = accountingInterop ?? throw new ArgumentNullException();
            _licenseInfo = licenseInfo;
            _dialogService = new DialogService(window);

            _mandantPath = mandantPath;
            _mandantPasswd = mandantPassword;
            // Reset again by LoadRegistryValues, which sets it to false when the shortcut entries
            // can't be read or created.
            CanEditMakros = true;

            _exePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            _registryBaseValue = "01" + _exePath + "\\Sage50\\";
            // Default labels, so the view shows them until loading finds a custom entry and
            // switches that label to the custom text.
            ExportNotCompletedInvoicesShortcutText = "Export unvollständige Buchungen (Ctrl + Umschalt + E)";
            DocumentOpenShortcutText = "Dokument öffnen (Ctrl + Umschalt + O)";
            ApprovalOverviewShortcutText = "Genehmigungsübersicht (Ctrl + Umschalt + R)";
            ApprovalFullOverviewShortcutText = "Genehmigungsübersicht alle Belege (Ctrl + Umschalt + G)";
        }

        #endregion

        #region Properties

        public IDialogService DialogService => _dialogService;

        public string DocumentOpenShortcutText { get; set; }

        public string ExportNotCompletedInvoicesShortcutText { get; set; }

        public string ApprovalOverviewShortcutText { get; set; }

        public string ApprovalFullOverviewShortcutText { get; set; }

        public string PrivateDocumentPath { get; set; }

        public string FilingPath { get; set; }

        public bool IsAutomaticOcrActive { get; set; }

        public bool IsArchivingActive { get; set; }

        public bool IsMandantPreApprovalActive { get; set; }

        public bool IncludeCommentState { get; set; }

        public bool EmailSendOnlyPathToDocument { get; set; }

        /// <summary>
        /// Unlike most properties here, this one raises PropertyChanged itself, because the warning
        /// can reset it after the user has already toggled it.
        /// </summary>
        public bool IsLTVDisabled
        {
            get => _isLtvDisabled;
            set
            {
                if (value == _isLtvDisabled) return;

                _isLtvDisabled = value;
                OnPropertyChanged(nameof(IsLTVDisabled));

                // The warning runs as async void, so the setter returns before the user answers;
                // declining sets the property back to false through this same setter.
                if (_isLtvDisabled)
                    ShowLTVDisabledWarning();
            }
        }

        public bool IsMandantApprovalInactive
        {
            get => _isApprovalInactive;
            set
            {
                if (value == _isApprovalInactive) return;

                _isApprovalInactive = value;
                OnPropertyChanged(nameof(IsMandantApprovalInactive));
            }
        }

        public ApprovalPelriroAccountsInfo MandantApprovalSageAccounts { get; set; }

        /// <summary>
        /// False when no license info was given, so a null license hides the option rather than
        /// throwing.
        /// </summary>
        public bool IsMandantApprovalInactiveVisible => _licenseInfo?.IsExternApprovalModulActive ?? false;

        /// <summary>
        /// These four flags decide in SaveRegistryValues whether each shortcut entry is written or
        /// deleted. LoadRegistryValues only ever sets them to true, so they stay false unless a
        /// matching entry exists.
        /// </summary>
        public bool IsOpenDocumentActive { get; set; }

        public bool IsExportNotCompletedInvoicesActive { get; set; }

        public bool IsApprovalOverviewActive { get; set; }

        public bool IsApprovalFullOverviewActive { get; set; }

        /// <summary>
        /// Exposed for binding so the view can turn off the shortcut options when the entries are
        /// unavailable.
        /// </summary>
        public bool CanEditMakros { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Created on first access and cached, so every binding gets the same command instance.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return this._saveCommand ??
                       (this._saveCommand = new RelayCommand(param => { Save(); }));
            }
        }

        /// <summary>
        /// Runs in a fixed order: confirm and close the accounting process, save the company
        /// settings, then write the shortcut registry entries. Every exception is logged, shown as
        /// one save error, and leaves the dialog open; the dialog closes only when every step
        /// finished.
        /// </summary>
        private async void Save()
        {
            ProgressDialogController saveController = null;
            bool shouldClose = false;

            try
            {
                // The process has to be gone before saving, so if one is found the user must agree
                // to close it or nothing is saved.
                Process sageProcess = _accountingInterop.GetSageProcess();

                if (sageProcess != null)
                {
                    if (!await _dialogService.ShowConfirmation("Infoniqa schliessen", "Infoniqa wird ausgeführt und muss für das Speichern der Konfigurationen zuerst geschlossen werden." + Environment.NewLine + Environment.NewLine + " Möchten Sie Infoniqa jetzt schliessen?", 490))
                        return;

                    saveController = await _dialogService.ShowProgressAsync(string.Empty, "Infoniqa wird geschlossen..", true, true);
                    
                    // On failure CloseSageProcess has already told the user why, so Save returns
                    // and the finally block hides this progress dialog.
                    if (!await CloseSageProcess(sageProcess)) return;

                    await _dialogService.HideProgress(saveController);
                }

                // Reached directly when no process was running, or after the closing progress was
                // hidden.
                saveController = await _dialogService.ShowProgressAsync(string.Empty, "Infoniqa Konfigurationen werden gespeichert..", true, true);

                await SavePelriroSettings();

                // Runs only after the settings were saved; if SavePelriroSettings throws, the
                // registry is left unchanged.
                SaveRegistryValues();

                shouldClose = true;
            }
            catch (Exception ex)
            {
                _exceptionUtility.LogException(ex, $"{Environment.UserName}: {nameof(PelriroSettingsDialogViewModel)}.{nameof(SavePelriroSettings)}()");
                await _dialogService.ShowError("Fehler", "Es ist ein Fehler beim Speichern aufgetreten.");
            }
            finally
            {
                // saveController may still be null when the user declines closing, so HideProgress
                // is called with null on that path.
                await _dialogService.HideProgress(saveController);

                if (shouldClose)
                    Close();
            }
        }

        /// <summary>
        /// Copies every bound property into the loaded _info, so settings that aren't edited here
        /// keep their loaded values when the record is saved.
        /// </summary>
        private async Task SavePelriroSettings()
        {
            _info.FilingPath = FilingPath;
            _info.IsOcrOpeningActive = IsAutomaticOcrActive;
            _info.IsArchivingActive = IsArchivingActive;
            _info.PrivateFilingPath = PrivateDocumentPath;
            _info.IsPdfSignLtvDisabled = IsLTVDisabled;
            _info.IsMandantApprovalInactive = IsMandantApprovalInactive;
            _info.ApprovalSageAccountsInfo = MandantApprovalSageAccounts;
            _info.IsMandantPreApprovalActive = IsMandantPreApprovalActive;
            _info.IncludeCommentState = IncludeCommentState;
            _info.EmailSendOnlyPathToDocument = EmailSendOnlyPathToDocument;
            
            // The save call runs on a thread-pool thread so the UI thread stays responsive while
            // it works.
            await Task.Run(() => { _accounting.SaveMandantInfo(_info); });
            // Publishes the saved record only after SaveMandantInfo returned without throwing.
            Mediator.NotifyColleagues(MediatorToken.PelriroSettingsChanged(), _info);
        }

        private void SaveRegistryValues()
        {
            // Opens HKEY_CURRENT_USER, so shortcuts are changed only for the current Windows user.
            using var keyCurrentUser = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
            // Write access is needed because SetRegistryValue both sets and deletes values.
            using var shortcutsKey = keyCurrentUser.OpenSubKey(SageShortCutsRegistryPath, RegistryKeyPermissionCheck.ReadWriteSubTree);

            // When the key doesn't exist, no shortcuts are written and Save still closes the
            // dialog.
            if (shortcutsKey == null) return;

            // Names are read once here and passed to every call, so each call checks this
            // snapshot, not the key's current state.
            var registryNames = shortcutsKey.GetValueNames();

            SetRegistryValue(shortcutsKey, registryNames, IsExportNotCompletedInvoicesActive, "ExportNotCompletedInvoices.js", ExportNotCompletedInvoicesDefaultRegistryValue);
            SetRegistryValue(shortcutsKey, registryNames, IsOpenDocumentActive, "openDocument.js", OpenDocumentDefaultRegistryValue);
            SetRegistryValue(shortcutsKey, registryNames, IsApprovalOverviewActive, "OpenInvoiceStateWindow.js", ApprovalOverviewDefaultRegistryValue);
            SetRegistryValue(shortcutsKey, registryNames, IsApprovalFullOverviewActive, "OpenInvoiceStateWindowFullOverview.js", ApprovalFullOverviewDefaultRegistryValue);

            // Kreditor Export wurde aus Archivar entfernt, deshalb soll der Shortcut in der Registry für die alte Datei gelöscht werden.
            // Kann aber mit Fehler 'Key does not exist' fehlschlagen, wenn die Werte nicht vorhanden sind.
            try
            {
                // The null value is never written, because an inactive entry only deletes.
                SetRegistryValue(shortcutsKey, registryNames, isActive: false, "ExportNotCompletedKreditors.js", null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Makes one shortcut entry match isActive. When active and the exact name is missing, it
        /// first removes the first value whose name ends in the script name (one under a different
        /// directory), then writes the default data. When inactive, it removes the exact name or
        /// else the first suffix match. An entry that already exists keeps its data, so custom
        /// shortcuts survive a save.
        /// </summary>
        private void SetRegistryValue(RegistryKey baseKey, string[] keys, bool isActive, string name, string value)
        {
            /* Name kann jetzt für jeden Benutzer auf dem Computer unterschiedlich sein. Prüfe deshalb ob der passende gefunden wird. */
            var fullname = _registryBaseValue + name;

            if (isActive)
            {
                // If the exact name is present nothing changes, which keeps a user-defined value.
                if (!keys.Any(k => k == fullname))
                {
                    /* Für Backup delete alter Schlüssel falls vorhanden
                     * Prüfe ob jscript.dll mit neuem Namen existiert. 
                     * Somit können JS-Datein verschoben werden und es wird wieder ein 'gültiger' Eintrag erzeugt. */
                    var possibleOldKey = keys.FirstOrDefault(k => k.EndsWith(name));
                    // The suffix match can't be fullname itself here, since fullname was not
                    // found; the comparison only guards against an empty or missing match.
                    if (!string.IsNullOrEmpty(possibleOldKey) && fullname != possibleOldKey)
                        baseKey.DeleteValue(possibleOldKey, throwOnMissingValue: false);

                    // Creates the value if needed and stores the default data as a string.
                    baseKey.SetValue(fullname, value);
                }
            }
            else
            {
                if (keys.Any(k => k == fullname))
                {
                    baseKey.DeleteValue(fullname, throwOnMissingValue: false);
                }
                else
                {
                    // Example: with isActive false and only "X\openDocument.js" present under
                    // another prefix, the exact check fails and this branch deletes that entry.
                    if (keys.Any(k => k.EndsWith(name)))
                        baseKey.DeleteValue(keys.First(k => k.EndsWith(name)), throwOnMissingValue: false); 
                }  
            }
        }

        /// <summary>
        /// Closes without saving; nothing written in the registry or MandantInfo is touched.
        /// </summary>
        public ICommand AbortCommand
        {
            get
            {
                return this._abortCommand ??
                       (this._abortCommand = new RelayCommand(param => { Close(); }));
            }
        }

        #endregion

        #region Private methods

        private async void ShowLTVDisabledWarning()
        {
            // The dialog is 500 wide; answering no turns LTV back on through the setter.
            if (!await _dialogService.ShowConfirmation("Warnung: LTV deaktivieren",
                "Achtung! Wenn die Langzeitvalidierung deaktiviert ist, dann sind die abgelegten Dokumente gegebenenfalls nicht mehr Revisionssicher." + Environment.NewLine + "Möchten Sie wirklich fortfahren?", 500))
            IsLTVDisabled = false;
        }

        /// <summary>
        /// Asks the process to close its main window and waits up to 5000 ms on a thread-pool
        /// thread. It returns true only if the process exited in that time.
        /// </summary>
        private async Task<bool> CloseSageProcess(Process process)
        {
            try
            {
                if (process != null)
                {
                    process.CloseMainWindow();
                    var result = await Task.Run(() => process.WaitForExit(5000));

                    // A timeout most likely means the program is waiting on a prompt, so the user
                    // is told to deal with it and retry.
                    if (!result)
                    {
                        await _dialogService.ShowMessage(
                            "Infoniqa schliessen", 
                            "Infoniqa enthält wohl noch ungespeicherte Änderungen. Speichern/Verwerfen Sie die Änderungen und wiederholen Sie den Speichervorgang.",
                            null,
                            470);
                    }

                    // Returning here skips the general error below, so a timeout shows only the
                    // message above.
                    return result;
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility.LogException(ex, $"{Environment.UserName}: {nameof(PelriroSettingsDialogViewModel)}.{nameof(CloseSageProcess)}()");
            }

            // Reached when an exception was caught, or when a null process was passed.
            await _dialogService.ShowError("Infoniqa schliessen", 
                $"Während dem Schliessen von Infoniqa ist ein Fehler aufgetreten.{Environment.NewLine}Probieren Sie Infoniqa selber zu schliessen und wiederholen Sie den Speichervorgang.", 460);
            return false;
        }

        #endregion

        #region Loading

        /// <summary>
        /// Shows one progress dialog for both load steps and refreshes every binding at the end,
        /// whether or not loading succeeded.
        /// </summary>
        public async Task LoadData()
        {
            ProgressDialogController loadController = null;

            try
            {
                loadController = await _dialogService.ShowProgressAsync(string.Empty, "PELRIRO Konfigurationen werden geladen..", true, true);

                // Registry values load first; that step logs its own exceptions, so company
                // settings still load if it fails.
                await LoadRegistryValues();
                await LoadPelriroValues();
            }
            catch (Exception ex)
            {
                await _dialogService.ShowError("Fehler", "Ein unerwarteter Fehler ist aufgetreten.");
                _exceptionUtility.LogException(ex, $"{Environment.UserName}: {nameof(PelriroSettingsDialogViewModel)}.{nameof(LoadData)}()");
            }
            finally
            {
                await _dialogService.HideProgress(loadController);
                // An empty property name tells WPF bindings that every property changed. The
                // auto-properties filled during loading raise no notification of their own, so
                // this is what shows the loaded values.
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Finds which shortcut entries exist for this executable directory and whether their data
        /// still equals the defaults. If the key is missing or empty, it offers to create the
        /// entries and reopens the key when that succeeds.
        /// </summary>
        private async Task LoadRegistryValues()
        {
            try
            {
                // Reset on each load, so a failed earlier attempt doesn't keep editing disabled.
                CanEditMakros = true;

                var keyCurrentUser = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
                var shortCutKey = keyCurrentUser.OpenSubKey(SageShortCutsRegistryPath, RegistryKeyPermissionCheck.ReadSubTree);

                // A key with no values is treated the same as a missing key.
                if (shortCutKey == null || shortCutKey.ValueCount == 0)
                {
                    // False means the user cancelled or creation failed; those paths already
                    // informed the user, so this returns quietly.
                    if (!await FixSageRegistryDefaultShortcuts())
                    {
                        CanEditMakros = false;
                        return;
                    }

                    // Erstelle Vorschlagswerte authomatisch falls keine vorhanden
                    shortCutKey = keyCurrentUser.OpenSubKey(SageShortCutsRegistryPath, RegistryKeyPermissionCheck.ReadSubTree);
                }

                // Reached if the key was still missing after the entries were reported as created.
                if (shortCutKey == null)
                {
                    CanEditMakros = false;
                    await _dialogService.ShowError("Makros auslesen", "Auslesen von Makros ist fehlgeschlagen.", 350);
                    _exceptionUtility.LogException(new Exception("Auslesen von Makros und erstellen von Standardwerten hat nicht funktioniert."),
                        $"{Environment.UserName}: {nameof(PelriroSettingsDialogViewModel)}.{nameof(LoadRegistryValues)}()");

                    return;
                }

                // Value names are compared exactly with _registryBaseValue plus the script name;
                // entries under another directory don't mark a shortcut active.
                var registryNames = shortCutKey.GetValueNames();
                /* Finde aktiven Shortcuts */
                foreach (var reg in registryNames)
                {
                    if (reg == _registryBaseValue + "ExportNotCompletedInvoices.js")
                    {
                        IsExportNotCompletedInvoicesActive = true;
                        // Example: if openDocument.js holds data other than its default string,
                        // the flag is still true but the label switches to the custom text.
                        if (IsDefaultRegistryValue(shortCutKey, reg, ExportNotCompletedInvoicesDefaultRegistryValue))
                        {
                            ExportNotCompletedInvoicesShortcutText = "Export unvollständige Buchungen (Ctrl + Umschalt + E)";
                        }
                        else
                        {
                            ExportNotCompletedInvoicesShortcutText = "Export unvollständige Buchungen (Benutzerdefiniert)";
                        }
                    }
                    else if (reg == _registryBaseValue + "openDocument.js")
                    {
                        IsOpenDocumentActive = true;
                        if (IsDefaultRegistryValue(shortCutKey, reg, OpenDocumentDefaultRegistryValue))
                        {
                            DocumentOpenShortcutText = "Dokument öffnen (Ctrl + Umschalt + O)";
                        }
                        else
                        {
                            DocumentOpenShortcutText = "Dokument öffnen (Benutzerdefiniert)";
                        }
                    }
                    else if (reg == _registryBaseValue + "OpenInvoiceStateWindow.js")
                    {
                        IsApprovalOverviewActive = true;
                        if (IsDefaultRegistryValue(shortCutKey, reg, ApprovalOverviewDefaultRegistryValue))
                        {
                            ApprovalOverviewShortcutText = "Genehmigungsübersicht (Ctrl + Umschalt + R)";
                        }
                        else
                        {
                            ApprovalOverviewShortcutText = "Genehmigungsübersicht (Benutzerdefiniert)";
                        }
                    }
                    else if (reg == _registryBaseValue + "OpenInvoiceStateWindowFullOverview.js")
                    {
                        IsApprovalFullOverviewActive = true;
                        if (IsDefaultRegistryValue(shortCutKey, reg, ApprovalFullOverviewDefaultRegistryValue))
                        {
                            ApprovalFullOverviewShortcutText = "Genehmigungsübersicht alle Belege (Ctrl + Umschalt + G)";
                        }
                        else
                        {
                            ApprovalFullOverviewShortcutText = "Genehmigungsübersicht alle Belege (Benutzerdefiniert)";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions here are only logged, so LoadPelriroValues still runs and CanEditMakros
                // keeps its last value.
                _exceptionUtility.LogException(ex, $"{Environment.UserName}: {nameof(PelriroSettingsDialogViewModel)}.{nameof(LoadRegistryValues)}()");
            }
        }

        /// <summary>
        /// Walks the user through creating the default shortcut entries: two confirmations, a check
        /// that the accounting process is running, then the generation call. It returns true only
        /// when GenerateShortcutRegistryValues reports success.
        /// </summary>
        private async Task<bool> FixSageRegistryDefaultShortcuts()
        {
            ProgressDialogController loadController = null;

            try
            {
                if (!await _dialogService.ShowConfirmation("Makros auslesen", "Die Infoniqa-Tastenkürzel wurden noch nicht registriert." + Environment.NewLine + Environment.NewLine + "Möchten Sie diese jetzt registrieren, um die Archivar-Makros nutzen zu können?", 450))
                    return await ShowDefaultShortcutsAbortMessage();

                // The program has to be open and logged in before the generation call, so the user
                // confirms that first.
                if (!await _dialogService.ShowConfirmationWithPreviousAbort("Makros auslesen", "Bitte öffnen Sie Infoniqa Rechnungswesen und melden Sie sich an, bevor Sie auf Weiter klicken.", 460))
                    return await ShowDefaultShortcutsAbortMessage();

                if (_accountingInterop.GetSageProcess() == null)
                {
                    await _dialogService.ShowError("Makros auslesen", "Infoniqa Prozess wurde nicht gefunden.");
                    return await ShowDefaultShortcutsAbortMessage();
                }

                loadController = await _dialogService.ShowProgressAsync(string.Empty, "Infoniqa Tastenkürzel werden registriert..", true, true);

                // The generation runs on a thread-pool thread while the progress dialog is shown.
                if (await Task.Run(() => _accountingInterop.GenerateShortcutRegistryValues()))
                    return true;

                await _dialogService.ShowError("Makros auslesen", "Die Infoniqa-Tastenkürzel konnten nicht registriert werden.", 420);
            }
            catch (Exception ex)
            {
                _exceptionUtility.LogException(ex, $"{Environment.UserName}: {nameof(PelriroSettingsDialogViewModel)}.BuildSageRegistryDefaultShortcuts()");
                await _dialogService.ShowError("Fehler", "Ein unerwarteter Fehler ist aufgetreten.");
            }
            finally
            {
                await _dialogService.HideProgress(loadController);
            }
            
            // Reached after a reported failure or a caught exception, each of which has already
            // shown an error.
            return false;
        }

        /// <summary>
        /// Always returns false, so callers can return its result directly as the abort result.
        /// </summary>
        private async Task<bool> ShowDefaultShortcutsAbortMessage()
        {
            await _dialogService.ShowMessage("Einstellungen Makros", "Die Tastenkürzel sind nicht registriert." + Environment.NewLine + "Deshalb können die Makros nicht bearbeitet werden.", null, 390);
            return false;
        }

        /// <summary>
        /// The stored data is converted with ToString and compared as an exact string; a missing
        /// value counts as non-default.
        /// </summary>
        private bool IsDefaultRegistryValue(RegistryKey baseKey, string name, string defaultValue)
        {
            string value = baseKey?.GetValue(name)?.ToString();

            if (value == null) return false;

            return value == defaultValue;
        }

        /// <summary>
        /// Loads the company record on a thread-pool thread and copies it into the bindable
        /// properties. A null result or an exception shows an error and leaves the properties
        /// unchanged.
        /// </summary>
        private async Task LoadPelriroValues()
        {
            try
            {
                var info = await Task.Run(() => _accounting.GetMandantInfo(_mandantPath, _mandantPasswd));

                if (info != null)
                {
                    // _info is only set when loading succeeds; SavePelriroSettings writes into it, so
                    // saving after a failed load throws and is reported as a save error.
                    _info = info;

                    FilingPath = info.FilingPath;
                    IsAutomaticOcrActive = info.IsOcrOpeningActive;
                    IsArchivingActive = info.IsArchivingActive;
                    PrivateDocumentPath = info.PrivateFilingPath;
                    // Sets the field, not IsLTVDisabled, so a loaded value of true doesn't open
                    // the LTV warning dialog.
                    _isLtvDisabled = info.IsPdfSignLtvDisabled;
                    IsMandantApprovalInactive = info.IsMandantApprovalInactive;
                    IsMandantPreApprovalActive = info.IsMandantPreApprovalActive;
                    IncludeCommentState = info.IncludeCommentState;
                    EmailSendOnlyPathToDocument = info.EmailSendOnlyPathToDocument;
                    MandantApprovalSageAccounts = info.ApprovalSageAccountsInfo;
                }
                else
                {
                    // With a null result _info keeps its earlier value.
                    await _dialogService.ShowError("Fehler", "Mandant konnte nicht geladen werden.");
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility.LogException(ex, $"{Environment.UserName}: {nameof(PelriroSettingsDialogViewModel)}.LoadSageValues()");
                await _dialogService.ShowError("Fehler", "Mandant konnte nicht geladen werden.");
            }            
        }

        #endregion

        #region Close

        /// <summary>
        /// Raises RequestCloseDialog with null event args; without a subscriber nothing happens.
        /// </summary>
        private void Close()
        {
            RequestCloseDialog?.Invoke(this, null);
        }

        /// <summary>
        /// Raised after a successful save or on abort; the view is expected to close the dialog
        /// when it fires.
        /// </summary>
        public event EventHandler RequestCloseDialog;

        #endregion
    }
}
