/*
 * Checks one MandantPreset's settings and shows the outcome as a list of result rows in a dialog.
 * StartTest opens a progress dialog and fetches mandant info through the accounting service on a
 * worker thread. It then adds seven rows: three preset paths, the login result, two paths read
 * from the fetched info, and a registry check. The path, registry and mandant-info helpers catch
 * and log their own exceptions, so a failing check gives an invalid row instead of stopping the
 * list. RestartTestCommand runs the whole test again, and AbortCommand raises RequestCloseDialog
 * so the owning view can close.
 */
using Archivar.UIBase.Services;
using Welbevik.Framework.UI.Commands;
using Welbevik.Framework.UI.MVVM;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

using IDialogService = Welbevik.Archivar.UIServices.IDialogService;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Presets;
using Microsoft.Win32;
using Welbevik.Archivar;
using Archivar.UIBase.Settings;

namespace Archivar.UIBase.Settings
{
    /// <summary>
    /// View Model for the settings test window
    /// </summary>
    public class SettingsTestDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Not null-checked. A null preset makes the path reads in StartTest throw, which its catch
        /// turns into the generic error dialog.
        /// </summary>
        private readonly MandantPreset _preset;
        private readonly IExceptionUtility _exceptionUtility;
        private readonly IAccounting _accounting;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="exceptionUtility"></param>
        /// <param name="accounting"></param>
        /// <param name="preset"></param>
        /// <param name="window"></param>
        public SettingsTestDialogViewModel(IExceptionUtility exceptionUtility, IAccounting accounting, MandantPreset preset, MetroWindow window)
        {
            // The two services are required. The preset and window are not checked here.
            _exceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
            _accounting = accounting ?? throw new ArgumentNullException();
            // Progress and error dialogs are shown through a service built from the window passed
            // in.
            _dialogService = new DialogService(window);
            _preset = preset;

            // The command parameter is ignored. StartTest is async void, so the command returns at
            // its first await.
            RestartTestCommand = new RelayCommand((param) =>
            {
                StartTest();
            });

            AbortCommand = new RelayCommand((param) =>
            {
                Close();
            });

        }

        /// <summary>
        /// the collection of test results
        /// </summary>
        public ObservableCollection<SettingsTestResult> SettingsTestResultCollection { get; set; }

        /// <summary>
        /// Gets the restart test command.
        /// </summary>
        /// <value>
        /// The restart test command.
        /// </value>
        public ICommand RestartTestCommand { get; private set; }
        /// <summary>
        /// Gets the abort command.
        /// </summary>
        /// <value>
        /// The abort command.
        /// </value>
        public ICommand AbortCommand { get; private set; }

        /// <summary>
        /// start the asynchron mandant info download to test the settings
        /// </summary>
        public async void StartTest()
        {
            // Declared outside the try so that finally can hide the dialog. If ShowProgressAsync
            // throws, null is passed to HideProgress.
            ProgressDialogController controller = null;
            try
            {
                controller = await _dialogService.ShowProgressAsync("Mandant überprüfen", "Prüfung wird ausgeführt...", true, true);
                // Each run replaces the collection instance, so a change notification is needed
                // for the binding to pick up the new instance. Rows added afterwards notify
                // through the ObservableCollection itself.
                SettingsTestResultCollection = new ObservableCollection<SettingsTestResult>();
                OnPropertyChanged(nameof(SettingsTestResultCollection));
                // Failures inside GetMandantInfo are logged and come back as null. The checks
                // below treat null as a failed login.
                var info = await GetMandantInfo();
                SettingsTestResultCollection.Add(CheckAndGetPathItem("Mandant - Mandantenpfad", _preset.MandantPath));
                SettingsTestResultCollection.Add(CheckAndGetPathItem("Mandant - Alternativer Ablagepfad", _preset.AlternateFilingPath, true));
                SettingsTestResultCollection.Add(CheckAndGetPathItem("Mandant - Belegeingangspfad", _preset.DefaultInputPath, true));
                SettingsTestResultCollection.Add(CheckAndGetMandantLoginItem(info));
                // When info is null the path is null too, so CheckAndGetPathItem takes its
                // empty-path branch before it reads isValidFalse. That branch marks this required
                // row invalid and the optional row on the next line valid.
                SettingsTestResultCollection.Add(CheckAndGetPathItem("PELRIRO - Ablagepfad", info?.FilingPath, false, info == null, "Login fehlgeschlagen."));
                SettingsTestResultCollection.Add(CheckAndGetPathItem("PELRIRO - vertraulicher Ablagepfad", info?.PrivateFilingPath, true, info == null, "Login fehlgeschlagen."));
                SettingsTestResultCollection.Add(CheckIsInfoniqaDMSRegistred());
            }
            catch (Exception ex)
            {
                _exceptionUtility.LogException(ex, Environment.UserName + ": " + nameof(SettingsTestDialogViewModel) + "." + nameof(GetMandantInfo) + "()");
                await _dialogService.ShowError("Fehler", "Ein unerwarteter Fehler ist während dem Überprüfen aufgetreten.");
            }
            finally
            {
                // Runs on success and failure alike. The second notification makes the view
                // re-read the collection once the progress dialog is gone.
                await _dialogService.HideProgress(controller);
                OnPropertyChanged(nameof(SettingsTestResultCollection));
            }
        }

