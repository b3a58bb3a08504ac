/*
 * Drives a dialog that archives a Mandant's approval data. Save shows a progress dialog, derives
 * the Mandant id from the selected preset's path and fetches all approval states from the
 * webservice. When any come back, ExportAsJson serializes them and hands the JSON to
 * MandantArchivingService on a worker thread; Save then notifies colleagues through the Mediator
 * and shows a success message whose callback closes the dialog with true. Failures are shown and
 * logged, and the progress dialog is hidden in every case. Close hides all visible MahApps dialogs
 * before raising RequestCloseDialog, so the host reacts only once no overlay is left.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows.Input;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.UIServices;
using Welbevik.Archivar.UI.ViewModels;
using Welbevik.Framework.UI.Commands;
using Welbevik.Framework.UI.MVVM;
using Welbevik.Archivar;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Welbevik.Archivar.UI;
using Welbevik.Archivar.UI.Models;

#pragma warning disable CS1591

namespace Welbevik.Archivar.DataExtern.UI.Settings
{

    public class ArchivingMandantDialogViewModel : ViewModelBase
    {

        private readonly PresetViewModel _selectedPreset;
        private readonly IExternWebservice _webservice;
        private readonly IAccounting _accounting;
        private readonly IExceptionUtility _exceptionUtility;
        private readonly IJsonFileService _jsonFileService;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="webservice"></param>
        public ArchivingMandantDialogViewModel(IExternWebservice webservice, IAccounting accounting, IExceptionUtility exceptionUtility, IJsonFileService jsonFileService, PresetViewModel selectedPreset, MetroWindow window)
        {
            _selectedPreset = selectedPreset;
            // The four services must be non-null or construction fails; the preset is stored
            // unchecked and is first dereferenced in Save and ExportAsJson.
            _webservice = webservice ?? throw new ArgumentNullException();
            _accounting = accounting ?? throw new ArgumentNullException();
            _exceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
            _jsonFileService = jsonFileService ?? throw new ArgumentNullException();
            // The dialog service is bound to the given window, so progress, message and error
            // dialogs appear over it.
            _dialogService = new global::Archivar.UIBase.Services.DialogService(window);

            CloseCommand = new RelayCommand(_ => Close());
            SaveCommand = new RelayCommand(_ => Save());
        }

        #region Properties 

        public event EventHandler<bool?> RequestCloseDialog;

        public IDialogService DialogService => _dialogService;

        public string Username => Environment.UserName;

        public ICommand SaveCommand { get; }

        public ICommand CloseCommand { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Being async void, callers cannot await it; the dialogResult argument is passed as the
        /// event value, false for the close command and true after a successful archive.
        /// </summary>
        private async void Close(bool dialogResult = false)
        {
            await _dialogService.HideAllVisibleDialogs();
            RequestCloseDialog?.Invoke(this, dialogResult);
        }

        private async void Save()
        {
            ProgressDialogController controller = null;
            try
            {
                controller = await _dialogService.ShowProgressAsync("", $"Mandant wird archiviert..", true, true);
                string mandantId = _accounting.GetIdFromMandantPath(_selectedPreset.MandantPath);
                var result = await _webservice.GetAllApprovalStates(mandantId);
                // A null result and an empty result both take the else branch, so nothing is
                // exported and no Mandant notification is sent.
                if (result?.Any() == true)
                {
                    //Speichern als JSON auf dem ArchivDrive (Archiv_Dat)
                    await Task.Run(() => ExportAsJson(result, mandantId));

                    // Notification happens only after ExportAsJson has finished without throwing,
                    // because the awaited Task.Run rethrows into the catch below.
                    Mediator.NotifyColleagues(MediatorToken.MandantArchived(), _selectedPreset.MandantPath);
                    //Dialog hinweisen
                    await _dialogService.ShowMessage("Mandant erfolgreich archiviert.", "", () => Close(true));
                }
                else
                    await _dialogService.ShowError("Mandant archivieren", $"Keine Daten auf dem Server gefunden.");
            }
            catch (Exception ex)
            {
                await _dialogService.ShowError("Fehler", "Ein unerwarteter Fehler ist aufgetreten.");
                // The log entry is prefixed with the current Windows user name.
                _exceptionUtility.LogException(ex, $"{Environment.UserName}: ExportApprovalDataDialogViewModel.Save()");
            }
            finally
            {
                // Runs after success, after the no-data error and after a failure; controller is
                // still null if ShowProgressAsync itself threw.
                await _dialogService.HideProgress(controller);
            }
        }
        private void ExportAsJson(System.Collections.Generic.IEnumerable<Approval> result, string mandantId)
        {
            // Any exception from building the JSON or archiving leaves this method and surfaces
            // through the awaited Task.Run in Save.
            try
            {
                // The export carries the selected preset, the local time at export and the current
                // Windows user name.
                string json = _jsonFileService.GetApprovalDataExportJsonString(result, _selectedPreset, DateTime.Now, Username);

                var service = new MandantArchivingService();
                service.ArchiveMandant(_selectedPreset.MandantPath, mandantId, json);
            }
            catch (Exception)
            {
                throw;
            } 
        }

        #endregion Methods
    }
}
