/*
 * Keeps the main window title in step with document events and reports the result of licence
 * checks. The constructor stores the services, sets the base title and then registers three
 * mediator handlers. Opening a document builds the title from the opened-document args, closing a
 * document resets it, and a settings save starts a licence check without waiting for it.
 * ValidateAsync turns a LicenseException into a failed result with a message and broadcasts the
 * outcome on the mediator, so listeners get one notification for either result.
 */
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

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException before the
        /// title is set or any handler is registered.
        /// </summary>
        public MainWindowViewModel(ILicenseService licenseService, IExceptionUtility exceptionUtility, ISettings settings, ILicense license, IDialogService dialogService, IExternWebservice webService)
        {
            _licenseService = licenseService ?? throw new ArgumentNullException();
            _license = license ?? throw new ArgumentNullException();
            ExceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
            Settings = settings ?? throw new ArgumentNullException();
            _dialogService = dialogService ?? throw new ArgumentNullException();
            _webService = webService ?? throw new ArgumentNullException();

            WindowTitle = "Archivar";
            // Registration comes last, after every field is assigned, because the settings handler
            // calls ValidateAsync, which uses _licenseService.
            Register();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads and checks the licence file; the result goes out as LicenseValidated, which the
        /// main window shows. checkForNewLicense is not used.
        /// </summary>
        public async Task ValidateAsync(bool checkForNewLicense = false)
        {
            // Stays true unless a LicenseException is caught, so a passed check sends IsValid true
            // with a null Message.
            var isValid = true;
            string msg = null;

            try
            {
                await _licenseService.ValidateAsync();
            }
            catch (LicenseException ex)
            {
                isValid = false;
                msg = "Die Lizenz kann nicht geprüft werden: " + Environment.NewLine + ex.Message;
            }

            // Other exception types are not caught and leave the method before this line, so no
            // LicenseValidated notification is sent for them.
            Mediator.NotifyColleagues(MediatorToken.LicenseValidated(), new OnLicenseValidatedArgs() { IsValid = isValid, Message = msg });
        }

        void MainWindowViewModel_OnDocumentOpening(object args)
        {
            // Args of any other type leave the title unchanged.
            if (args is OnDocumentOpenedArgs openedArgs)
            {
                var title = "Archivar";

                // The pre-approval suffix only appears in the caption of copies; a named document
                // shows no such note.
                var pre = openedArgs.IsPreApprovalFile ? " (Vorgenehmigung)" : "";
                // Copies show a fixed caption with a pre-approval note; otherwise the document
                // name, and no suffix if it is null.
                var tabCaption = openedArgs.AsCopy ? "Temporäre Datei" + pre : openedArgs.Name;
                if (tabCaption != null) title += " - " + tabCaption;
                // Example: a copy of a pre-approval file gives "Archivar - Temporäre Datei
                // (Vorgenehmigung)", and a document named Beleg gives "Archivar - Beleg".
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
            // Resets the title to the same base caption the constructor sets.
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
                // An equal value returns early, so bindings get no PropertyChanged for an
                // unchanged title.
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

        /// <summary>
        /// Removes exactly the three token and handler pairs that Register adds.
        /// </summary>
        private void Unregister()
        {
            Mediator.Unregister(MediatorToken.DocumentOpening(), MainWindowViewModel_OnDocumentOpening);
            Mediator.Unregister(MediatorToken.SettingsSaved(), MainWindowViewModel_OnSettingsSaved);
            Mediator.Unregister(MediatorToken.DocumentClosed(), MainWindowViewModel_OnDocumentClosed);
        }

        #endregion
    }
}
