/*
 * Backs a dialog that fetches every approval state for the selected preset's mandant from the web
 * service and writes them as JSON into a folder the user picks. SetFolderCommand fills FolderPath
 * through the documents selector, and SaveCommand is executable only while FolderPath is non-empty
 * and a preset is set. Save shows a progress dialog, resolves the mandant id from the preset's
 * MandantPath, fetches the approvals and hands them to ExportAsJson on a worker thread. On success
 * it shows a message whose callback runs Close, which hides any remaining dialogs before raising
 * RequestCloseDialog so the owning view can close.
 */
using System.Windows;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Welbevik.Framework.UI.MVVM;
using Welbevik.Framework.UI.Commands;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UI.ViewModels;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.UIServices;
using Archivar.UIBase.Services;
using System;
using MahApps.Metro.Controls;
using Welbevik.Archivar.DataExtern;
using System.Threading.Tasks;
using MahApps.Metro.Controls.Dialogs;

namespace Welbevik.Archivar.DataExtern.UI.Settings
{
    public class ExportApprovalDataDialogViewModel : ViewModelBase
    {
        #region Fields
        private string _path;
        private readonly IExternWebservice _webservice;
        private readonly IAccounting _accounting;
                /// <summary>
                /// Not null-checked in the constructor, unlike the services; SaveCommand's
                /// can-execute predicate tests it instead.
                /// </summary>
                PresetViewModel _selectedPreset;
        private readonly IDocumentsSelector _documentsSelector;
        private readonly IExceptionUtility _exceptionUtility;
        private readonly IDialogService _dialogService;
        private readonly IJsonFileService _jsonFileService;
        #endregion

        #region Constructor
        public ExportApprovalDataDialogViewModel(PresetViewModel selectedPreset, IExternWebservice webservice, IAccounting accounting, IDocumentsSelector documentSelector, IExceptionUtility exceptionUtility, IJsonFileService jsonFileService, MetroWindow window)
        {
            _selectedPreset = selectedPreset;
            _webservice = webservice ?? throw new ArgumentNullException();
            _accounting = accounting ?? throw new ArgumentNullException();
            _documentsSelector = documentSelector ?? throw new ArgumentNullException();
            _exceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
            _jsonFileService = jsonFileService ?? throw new ArgumentNullException();
            // The dialog service is built here from the passed window rather than injected, so
            // every progress, message and error dialog appears over that window.
            _dialogService = new DialogService(window);

            CloseCommand = new RelayCommand(param => Close());
            // Re-evaluated by the command, so the Save button stays disabled until a folder has
            // been chosen.
            SaveCommand = new RelayCommand(param => Save(), param => !string.IsNullOrEmpty(FolderPath) && _selectedPreset != null);
            SetFolderCommand = new RelayCommand(param => SetFolder());
        }
        #endregion

        #region Properties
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

        #region Events
        public event EventHandler RequestCloseDialog;
        #endregion

        #region Private Methods
        private void SetFolder()
        {
            // The current FolderPath is the picker's starting point; a null or empty result, as on
            // cancel, leaves the path unchanged.
            var selectedPath = _documentsSelector.GetFolderSelection(FolderPath);
            if (!string.IsNullOrEmpty(selectedPath))
                FolderPath = selectedPath;
        }

        /// <summary>
        /// async void because it runs from a command and a message callback; dialogs are hidden
        /// first so none stay open over a closing view, and the event carries null event args.
        /// </summary>
        private async void Close()
        {
            await _dialogService.HideAllVisibleDialogs();
            RequestCloseDialog?.Invoke(this, null);
        }

        private async void Save()
        {
            // Declared outside the try so the finally block can hide it; it stays null if
            // ShowProgressAsync itself throws.
            ProgressDialogController dialog = null;

            try
            {
                dialog = await _dialogService.ShowProgressAsync("", "Mandantensicherung wird erstellt..");

                var mandantId = _accounting.GetIdFromMandantPath(_selectedPreset.MandantPath);
                var result = await _webservice.GetAllApprovalStates(mandantId);

                // A null or empty result writes no file and shows a "no data on the server" error
                // instead.
                if (result != null && result.Any())
                {
                    // Task.Run moves JSON building and file writing off the UI thread; any
                    // exception from ExportAsJson is rethrown at this await and handled by the
                    // catch below.
                    await Task.Run(() => ExportAsJson(result));
                    await _dialogService.ShowMessage("Daten erfolgreich gesichert.", "", () => Close());

                }
                else
                    await _dialogService.ShowError("Export Genehmigungen", "Keine Daten auf dem Server gefunden.");

            }
            catch (Exception ex)
            {
                await _dialogService.ShowError("Fehler", "Ein unerwarteter Fehler ist aufgetreten.");
                // The log entry is tagged with the Windows user name and the method name, after
                // the generic error has been shown.
                _exceptionUtility.LogException(ex, Environment.UserName + ": ExportApprovalDataDialogViewModel.Save()");
            }
            finally
            {
                // Runs on every path, success, empty result or failure; on success the message is
                // awaited first, so the progress dialog stays until that call returns.
                await _dialogService.HideProgress(dialog);
            }
        }

        private void ExportAsJson(IEnumerable<Approval> result)
        {
            // One timestamp feeds both the JSON content and the file name, so the two always
            // match.
            var date = DateTime.Now;
            var json = _jsonFileService.GetApprovalDataExportJsonString(result, _selectedPreset, date, Environment.UserName);

            // A null or empty JSON string counts as a failure: the exception thrown in the else
            // branch surfaces in Save's catch as the generic error and is logged.
            if (!string.IsNullOrEmpty(json))
            {
                // Name pattern is "<last segment of
                // MandantPath>_Approvals_<yyyy-MM-dd_HH-mm-ss>.archivar"; for a MandantPath of
                // "X:\Mandanten\M01" it starts "M01_Approvals_".
                string path = Path.Combine(FolderPath, string.Format("{0}_Approvals_{1:yyyy-MM-dd_HH-mm-ss}.archivar", Path.GetFileName(_selectedPreset.MandantPath), date));
                // If that file already exists, nothing is written and no exception is raised, so
                // Save still shows its success message.
                if (File.Exists(path))
                    return;

                File.WriteAllText(path, json);
            }
            else
                throw new Exception("ExportApprovalDataDialogViewModel.ExportAsJson(): Daten konnte nicht in Json umgewandelt werden");

        }
        #endregion
    }
}
