using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Settings;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UI.Views;
using Welbevik.Archivar.UIServices;
using Welbevik.Framework.UI.MVVM;
using System;
using System.Threading.Tasks;

namespace Welbevik.Archivar.UI.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        #region Fields

        private readonly ILicenseService _licenseService;
        private readonly ILicense _license;
        private readonly IDialogService _dialogService;
        private readonly IExternWebservice _webService;
        private string _windowTitle;

        #endregion

        #region Constructors & Destructor

        public MainWindowViewModel(ILicenseService licenseService, IExceptionUtility exceptionUtility, ISettings settings, ILicense license, IDialogService dialogService, IExternWebservice webService)
        {
            _licenseService = licenseService ?? throw new ArgumentNullException();
            _license = license ?? throw new ArgumentNullException();
            ExceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
            Settings = settings ?? throw new ArgumentNullException();
            _dialogService = dialogService ?? throw new ArgumentNullException();
            _webService = webService ?? throw new ArgumentNullException();

            WindowTitle = "Archivar";
            Register();
        }

        #endregion

        #region Methods

        /// <summary>
        /// checkForNewLicense is passed on to the local file check. The server result wins when it
        /// is positive; otherwise the local file decides.
        /// </summary>
        public async Task ValidateAsync(bool checkForNewLicense = false)
        {
            var isValid = false;

            try
            {
                // Stops with a message when no licence file is set and the web service returns no
                // content for the key.
                if (GetSetting<PreferencesSettings>().LicenseFile == "" && string.IsNullOrEmpty(_webService.GetLicenseContent(Settings.LicenseKey)))
                {
                    await _dialogService.ShowMessage("Archivar", "Die Lizenzdatei konnte nicht geladen werden.", null, 0, true);
                }
                else
                {
                    ((ViewModelBase)License).IsBusy = true;

                    var serverResponseCallback = _licenseService.ValidateLicenseFromServer();
                    var licenseValidation = _licenseService.ValidateLicenseFromLocalFile(checkForNewLicense, Settings.LicenseKey);

                    if (!serverResponseCallback.Key)
                    {
                        isValid = licenseValidation.Key;
                        if (!isValid)
                            await _dialogService.ShowMessage("Archivar | Lizenz", "Die Lizenz kann nicht geprüft werden: " + Environment.NewLine + licenseValidation.Value, null, 0, true);
                    }
                    else
                    {
                        // Valid by the server; a failing local check is only shown as a warning.
                        isValid = serverResponseCallback.Key;
                        if (!licenseValidation.Key)
                            await _dialogService.ShowMessage("Achtung", licenseValidation.Value, null, 0, true);
                    }
                }
                if (isValid)
                    License.Success();
                else
                    License.Failed(string.Empty);

                ((ViewModelBase)License).IsBusy = false;

                // Sent after every validation that does not throw, whether valid or not.
                Mediator.NotifyColleagues(MediatorToken.ValidateServiceLicence(), null);
            }
            catch (LicenseException ex)
            {
                ((ViewModelBase)License).IsBusy = false;
                await _dialogService.ShowMessage("Archivar | Lizenz", "Die Lizenz kann nicht geprüft werden: " + Environment.NewLine + ex.Message, null, 0, true);
                License.Failed(string.Empty);
            }
        }

        void MainWindowViewModel_OnDocumentOpening(object args)
        {
            if (args is OnDocumentOpenedArgs openedArgs)
            {
                var title = "Archivar";

                var pre = openedArgs.IsPreApprovalFile ? " (Vorgenehmigung)" : "";
                // Copies show a fixed caption with a pre-approval note; otherwise the document
                // name, and no suffix if it is null.
                var tabCaption = openedArgs.AsCopy ? "Temporäre Datei" + pre : openedArgs.Name;
                if (tabCaption != null) title += " - " + tabCaption;
                WindowTitle = title;
            }
        }

        void MainWindowViewModel_OnSettingsSaved(object args)
        {
            // Settings may carry a new licence key, so the licence is checked again without
            // waiting.
            TaskUtilities.FireAndForgetSafeAsync(ValidateAsync());
        }

        void MainWindowViewModel_OnDocumentClosed(object args)
        {
            WindowTitle = "Archivar";
        }

        #endregion

        #region Properties

        public IExceptionUtility ExceptionUtility { get; }

        public ISettings Settings { get; }

        public IDialogService DialogService => _dialogService;

        public ILicense License => _license;

        public ILicenseService LicenseService => _licenseService;

        public string WindowTitle
        {
            get => _windowTitle;
            set
            {
                if (value == _windowTitle) return;
                _windowTitle = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Mediator

        private void Register()
        {
            Mediator.Register(MediatorToken.DocumentOpening(), MainWindowViewModel_OnDocumentOpening);
            Mediator.Register(MediatorToken.SettingsSaved(), MainWindowViewModel_OnSettingsSaved);
            Mediator.Register(MediatorToken.DocumentClosed(), MainWindowViewModel_OnDocumentClosed);
        }

        private void Unregister()
        {
            Mediator.Unregister(MediatorToken.DocumentOpening(), MainWindowViewModel_OnDocumentOpening);
            Mediator.Unregister(MediatorToken.SettingsSaved(), MainWindowViewModel_OnSettingsSaved);
            Mediator.Unregister(MediatorToken.DocumentClosed(), MainWindowViewModel_OnDocumentClosed);
        }

        #endregion
    }
}