        /// <summary>
        /// The row is valid only when the registry value matches. A missing or different value and
        /// a read exception both end as invalid, with different texts.
        /// </summary>
        private SettingsTestResult CheckIsInfoniqaDMSRegistred()
        {
            var result = new SettingsTestResult();
            result.Title = "PELRIRO - DMS Registrierung";
            try
            {
                // HKLM path under WOW6432Node, the 32-bit registry view on 64-bit Windows.
                var registryKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\SESAM Software\5.0\Sesam\DMS";
                if (CheckHasRegistryValue(registryKeyPath, "provider", "Archivar.SageDMSProvider"))
                {
                    result.IsValid = true;
                    result.AdditionalTitle = "Überprüfung erfolgreich";
                    result.Message = "Archivar ist als DMS registriert.";
                    return result;
                }
                else
                {
                    result.AdditionalTitle = "Archivar ist nicht als DMS registriert";
                    result.Message = "Mögliche Ursache: Update von Infoniqa." + Environment.NewLine + "Lösung: Archivar neu installieren.";
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility.LogException(ex, Environment.UserName + ": " + nameof(SettingsTestDialogViewModel) + "." + nameof(CheckIsInfoniqaDMSRegistred) + "()");
                result.AdditionalTitle = "Überprüfung fehlgeschlagen";
                result.Message = "Es konnte nicht geprüft werden, ob Archivar als DMS registriert ist.";
            }
            // Reached from the not-registered branch and from the catch. The success branch has
            // already returned.
            result.IsValid = false;

            return result;
        }

        /// <summary>
        /// Registry.GetValue yields null here when the key or the value is missing, so both cases
        /// return false. The comparison ignores case, so a stored value that differs only in letter
        /// case still matches.
        /// </summary>
        private bool CheckHasRegistryValue(string path, string valueName, string value)
        {
            // Read result
            var pelriroDmsKeyValue = Registry.GetValue(path, valueName, defaultValue: null);
            if (pelriroDmsKeyValue != null)
            {
                if (pelriroDmsKeyValue?.ToString()?.ToLower().Equals(value, StringComparison.InvariantCultureIgnoreCase) ?? false)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks in order: an empty path first (valid if optional, invalid if required), then
        /// isValidFalse forces invalid, otherwise Directory.Exists decides. For example, an
        /// optional "" gives a valid "optional" row, and a nonexistent folder gives an invalid "not
        /// found" row. invalidMessage is used only when isValidFalse is set and the message is not
        /// empty.
        /// </summary>
        private SettingsTestResult CheckAndGetPathItem(string name, string path, bool isOptionalValue = false, bool isValidFalse = false, string invalidMessage = "")
        {
            var result = new SettingsTestResult();
            try
            {
                result.Title = name;
                // The path itself is shown unless the empty-path branch overwrites it.
                result.AdditionalTitle = path;
                if (String.IsNullOrEmpty(path))
                {
                    result.AdditionalTitle = "Kein Wert angegeben";
                    if (isOptionalValue)
                    {
                        result.IsValid = true;
                        result.Message = "Dieser Wert ist optional.";
                    }
                    else
                    {
                        result.IsValid = false;
                        result.Message = "Dieser Wert ist zwingend erforderlich für die korrekt funktionsweise des Archivars.";
                    }
                    return result;
                }
                if (isValidFalse)
                {
                    result.IsValid = false;
                }
                else
                {
                    // Directory.Exists returns false instead of throwing for missing, malformed or
                    // inaccessible paths, so an unreachable share shows as not found.
                    result.IsValid = Directory.Exists(path);
                }
                if (result.IsValid)
                {
                    result.Message = "Der Pfad wurde erfolgreich abgerufen.";
                }
                else
                {
                    result.Message = isValidFalse && !String.IsNullOrEmpty(invalidMessage) ? invalidMessage : "Der Pfad wurde nicht gefunden.";
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility.LogException(ex, Environment.UserName + ": " + nameof(SettingsTestDialogViewModel) + "." + nameof(CheckAndGetPathItem) + "()");
                result.IsValid = false;
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Login counts as successful only when info is not null. Error details were already logged
        /// in GetMandantInfo and do not reach this row.
        /// </summary>
        private SettingsTestResult CheckAndGetMandantLoginItem(MandantInfo info)
        {
            var result = new SettingsTestResult();
            result.Title = "PELRIRO - Mandantenlogin";
            result.AdditionalTitle = _preset.MandantPath;
            if (info is not null)
            {
                result.IsValid = true;
            }
            else
            {
                result.IsValid = false;
            }
            if (result.IsValid)
            {
                result.Message = "Login erfolgreich.";
            }
            else
            {
                result.Message = "Login fehlgeschlagen.";
            }
            return result;
        }

        /// <summary>
        /// The accounting call runs on the thread pool so the UI thread stays responsive. An
        /// exception rethrown by the await is logged and turned into null, so callers cannot tell a
        /// failure from a null answer.
        /// </summary>
        private async Task<MandantInfo> GetMandantInfo()
        {
            try
            {
                return await Task.Run(() =>
                {
                    return _accounting.GetMandantInfo(_preset.MandantPath, _preset.MandantPassword);
                });
            }
            catch (Exception ex)
            {
                _exceptionUtility.LogException(ex, Environment.UserName + ": " + nameof(SettingsTestDialogViewModel) + "." + nameof(GetMandantInfo) + "()");
            }
            return null;
        }

        /// <summary>
        /// Raised with null event args. The view that subscribed decides how to close.
        /// </summary>
        private void Close()
        {
            RequestCloseDialog?.Invoke(this, null);
        }

        /// <summary>
        /// occurs when the dialog is request to close
        /// </summary>
        public event EventHandler RequestCloseDialog;
    }
}
