/*
 * Contract for the settings screen's view model. It covers operations (initialize, save, license
 * handling, support text), commands bound to the view, and state grouped by area: theme, presets,
 * responsible users and their departments, SMTP settings, export data and approval loading.
 * IsChanged and AcceptChanges expose change tracking. Besides HasErrors, there is one error flag
 * per settings area so each section can be flagged on its own. RequestCloseDialog lets the
 * implementation ask its view to close.
 */
using Archivar.UIBase.Settings.Extern;
using Welbevik.Archivar.Settings.Extern;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Welbevik.Archivar.UI.ViewModels
{
    public interface ISettingsViewModel
    {
        /// <summary>
        /// These operations return Tasks so callers can await them.
        /// </summary>
        Task Initialize();
        Task Save();
        Task ValidateLicense();
        Task GetNewLicense();
        string BuildSupportText();
        Task SetLicense(string licenseFilePath);

        ICommand ExportSettingsCommand { get; }
        ICommand ArchivingMandantCommand { get; }
        ICommand ExportApprovalDataCommand { get; }
        ICommand AddResponsibleUserCommand { get; }
        ICommand RemoveResponsibleUserCommand { get; }
        ICommand AddDepartmentCommand { get; }
        ICommand RemoveDepartmentCommand { get; }
        ICommand SaveCommand { get; }
        ICommand AddPresetCommand { get; }
        ICommand RemovePresetCommand { get; }
        ICommand OpenErrorLogsCommand { get; }
        ICommand OpenPelriroErrorLogsCommand { get; }
        ICommand DownloadArchivarUpdateCommand { get; }
        ICommand AddSMTPSettingCommand { get; }
        ICommand RemoveSMTPSettingCommand { get; }
        ICommand SendTestEmailCommand { get; }
        bool IsSystemTheme
        {
            get;
            set;
        }
        bool IsLightTheme
        {
            get;
            set;
        }
        bool IsDarkTheme
        {
            get;
            set;
        }
        bool IsArchivarUpdateAvailable
        {
            get;
            set;
        }
        bool ShowAllPresets
        {
            get;
            set;
        }
        string EmailAttachmentName
        {
            get;
            set;
        }
        string EmailSubjectText
        {
            get;
            set;
        }
        bool IsExternApprovalModulActive { get; }
        bool IsApprovalSubTabVisible { get; }
        string AppTitle { get; }
        bool IsExternArchivar { get; }

        /// <summary>
        /// These match the per-item contracts of the SMTP, responsible-user and department view
        /// models, whose AcceptChanges resets State to none.
        /// </summary>
        bool IsChanged { get; }
        void AcceptChanges();
        void ResetAppTheme();

        /// <summary>
        /// Error flags per area: presets, responsible users, departments, SMTP, approval, export
        /// data and app.
        /// </summary>
        bool HasErrors { get; }
        bool HasPresetErrors { get; }
        bool HasResponsibleUserErrors { get; }
        bool HasDepartmentErrors { get; }
        bool HasSMTPSettingErrors { get; }
        bool HasApprovalErrors { get; }
        bool HasExportDataErrors { get; }
        bool HasAppErrors { get; }
        
        /// <summary>
        /// Only the loading flag is settable. Its negation is exposed read-only for bindings that
        /// need the inverse.
        /// </summary>
        bool IsLoadingApprovalSettings { get; set; }
        bool IsNotLoadingApprovalSettings { get; }
        string LoadingErrorMessage { get; set; }

        IExportDataViewModel ExportData { get; set; }
        IEnumerable<IResponsibleUserViewModel> ResponsibleUsers { get; }
        IResponsibleUserViewModel SelectedResponsibleUser { get; set; }
        IEnumerable<IDepartmentViewModel> ResponsibleUserDepartments { get; }
        /// <summary>
        /// Departments and SMTP settings each come in two lists, one of them "WithEmpty".
        /// ISMTPSettingViewModel.IsEmpty and IDepartmentViewModel.IsEmpty report whether an item
        /// holds no entered values.
        /// </summary>
        IEnumerable<IDepartmentViewModel> ResponsibleUserDepartmentsWithEmpty { get; }
        IEnumerable<IDepartmentViewModel> AllAvailableDepartmentsForCurrentResponsibleUser { get; }
        IDepartmentViewModel SelectedDepartment { get; set; }
        IEnumerable<ISMTPSettingViewModel> SMTPSettingsWithEmpty { get; }
        IEnumerable<ISMTPSettingViewModel> SMTPSettings { get; }
        ISMTPSettingViewModel SelectedSMTPSetting { get; set; }

        string LicenseName { get; }
        string LicenseDetails { get; }

        /// <summary>
        /// Settable, so the host can supply the dialog service the view model uses to show its
        /// dialogs.
        /// </summary>
        Welbevik.Archivar.UIServices.IDialogService DialogService { get; set; }
        bool CanSave { get; }
        string ResponsibleUserCount { get; }

        bool SelectAllPages { get; set; }
        IEnumerable<PresetViewModel> Presets { get; }
        PresetViewModel SelectedPreset { get; set; }

        bool PreferDocumentCopy { get; set; }
        bool ShowDocumentOpenModeDialog { get; set; }
        bool IsLoggingActive { get; set; }
        bool IsPelriroLoggingActive { get; set; }

        event EventHandler RequestCloseDialog;
    }
}
