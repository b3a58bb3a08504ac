/*
 * Drives a dialog that exports the application settings to a folder or imports them from a file,
 * switched by IsImport. Toggling IsImport relabels the action button and clears FolderPath, and
 * SetFolder then opens a file picker for import or a folder picker for export. Save performs the
 * transfer through ISettings.ImportExport behind a progress dialog, reports success and closes
 * with a result of true only after an import. Close hides remaining dialogs before raising
 * RequestCloseDialog with that result.
 */
using System.Windows;
using System.Windows.Input;
using Welbevik.Framework.UI.MVVM;
using Welbevik.Framework.UI.Commands;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.Settings;
using Welbevik.Archivar.UIServices;
using Archivar.UIBase.Services;
using System;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Welbevik.Archivar.Auxiliary;

namespace Welbevik.Archivar.DataExtern.UI.Settings
{
    public class ExportSettingsDialogViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Starts at the export label, matching the default IsImport value of false.
        /// </summary>
        private  string _exportImportButtonText;
        private string _path;
        private bool _isImport;
        private readonly ISettings _settings;
        private readonly IDocumentsSelector _documentsSelector;
        private readonly IExceptionUtility _exceptionUtility;
        private readonly IDialogService _dialogService;
        #endregion

        #region Constructor
        public ExportSettingsDialogViewModel(ISettings settings, IDocumentsSelector documentSelector, IExceptionUtility exceptionUtility, MetroWindow window)
        {
            _settings = settings ?? throw new ArgumentNullException();
            _documentsSelector = documentSelector ?? throw new ArgumentNullException();
            _exceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
            _dialogService = new DialogService(window);
            _exportImportButtonText = "Exportieren";

            CloseCommand = new RelayCommand(param => Close(false));
            SaveCommand = new RelayCommand(param => Save(), param => !string.IsNullOrEmpty(FolderPath));
            SetFolderCommand = new RelayCommand(param => SetFolder());
        }
        #endregion

        #region
        /// <summary>
        /// Read-only; its change notification is raised from the IsImport setter.
        /// </summary>
        public string ExportImportButtonText
        {
            get => _exportImportButtonText;
        }
        #endregion

        #region Properties
        public bool IsImport
        {
            get => _isImport;
            set
            {
                if (value == _isImport)
                    return;

                _isImport = value;
                OnPropertyChanged();

                // The label follows the mode, and the path is cleared because a folder chosen for
                // export is not a file for import or the other way round; this also disables
                // SaveCommand until a new selection.
                _exportImportButtonText = _isImport ? "Importieren" : "Exportieren";
                OnPropertyChanged(nameof(ExportImportButtonText));
                FolderPath = string.Empty;
            }
        }

        public string FolderPath
        {
            get => _path;
            set
            {
                if (value == _path)
                    return;

                _path = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Commands
        public ICommand SetFolderCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand CloseCommand { get; }
        #endregion

        public event EventHandler<bool> RequestCloseDialog;

        #region Private Methods
        private void SetFolder()
        {
            string selectedPath = null;
            // Import needs a single settings file, export a target folder; both start from the
            // current FolderPath.
            if (_isImport)
                selectedPath = _documentsSelector.GetFileSelection(FolderPath);
            else
                selectedPath = _documentsSelector.GetFolderSelection(FolderPath);

            if (!string.IsNullOrEmpty(selectedPath))
                FolderPath = selectedPath;
        }

        /// <summary>
        /// CloseCommand passes false explicitly; only the success path after a save can pass true.
        /// </summary>
        private async void Close(bool dialogResult = false)
        {
            await _dialogService.HideAllVisibleDialogs();
            RequestCloseDialog?.Invoke(this, dialogResult);
        }

        private async void Save()
        {
            ProgressDialogController dialog = null;

            try
            {
                // The same participle is reused in both the progress text and the success message.
                string exportImport = "exportiert";
                if(IsImport)
                    exportImport = "importiert";
                dialog = await _dialogService.ShowProgressAsync("", "Einstellungen werden " + exportImport + "..");

                // Runs inside Save on the calling thread, not through Task.Run; any exception it
                // throws goes to the catch below.
                _settings.ImportExport(FolderPath, IsImport);
                // Passing _isImport makes the dialog result true only after an import, false after
                // an export.
                await _dialogService.ShowMessage("Einstellungen erfolgreich " + exportImport + ".", "", () => Close(_isImport));

            }
            catch (Exception ex)
            {
                // FileAlreadyExistsException gets its own message about settings already copied to
                // that folder; every other exception shows the generic error, and both cases are
                // logged afterwards.
                if (ex is FileAlreadyExistsException)
                    await _dialogService.ShowError("Fehler", "Einstelllungen wurden bereits in dieses Verzeichnis kopiert.");
                else
                    await _dialogService.ShowError("Fehler", "Ein unerwarteter Fehler ist aufgetreten.");

                _exceptionUtility.LogException(ex, Environment.UserName + ": ExportSettingsDialogViewModel.Save()");
            }
            finally
            {
                // Hides the progress dialog on success or failure; dialog is null here if
                // ShowProgressAsync failed.
                await _dialogService.HideProgress(dialog);
            }
        }
        #endregion
    }
}
