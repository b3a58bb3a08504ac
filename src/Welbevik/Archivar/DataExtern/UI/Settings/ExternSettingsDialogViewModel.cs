using Archivar.DataExtern;
using Archivar.UIBase.Settings.Extern;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.DataExtern.Webservice.Auxiliary;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Security;
using Welbevik.Archivar.Settings;
using Welbevik.Archivar.Settings.Extern;
using Welbevik.Archivar.UI;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UI.ViewModels;
using Welbevik.Framework.Collections;
using Welbevik.Framework.UI.Commands;
using Welbevik.Framework.UI.MVVM;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Welbevik.Archivar.DataExtern.UI.Settings
{
	/// <summary>
	/// Settings view model of the extern Archivar: adds the approval settings (responsible users and
	/// groups, kept on the web service), the SMTP servers, the automatic export, the e-mail texts,
	/// and the dialogs for settings export/import, approval data export and mandant archiving.
	/// </summary>
	public class ExternSettingsDialogViewModel : SettingsDialogViewModel, ISettingsViewModel
	{
		#region Fields
		private readonly ISettings _settings;
		private readonly IExceptionUtility _exceptionUtility;
		private readonly IExternWebservice _webservice;
		private readonly IDocumentsSelector _documentsSelector;
		private readonly IJsonFileService _jsonFileService;
		private readonly ICustomerSymmetricKeyService _customerSymmetricKeyService;

		/// <summary>
		/// These collections are replaced on every load. Their ItemPropertyChanged handlers are
		/// moved to each new collection.
		/// </summary>
		private ObservableCollectionNotifying<IResponsibleUserViewModel> _responsibleUsers = new ObservableCollectionNotifying<IResponsibleUserViewModel>();
		private ObservableCollectionNotifying<IDepartmentViewModel> _departments = new ObservableCollectionNotifying<IDepartmentViewModel>();
		private ObservableCollectionNotifying<ISMTPSettingViewModel> _smtpSettings = new ObservableCollectionNotifying<ISMTPSettingViewModel>();
		// Removed entries that the server still holds; they are sent once more, marked deleted.
		private readonly List<IResponsibleUserViewModel> _deletedResponsibleUsers = new List<IResponsibleUserViewModel>();
		private readonly List<IDepartmentViewModel> _deletedDepartments = new List<IDepartmentViewModel>();
		private IExportDataViewModel _exportData;
		private IResponsibleUserViewModel _selectedResponsibleUser;
		private IDepartmentViewModel _selectedDepartment;
		private ISMTPSettingViewModel _selectedSMTPSetting;
		/// <summary>
		/// While true, the add commands are disabled, so no entry goes into a collection that is
		/// about to be replaced.
		/// </summary>
		private bool _isLoadingApprovalSettings;
		private string _loadingErrorMessage;
		#endregion

		public ExternSettingsDialogViewModel(ISettings settings, IPdfInteractor pdfInteractor, ILicenseService licenseService, IExceptionUtility exceptionUtility,
			IAccounting accounting, IAccountingInterop accountingInterop, IExternWebservice webservice, IDocumentsSelector documentsSelector,
			IJsonFileService jsonFileService, ICustomerSymmetricKeyService customerSymmetricKeyService, string version)
			: base(settings, pdfInteractor, licenseService, exceptionUtility, accounting, accountingInterop, version)
		{
			_settings = settings;
			_exceptionUtility = exceptionUtility;
			_webservice = webservice ?? throw new ArgumentNullException();
			_documentsSelector = documentsSelector ?? throw new ArgumentNullException();
			_jsonFileService = jsonFileService ?? throw new ArgumentNullException();
			_customerSymmetricKeyService = customerSymmetricKeyService ?? throw new ArgumentNullException();

			ExportSettingsCommand = new RelayCommand(param => ExportSettings());
			// Exporting approval data needs a selected preset; archiving also needs that preset
			// not to be archived yet.
			ExportApprovalDataCommand = new RelayCommand(param => ExportApprovalData(), param => SelectedPreset != null);
			ArchivingMandantCommand = new RelayCommand(param => ArchiveMandant(), param => SelectedPreset != null && SelectedPreset.IsNotArchived);
			AddResponsibleUserCommand = new RelayCommand(param => AddResponsibleUser(), param => IsNotLoadingApprovalSettings);
			// A row's own button passes its entry, which wins over the selection. CanExecute
			// checks only the selection.
			RemoveResponsibleUserCommand = new RelayCommand(param => RemoveResponsibleUser(param as IResponsibleUserViewModel ?? SelectedResponsibleUser), param => SelectedResponsibleUser != null);
			AddDepartmentCommand = new RelayCommand(param => AddDepartment(), param => IsNotLoadingApprovalSettings);
			RemoveDepartmentCommand = new RelayCommand(param => RemoveDepartment(param as IDepartmentViewModel ?? SelectedDepartment), param => SelectedDepartment != null);
			AddSMTPSettingCommand = new RelayCommand(param => AddSMTPSetting());
			RemoveSMTPSettingCommand = new RelayCommand(param => RemoveSMTPSetting(param as ISMTPSettingViewModel ?? SelectedSMTPSetting), param => SelectedSMTPSetting != null);
			// A test mail is possible only for a selected server without validation errors.
			SendTestEmailCommand = new RelayCommand(async param => await SendTestEmail(), param => SelectedSMTPSetting != null && !SelectedSMTPSetting.HasErrors);
		}

		#region Open/Save
		/// <summary>
		/// Loads the local settings through the base class, then builds the item view models; the
		/// responsible users and groups come from the web service when the approval module is licensed.
		/// </summary>
		public override async Task Initialize()
		{
			// _settings is read only after the base class has loaded the local settings.
			await base.Initialize();

			// The handler is detached before the collection is replaced. Otherwise a second
			// Initialize, after an import, would leave the old collection subscribed.
			_smtpSettings.ItemPropertyChanged -= ItemPropertyChanged;
			_smtpSettings = new ObservableCollectionNotifying<ISMTPSettingViewModel>((_settings.SMTPSettings ?? new List<SMTPSetting>()).Select(s => (ISMTPSettingViewModel)new SMTPSettingViewModel(s)).ToList());
			_smtpSettings.ItemPropertyChanged += ItemPropertyChanged;
			// The field is set without a notification; the OnPropertyChanged("") at the end covers
			// it.
			_selectedSMTPSetting = _smtpSettings.FirstOrDefault();

			if (_exportData != null)
				_exportData.PropertyChanged -= ExportDataPropertyChanged;
			_exportData = new ExportDataViewModel(_settings.ExportData ?? new ExportFilingData(), _documentsSelector);
			_exportData.PropertyChanged += ExportDataPropertyChanged;

			// Without the licensed module the users and groups are not loaded and keep their
			// earlier content, empty at first.
			if (IsExternApprovalModulActive)
				await LoadApprovalSettings();
			// An empty property name tells the bindings that every property may have changed.
			OnPropertyChanged("");
		}

		private async Task LoadApprovalSettings()
		{
			// Set before the request, so the add commands are disabled for the whole load.
			IsLoadingApprovalSettings = true;
			LoadingErrorMessage = null;
			try
			{
				var approvalSettings = await _webservice.LoadApprovalSettings();

				// Handlers come off the old collections before those are replaced.
				_departments.ItemPropertyChanged -= ItemPropertyChanged;
				_responsibleUsers.ItemPropertyChanged -= ItemPropertyChanged;
				// The field is replaced before any group view model is built, so each one receives
				// the new collection.
				_departments = new ObservableCollectionNotifying<IDepartmentViewModel>();
				foreach (var department in approvalSettings?.Departments ?? Enumerable.Empty<ResponsibleUserDepartment>())
					_departments.Add(new DepartmentViewModel(department, ref _departments));
				// Users are built only after all groups exist, because each user receives the
				// group collection.
				_responsibleUsers = new ObservableCollectionNotifying<IResponsibleUserViewModel>((approvalSettings?.ResponsibleUsers ?? Enumerable.Empty<ResponsibleUser>())
					.Select(u => (IResponsibleUserViewModel)new ResponsibleUserViewModel(u, _departments)).ToList());
				_departments.ItemPropertyChanged += ItemPropertyChanged;
				_responsibleUsers.ItemPropertyChanged += ItemPropertyChanged;
				// After a reload the lists show the server's state, so pending deletions are
				// dropped.
				_deletedDepartments.Clear();
				_deletedResponsibleUsers.Clear();
				// Fields are set without a notification; Initialize and Save raise
				// OnPropertyChanged("") afterwards.
				_selectedResponsibleUser = _responsibleUsers.FirstOrDefault();
				_selectedDepartment = _departments.FirstOrDefault();
			}
			catch (Exception ex)
			{
				// A load failure is not rethrown: Initialize and Save go on, and the message stays
				// in LoadingErrorMessage.
				_exceptionUtility.LogException(ex, Environment.UserName + ": ExternSettingsDialogViewModel.LoadApprovalSettings()");
				LoadingErrorMessage = "Die Genehmigungseinstellungen konnten nicht geladen werden." + Environment.NewLine + ex.Message;
			}
			finally
			{
				IsLoadingApprovalSettings = false;
			}
		}

		/// <summary>
		/// Writes the SMTP servers and export settings into the settings file, then sends changed
		/// responsible users and groups to the web service (keyed by their change state) and reloads
		/// them, so new entries get their server ids.
		/// </summary>
		public override async Task Save()
		{
			ProgressDialogController controller = null;
			try
			{
				try
				{
					// Opened inside the inner try, so the outer finally hides it on every path.
					controller = await _dialogService.ShowProgressAsync("Speichern", "Einstellungen werden gespeichert...");
					// Removed SMTP servers are simply left out, because the whole list is written
					// to the settings file.
					_settings.SMTPSettings = _smtpSettings.Select(s => s.GetModel()).ToList();
					_settings.ExportData = _exportData?.GetModel();
					// The settings file is written before the web service call. If the call fails,
					// the local part is already saved, but AcceptChanges is skipped.
					await SaveSettingsFile();

					if (IsExternApprovalModulActive && IsApprovalSettingsChanged)
					{
						// Only changed entries are sent, deleted ones included, with their change
						// state as the key. A user added and removed before saving is in neither
						// list and is never sent.
						await _webservice.SaveApprovalSettings(
							_responsibleUsers.Concat(_deletedResponsibleUsers).Where(u => u.IsChanged)
								.Select(u => new KeyValuePair<int, ResponsibleUser>((int)u.State, (ResponsibleUser)u.ResponsibleUser)).ToList(),
							_departments.Concat(_deletedDepartments).Where(d => d.IsChanged)
								.Select(d => new KeyValuePair<int, ResponsibleUserDepartment>((int)d.State, (ResponsibleUserDepartment)d.Department)).ToList());
						// Reloading also empties the deleted lists and replaces every user and
						// group view model.
						await LoadApprovalSettings();
						OnPropertyChanged("");
					}
					// Reached only when everything succeeded. After an error the change flags
					// stay, so the user can save again.
					AcceptChanges();
				}
				catch (Exception ex)
				{
					_exceptionUtility.LogException(ex, Environment.UserName + ": ExternSettingsDialogViewModel.Save()");
					// Only these two exception types show their own message; the rest is in the
					// log.
					await ShowSaveError(controller, ex is WebserviceException || ex is ResponsibleUserException
						? ex.Message
						: "Während dem Speichern ist ein unerwarteter Fehler aufgetreten.");
				}
			}
			finally
			{
				// Runs after an error too; controller is null if the progress dialog never opened.
				await _dialogService.HideProgress(controller);
				await _dialogService.HideAllVisibleDialogs();
			}
		}

		/// <summary>
		/// This hides the base method instead of overriding it. A call through a base-class
		/// reference runs only the base version.
		/// </summary>
		public new void AcceptChanges()
		{
			base.AcceptChanges();
			foreach (var item in _responsibleUsers)
				item.AcceptChanges();
			foreach (var item in _departments)
				item.AcceptChanges();
			foreach (var item in _smtpSettings)
				item.AcceptChanges();
			_exportData?.AcceptChanges();
			// Deletions count as done once the changes are accepted.
			_deletedResponsibleUsers.Clear();
			_deletedDepartments.Clear();
			OnPropertyChanged(nameof(IsChanged));
		}

		/// <summary>
		/// Fetches a new licence from the web service; it is stored and validated like a licence file.
		/// </summary>
		public override async Task GetNewLicense()
		{
			// Key tells success, and Value holds the message for either case. The new licence is
			// handed over through SetLicense.
			var result = await _webservice.GetNewLicense(SetLicense);
			if (result.Key)
			{
				await ValidateLicense();
				await _dialogService.ShowMessage("Lizenz", result.Value);
			}
			else
				await _dialogService.ShowError("Lizenz", result.Value);
		}
		#endregion

		#region Properties
		public override bool IsExternArchivar => ArchivarVersionHelper.IsExternArchivar();
		/// <summary>
		/// False when no licence information is loaded.
		/// </summary>
		public override bool IsExternApprovalModulActive => _licenseInfo?.IsExternApprovalModulActive ?? false;
		public override bool IsApprovalSubTabVisible => IsExternApprovalModulActive;

		public override string EmailAttachmentName
		{
			get => _settings.EmailAttachmentName;
			set
			{
				if (value == _settings.EmailAttachmentName)
					return;
				_settings.EmailAttachmentName = value;
				SetDirtyOnPropertyChanged(nameof(EmailAttachmentName));
			}
		}

		public override string EmailSubjectText
		{
			get => _settings.EmailSubjectText;
			set
			{
				if (value == _settings.EmailSubjectText)
					return;
				_settings.EmailSubjectText = value;
				SetDirtyOnPropertyChanged(nameof(EmailSubjectText));
			}
		}

		public override IExportDataViewModel ExportData
		{
			get => _exportData;
			set
			{
				if (value == _exportData)
					return;
				_exportData = value;
				SetDirtyOnPropertyChanged(nameof(ExportData));
			}
		}

		public override IEnumerable<IResponsibleUserViewModel> ResponsibleUsers => _responsibleUsers;

		public override IResponsibleUserViewModel SelectedResponsibleUser
		{
			get => _selectedResponsibleUser;
			set
			{
				if (value == _selectedResponsibleUser)
					return;
				_selectedResponsibleUser = value;
				OnPropertyChanged(nameof(SelectedResponsibleUser));
				OnPropertyChanged(nameof(AllAvailableDepartmentsForCurrentResponsibleUser));
			}
		}

		public override IEnumerable<IDepartmentViewModel> ResponsibleUserDepartments => _departments;

		/// <summary>An empty entry first, for "no group" in a preset.</summary>
		public override IEnumerable<IDepartmentViewModel> ResponsibleUserDepartmentsWithEmpty
			=> new IDepartmentViewModel[] { new DepartmentViewModel(null) }.Concat(_departments);

		public override IEnumerable<IDepartmentViewModel> AllAvailableDepartmentsForCurrentResponsibleUser
			=> _selectedResponsibleUser == null ? Enumerable.Empty<IDepartmentViewModel>()
			: _departments.Where(d => !_selectedResponsibleUser.Departments.Contains(d));

		public override IDepartmentViewModel SelectedDepartment
		{
			get => _selectedDepartment;
			set
			{
				if (value == _selectedDepartment)
					return;
				_selectedDepartment = value;
				OnPropertyChanged(nameof(SelectedDepartment));
			}
		}

		public override IEnumerable<ISMTPSettingViewModel> SMTPSettings => _smtpSettings;

		/// <summary>An empty entry first, for "the web service's own mail server" in a preset.</summary>
		public override IEnumerable<ISMTPSettingViewModel> SMTPSettingsWithEmpty
			=> new ISMTPSettingViewModel[] { new SMTPSettingViewModel(null) }.Concat(_smtpSettings);

		public override ISMTPSettingViewModel SelectedSMTPSetting
		{
			get => _selectedSMTPSetting;
			set
			{
				if (value == _selectedSMTPSetting)
					return;
				_selectedSMTPSetting = value;
				OnPropertyChanged(nameof(SelectedSMTPSetting));
			}
		}

		/// <summary>
		/// Example: 3 users and a limit of 5 show "3 / 5"; without licence information "3 / 0".
		/// </summary>
		public override string ResponsibleUserCount => _responsibleUsers.Count + " / " + (_licenseInfo?.MaxResponsibleUsers ?? 0);

		public override bool IsLoadingApprovalSettings
		{
			get => _isLoadingApprovalSettings;
			set
			{
				if (value == _isLoadingApprovalSettings)
					return;
				_isLoadingApprovalSettings = value;
				OnPropertyChanged(nameof(IsLoadingApprovalSettings));
				OnPropertyChanged(nameof(IsNotLoadingApprovalSettings));
			}
		}

		public override string LoadingErrorMessage
		{
			get => _loadingErrorMessage;
			set
			{
				if (value == _loadingErrorMessage)
					return;
				_loadingErrorMessage = value;
				OnPropertyChanged(nameof(LoadingErrorMessage));
			}
		}

		public override bool HasResponsibleUserErrors => _responsibleUsers.Any(u => u.HasErrors);
		public override bool HasDepartmentErrors => _departments.Any(d => d.HasErrors);
		public override bool HasSMTPSettingErrors => _smtpSettings.Any(s => s.HasErrors);
		public override bool HasExportDataErrors => _exportData?.HasErrors ?? false;

		public override bool CanSave => !HasErrors && !HasApprovalErrors && !HasAppErrors && IsChanged;

		/// <summary>
		/// Deleted entries count even when no remaining entry has changed.
		/// </summary>
		private bool IsApprovalSettingsChanged
			=> _deletedResponsibleUsers.Any() || _deletedDepartments.Any() || _responsibleUsers.Any(u => u.IsChanged) || _departments.Any(d => d.IsChanged);

		public override bool IsChanged => base.IsChanged || IsApprovalSettingsChanged
			|| _smtpSettings.Any(s => s.IsChanged) || (_exportData?.IsChanged ?? false);
		#endregion

		#region Commands
		public override ICommand ExportSettingsCommand { get; }
		public override ICommand ArchivingMandantCommand { get; }
		public override ICommand ExportApprovalDataCommand { get; }
		public override ICommand AddResponsibleUserCommand { get; }
		public override ICommand RemoveResponsibleUserCommand { get; }
		public override ICommand AddDepartmentCommand { get; }
		public override ICommand RemoveDepartmentCommand { get; }
		public override ICommand AddSMTPSettingCommand { get; }
		public override ICommand RemoveSMTPSettingCommand { get; }
		public override ICommand SendTestEmailCommand { get; }

		/// <summary>
		/// After an import the dialog reloads everything from the imported settings file.
		/// </summary>
		private async void ExportSettings()
		{
			// A confirmed import reloads the whole dialog from the imported settings file.
			var view = new ExportSettingsDialogView(_settings, _documentsSelector, _exceptionUtility) { Owner = _dialogService?.MainWindow };
			if (view.ShowDialog() == true)
				await Initialize();
		}

		private void ExportApprovalData()
		{
			var view = new ExportApprovalDataDialogView(SelectedPreset, _webservice, _accounting, _documentsSelector, _exceptionUtility, _jsonFileService) { Owner = _dialogService?.MainWindow };
			view.ShowDialog();
		}

		private void ArchiveMandant()
		{
			var view = new ArchivingMandantDialogView(SelectedPreset, _webservice, _accounting, _exceptionUtility, _jsonFileService) { Owner = _dialogService?.MainWindow };
			view.ShowDialog();
		}

		private async void AddResponsibleUser()
		{
			// Marked Added, so removing it before saving drops it without a delete on the server.
			var user = new ResponsibleUserViewModel(new ResponsibleUser(), _departments) { State = ChangeState.Added };
			_responsibleUsers.Add(user);
			SelectedResponsibleUser = user;
			// Validated once it is listed and selected, so its errors show at once.
			await user.ValidateAsync();
			OnApprovalItemsChanged();
		}

		private void RemoveResponsibleUser(IResponsibleUserViewModel user)
		{
			if (user == null)
				return;
			// The position is taken before removal to pick the neighbour as the next selection.
			var currentIndex = _responsibleUsers.IndexOf(user);
			_responsibleUsers.Remove(user);
			// Only entries the server already holds are kept, so Save sends their deletion.
			if (user.State != ChangeState.Added)
			{
				user.State = ChangeState.Deleted;
				_deletedResponsibleUsers.Add(user);
			}
			var newIndex = GetNewIndexAfterRemove(currentIndex, _responsibleUsers.Count);
			// A negative index means no entry is left to select.
			SelectedResponsibleUser = newIndex >= 0 ? _responsibleUsers[newIndex] : null;
			OnApprovalItemsChanged();
		}

		private async void AddDepartment()
		{
			var department = new DepartmentViewModel(new ResponsibleUserDepartment(), ref _departments) { State = ChangeState.Added };
			_departments.Add(department);
			SelectedDepartment = department;
			await department.ValidateAsync();
			OnApprovalItemsChanged();
		}

		/// <summary>
		/// A removed group is also taken from every responsible user that had it.
		/// </summary>
		private void RemoveDepartment(IDepartmentViewModel department)
		{
			if (department == null)
				return;
			var currentIndex = _departments.IndexOf(department);
			_departments.Remove(department);
			// The group is taken out of every user before the users are next sent.
			foreach (var user in _responsibleUsers)
				user.RemoveDepartment(department);
			if (department.State != ChangeState.Added)
			{
				department.State = ChangeState.Deleted;
				_deletedDepartments.Add(department);
			}
			var newIndex = GetNewIndexAfterRemove(currentIndex, _departments.Count);
			SelectedDepartment = newIndex >= 0 ? _departments[newIndex] : null;
			OnApprovalItemsChanged();
		}

		private async void AddSMTPSetting()
		{
			// The id is made locally because SMTP servers live only in the settings file.
			var setting = new SMTPSettingViewModel(new SMTPSetting { Id = Guid.NewGuid() }) { State = ChangeState.Added };
			_smtpSettings.Add(setting);
			SelectedSMTPSetting = setting;
			await setting.ValidateAsync();
			OnApprovalItemsChanged();
		}

		private void RemoveSMTPSetting(ISMTPSettingViewModel setting)
		{
			if (setting == null)
				return;
			var currentIndex = _smtpSettings.IndexOf(setting);
			// No deleted list is kept here; the list is rewritten as a whole on save.
			_smtpSettings.Remove(setting);
			var newIndex = GetNewIndexAfterRemove(currentIndex, _smtpSettings.Count);
			SelectedSMTPSetting = newIndex >= 0 ? _smtpSettings[newIndex] : null;
			SetDirtyOnPropertyChanged(nameof(SMTPSettings));
			OnApprovalItemsChanged();
		}

		/// <summary>
		/// Sends a test mail through the selected SMTP server to its own sender address; the server
		/// settings travel encrypted with the customer key, as for approval mails.
		/// </summary>
		private async Task SendTestEmail()
		{
			ProgressDialogController controller = null;
			try
			{
				controller = await _dialogService.ShowProgressAsync("Test-Email", "Test-Email wird versendet...");
				// The server settings are encrypted with the customer key before they leave; the
				// sender address goes along as it is.
				var json = JsonHelper.SerializeJson(SelectedSMTPSetting.GetModel());
				var result = await _webservice.SendTestEmail(SymmetricDataManager.Encrypt(json, _customerSymmetricKeyService.Key), SelectedSMTPSetting.SenderEmailAddress);
				// The progress dialog is hidden before the result shows. Setting controller to
				// null keeps the finally from hiding it again.
				await _dialogService.HideProgress(controller);
				controller = null;
				await _dialogService.ShowMessage("Test-Email", result);
			}
			catch (Exception ex)
			{
				_exceptionUtility.LogException(ex, Environment.UserName + ": ExternSettingsDialogViewModel.SendTestEmail()");
				// controller is handed to ShowSaveError and then set to null, so the finally
				// passes null.
				await ShowSaveError(controller, ex.Message, "Test-Email fehlgeschlagen");
				controller = null;
			}
			finally
			{
				await _dialogService.HideProgress(controller);
			}
		}

		private async void ExportDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Changes of HasErrors itself are skipped, so the validation below, which can change
			// HasErrors, does not start another round.
			if (e.PropertyName == nameof(IExportDataViewModel.HasErrors))
				return;
			await _exportData.ValidateAsync();
			OnPropertyChanged(nameof(HasExportDataErrors));
			OnPropertyChanged(nameof(HasAppErrors));
			OnPropertyChanged(nameof(IsChanged));
		}

		/// <summary>
		/// The counts, lists with an empty entry and error flags all derive from the item
		/// collections, so each add or remove raises them again.
		/// </summary>
		private void OnApprovalItemsChanged()
		{
			OnPropertyChanged(nameof(ResponsibleUserCount));
			OnPropertyChanged(nameof(ResponsibleUserDepartmentsWithEmpty));
			OnPropertyChanged(nameof(AllAvailableDepartmentsForCurrentResponsibleUser));
			OnPropertyChanged(nameof(SMTPSettingsWithEmpty));
			OnPropertyChanged(nameof(HasResponsibleUserErrors));
			OnPropertyChanged(nameof(HasDepartmentErrors));
			OnPropertyChanged(nameof(HasSMTPSettingErrors));
			OnPropertyChanged(nameof(HasApprovalErrors));
			OnPropertyChanged(nameof(IsChanged));
		}
		#endregion
	}
}
