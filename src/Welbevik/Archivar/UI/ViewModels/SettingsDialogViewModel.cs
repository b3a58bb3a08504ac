/*
 * Backs the settings dialog. It loads the persisted settings and license information, wraps each
 * stored preset in an observable view model, and writes edited option values straight into the
 * shared settings object while marking the dialog dirty. Errors and change state combine the base
 * class's own tracking with each preset's tracking, and that combination decides whether saving is
 * enabled. Saving copies the preset models back, persists them, broadcasts the saved settings
 * through the mediator and then accepts all changes. Theme changes take effect at once by closing
 * and reopening the PDF view. Approval-related members return empty defaults here so that derived
 * classes can override them.
 */
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Settings;
using Welbevik.Archivar.Settings.Extern;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UI.Views;
using Welbevik.Archivar.UIServices;
using Welbevik.Framework.Collections;
using Welbevik.Framework.UI.Commands;
using Welbevik.Framework.UI.MVVM;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using velriRel.Common;
using Archivar.UIBase.Settings.Extern;

namespace Welbevik.Archivar.UI.ViewModels
{
	public class SettingsDialogViewModel : ValidatableViewModelBaseSlim, ISettingsViewModel
	{
		#region Fields
		/// <summary>
		/// Unsaved edits are written directly into this object, so they live here until Save
		/// persists them or the settings are reloaded.
		/// </summary>
		private readonly ISettings _settings;
		private readonly ILicenseService _licenseService;
		private readonly IExceptionUtility _exceptionUtility;
		protected readonly IAccounting _accounting;
		private readonly IAccountingInterop _accountingInterop;
		private readonly IPdfInteractor _pdfInteractor;
		protected IDialogService _dialogService;
		/// <summary>
		/// Holds the theme as last loaded or saved, so that ResetAppTheme can undo a theme that was
		/// only previewed.
		/// </summary>
		private AppTheme _previousSavedAppTheme;
		/// <summary>
		/// Holds the working copies of the presets. Initialize replaces this collection, so the
		/// item handler has to be moved onto the new instance.
		/// </summary>
		protected ObservableCollectionNotifying<PresetViewModel> _presets;
		private PresetViewModel _selectedPreset;
		protected LicenseInfo _licenseInfo;
		#endregion

		private string _version;

		#region Construction
		/// <summary>
		/// Every dependency except version must be non-null, or ArgumentNullException is thrown.
		/// The commands' enable predicates read live state: RemovePreset needs a selection, and the
		/// Pelriro settings command needs a non-empty MandantPath.
		/// </summary>
		public SettingsDialogViewModel(ISettings settings, IPdfInteractor pdfInteractor, ILicenseService licenseService, IExceptionUtility exceptionUtility, IAccounting accounting, IAccountingInterop accountingInterop, string version)
		{
			_settings = settings ?? throw new ArgumentNullException();
			_licenseService = licenseService ?? throw new ArgumentNullException();
			_exceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
			_accounting = accounting ?? throw new ArgumentNullException();
			_accountingInterop = accountingInterop ?? throw new ArgumentNullException();
			_pdfInteractor = pdfInteractor ?? throw new ArgumentNullException();
			_version = version;
			_presets = new ObservableCollectionNotifying<PresetViewModel>();

			SaveCommand = new RelayCommand(async param => await Save(), param => CanSave);
			AddPresetCommand = new RelayCommand(param => AddPreset());
			RemovePresetCommand = new RelayCommand(RemovePreset, param => SelectedPreset != null);
			OpenErrorLogsCommand = new RelayCommand(param => OpenErrorLogsPath(), param => IsLoggingActive);
			OpenPelriroErrorLogsCommand = new RelayCommand(param => OpenPelriroErrorLogsPath(), param => IsPelriroLoggingActive);
			OpenPelriroSettingsCommand = new RelayCommand(param => OpenPelriroSettings(), param => !string.IsNullOrEmpty(SelectedPreset?.MandantPath));
			OpenSettingsTestCommand = new RelayCommand(param => OpenSettingsTest(), param => SelectedPreset != null);
		}
		#endregion

		#region Methods
		#region Open/Save
		/// <summary>
		/// Must run before the dialog is used, because presets and license information are only
		/// filled in here. The settings are loaded first so that AppTheme and Presets reflect
		/// storage.
		/// </summary>
		public virtual async Task Initialize()
		{
			await _settings.LoadAsync();
			_previousSavedAppTheme = _settings.AppTheme;

			_licenseInfo = await _licenseService.GetLicenseInfo();
			// Detaching from the old collection before replacing it stops the discarded presets
			// from still triggering validation.
			_presets.ItemPropertyChanged -= ItemPropertyChanged;
			_presets = new ObservableCollectionNotifying<PresetViewModel>(_settings.Presets.Select(a => new PresetViewModel(a, OnDefaultMandantSet)).ToList());
			_presets.ItemPropertyChanged += ItemPropertyChanged;
			// An empty property name tells bindings that every property changed, so the whole
			// dialog re-reads.
			OnPropertyChanged("");
		}
		#endregion

		/// <summary>
		/// Validates only the item that changed, and only for the properties that have rules, then
		/// raises the matching error flag so that bindings and CanSave refresh. Approval items are
		/// checked only while IsExternApprovalModulActive is true, which the base class never is.
		/// HasErrors is raised after every item change.
		/// </summary>
		protected async void ItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (sender is PresetViewModel preset && (e.PropertyName == "Name" || e.PropertyName == "MandantPath"))
			{
				await preset.ValidateAsync();
				OnPropertyChanged("HasPresetErrors");
			}
			else if (IsExternApprovalModulActive)
			{
				if (sender is IResponsibleUserViewModel responsibleUser)
				{
					if (e.PropertyName == "Name" || e.PropertyName == "Email")
					{
						await responsibleUser.ValidateAsync();
						OnPropertyChanged("HasResponsibleUserErrors");
					}
					else if (e.PropertyName == "Departments")
						OnPropertyChanged("AllAvailableDepartmentsForCurrentResponsibleUser");
				}
				else if (sender is IDepartmentViewModel department && e.PropertyName == "Name")
				{
					await department.ValidateAsync();
					OnPropertyChanged("HasDepartmentErrors");
				}
				else if (sender is ISMTPSettingViewModel smtpSetting)
				{
					if (e.PropertyName == "HostOrIpAddress" || e.PropertyName == "Port" || e.PropertyName == "SenderEmailAddress")
					{
						await smtpSetting.ValidateAsync();
						OnPropertyChanged("HasSMTPSettingErrors");
					}
				}
				// Raised for any approval item change, including properties that were not
				// revalidated above.
				OnPropertyChanged("HasApprovalErrors");
			}
			OnPropertyChanged("HasErrors");
		}
		#region Properties
		/// <summary>
		/// Behaves like a radio button: assigning false is ignored. For example, with Light active,
		/// assigning true here sets System, marks the dialog dirty and starts UpdateUIDesign
		/// without waiting for it.
		/// </summary>
		public bool IsSystemTheme
		{
			get => _settings.AppTheme == AppTheme.System;
			set
			{
				if (value && _settings.AppTheme != AppTheme.System)
				{
					_settings.AppTheme = AppTheme.System;
					SetDirtyOnPropertyChanged(nameof(IsSystemTheme));
					UpdateUIDesign();
				}
			}
		}

		public bool IsLightTheme
		{
			get => _settings.AppTheme == AppTheme.Light;
			set
			{
				if (value && _settings.AppTheme != AppTheme.Light)
				{
					_settings.AppTheme = AppTheme.Light;
					SetDirtyOnPropertyChanged(nameof(IsLightTheme));
					UpdateUIDesign();
				}
			}
		}

		public bool IsDarkTheme
		{
			get => _settings.AppTheme == AppTheme.Dark;
			set
			{
				if (value && _settings.AppTheme != AppTheme.Dark)
				{
					_settings.AppTheme = AppTheme.Dark;
					SetDirtyOnPropertyChanged(nameof(IsDarkTheme));
					UpdateUIDesign();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether any Archivar updates are available for the user to download/install.
		/// </summary>
		/// <value>
		///   <c>true</c> if an Archivar update is available.
		/// </value>
		public virtual bool IsArchivarUpdateAvailable
		{
			get => false;
			set { }
		}

		/// <summary>
		/// The base class lists all presets, including archived ones, in Presets. An override that
		/// returns false hides the archived ones.
		/// </summary>
		public virtual bool ShowAllPresets
		{
			get => true;
			set
			{
			}
		}

		/// <summary>
		/// In the base class this and EmailSubjectText read as empty strings and ignore
		/// assignments.
		/// </summary>
		public virtual string EmailAttachmentName
		{
			get => "";
			set
			{
			}
		}

		public virtual string EmailSubjectText
		{
			get => "";
			set
			{
			}
		}

		public virtual bool IsExternArchivar
		{
			get => false;
		}

		/// <summary>
		/// Same pattern as the other options: a change is written only when the value differs, so
		/// that repeated bindings do not mark the dialog dirty.
		/// </summary>
		public bool SelectAllPages
		{
			get => _settings.SelectAllPages;
			set
			{
				if (value != _settings.SelectAllPages)
				{
					_settings.SelectAllPages = value;
					SetDirtyOnPropertyChanged(nameof(SelectAllPages));
				}
			}
		}

		/// <summary>
		/// Builds a new sequence sorted by Name on every read, so bindings only see additions or
		/// removals after a "Presets" notification. Filtering on IsNotArchived applies only when
		/// ShowAllPresets is false.
		/// </summary>
		public IEnumerable<PresetViewModel> Presets
			=> ShowAllPresets
			? _presets.OrderBy(p => p.Name)
			: _presets.Where(p => p.IsNotArchived).OrderBy(p => p.Name);

		public PresetViewModel SelectedPreset
		{
			get => _selectedPreset;
			set
			{
				if (value != _selectedPreset)
				{
					_selectedPreset = value;
					OnPropertyChanged(nameof(SelectedPreset));
				}
			}
		}

		public bool PreferDocumentCopy
		{
			get => _settings.PreferDocumentCopy;
			set
			{
				if (value != _settings.PreferDocumentCopy)
				{
					_settings.PreferDocumentCopy = value;
					SetDirtyOnPropertyChanged("PreferDocumentCopy");
				}
			}
		}

		public bool ShowDocumentOpenModeDialog
		{
			get => _settings.ShowDocumentOpenModeDialog;
			set
			{
				if (value != _settings.ShowDocumentOpenModeDialog)
				{
					_settings.ShowDocumentOpenModeDialog = value;
					SetDirtyOnPropertyChanged("ShowDocumentOpenModeDialog");
				}
			}
		}

		/// <summary>
		/// Also decides whether OpenErrorLogsCommand can run.
		/// </summary>
		public bool IsLoggingActive
		{
			get => _settings.IsLoggingActive;
			set
			{
				if (value != _settings.IsLoggingActive)
				{
					_settings.IsLoggingActive = value;
					SetDirtyOnPropertyChanged("IsLoggingActive");
				}
			}
		}

		public bool IsPelriroLoggingActive
		{
			get => _settings.IsPelriroLoggingActive;
			set
			{
				if (value != _settings.IsPelriroLoggingActive)
				{
					_settings.IsPelriroLoggingActive = value;
					SetDirtyOnPropertyChanged("IsPelriroLoggingActive");
				}
			}
		}

		public string LicenseName => _licenseInfo?.Name;

		/// <summary>
		/// Returns null until Initialize has loaded license information. Otherwise it gives the
		/// email, a line break, and "Gültig bis: " followed by the expiration as a short date in
		/// the current culture.
		/// </summary>
		public virtual string LicenseDetails
		{
			get
			{
				if (_licenseInfo == null) return null;
				return _licenseInfo.Email + Environment.NewLine + "Gültig bis: " + _licenseInfo.Expiration.ToShortDateString();

			}
		}

		#region Validation
		/// <summary>
		/// Saving needs both no errors and at least one change in the base properties or in any
		/// preset.
		/// </summary>
		public virtual bool CanSave => !HasErrors && IsChanged;

		/// <summary>
		/// Adds the presets' own validation errors to the base class's validation state.
		/// </summary>
		public bool HasErrors => base.HasErrors || HasPresetErrors;

		public bool HasPresetErrors => _presets.Any(a => a.HasErrors);

		/// <summary>
		/// In the base class all three parts are false, so this stays false unless a derived class
		/// overrides them.
		/// </summary>
		public bool HasApprovalErrors => HasResponsibleUserErrors || HasDepartmentErrors || HasSMTPSettingErrors;

		public bool HasAppErrors => HasExportDataErrors;

		#endregion

		/// <summary>
		/// Editing one preset is enough to count as a change. Additions and removals are tracked
		/// through SetDirtyOnPropertyChanged("Presets").
		/// </summary>
		public override bool IsChanged =>
			base.IsChanged || _presets.Any(p => p.IsChanged);

		/// <summary>
		/// This is not passed to the constructor. It must be assigned before Save, UpdateUIDesign
		/// or ShowSaveError run, because they use _dialogService directly.
		/// </summary>
		public IDialogService DialogService
		{
			get => _dialogService;
			set
			{
				if (value == _dialogService)
					return;
				_dialogService = value;
			}
		}
		#endregion

		#region Save

		/// <summary>
		/// Any exception during the save is logged and shown as an error. In that case
		/// AcceptChanges is skipped, so the dialog stays dirty and the user can save again. The
		/// finally block hides the progress dialog and all visible dialogs on both paths.
		/// </summary>
		public virtual async Task Save()
		{
			ProgressDialogController controller = null;
			try
			{
				try
				{
					controller = await _dialogService.ShowProgressAsync("Speichern", "Einstellungen werden gespeichert...");
					await Task.Delay(300);
					await SaveSettingsFile();
					AcceptChanges();
				}
				catch (Exception ex)
				{
					_exceptionUtility.LogException(ex, Environment.UserName + ": SettingsDialogModel.Save()");
					await ShowSaveError(controller, "Während dem Speichern ist ein unerwarteter Fehler aufgetreten.");
				}
			}
			finally
			{
				await _dialogService.HideProgress(controller);
				await _dialogService.HideAllVisibleDialogs();
			}
		}

		/// <summary>
		/// Replaces the stored preset list with models built from the working copies, so removed
		/// presets disappear from storage. Colleagues are notified only after SaveAsync completes.
		/// Updating the saved theme here stops a later ResetAppTheme from undoing a theme that has
		/// now been saved.
		/// </summary>
		protected async Task SaveSettingsFile()
		{
			_settings.Presets = _presets.Select(a => a.GetModel()).ToList();
			await _settings.SaveAsync();
			Mediator.NotifyColleagues(MediatorToken.SettingsSaved(), _settings);
			_previousSavedAppTheme = _settings.AppTheme;
			OnPropertyChanged("Presets");
		}

		/// <summary>
		/// Clears change state on the base class and on every preset, which makes IsChanged and
		/// CanSave false. All is used only to visit the presets: the lambda returns true each time,
		/// so none is skipped.
		/// </summary>
		public void AcceptChanges()
		{
			base.AcceptChanges();
			_presets.All(p =>
			{
				p.AcceptChanges();
				return true;
			});
		}

		/// <summary>
		/// Puts back the last saved theme when a previewed theme was not saved, and reapplies it
		/// without a progress dialog.
		/// </summary>
		public void ResetAppTheme()
		{
			if (_previousSavedAppTheme != _settings.AppTheme)
			{
				_settings.AppTheme = _previousSavedAppTheme;
				UpdateUIDesign(false);
			}
		}

		/// <summary>
		/// Hides the progress dialog first, then shows the error with the given title, which
		/// defaults to the save-failed title.
		/// </summary>
		protected async Task ShowSaveError(ProgressDialogController controller, string message, string title = "Speichern fehlgeschlagen")
		{
			await _dialogService.HideProgress(controller);
			await _dialogService.ShowError(title, message, 590, true);
		}

		#endregion

		/// <summary>
		/// Re-runs Initialize after installing the license file. This rebuilds the preset view
		/// models from _settings.Presets, so any edits held only in the old preset view models are
		/// dropped.
		/// </summary>
		public async Task SetLicense(string licenseFilePath)
		{
			await _licenseService.SetLicense(licenseFilePath);
			await Initialize();
		}

		/// <summary>
		/// Only a LicenseException marks the license invalid and adds the support message. Any
		/// other exception propagates and no notification is sent. On success, IsValid is true and
		/// the message is null.
		/// </summary>
		public async Task ValidateLicense()
		{
			var isValid = true;
			string msg = null;
			try
			{
				await _licenseService.ValidateAsync();
			}
			catch (LicenseException)
			{
				isValid = false;
				msg = "Lizenz ist nicht gültig. Wenden Sie sich an den Support.";
			}
			Mediator.NotifyColleagues(MediatorToken.LicenseValidated(), new OnLicenseValidatedArgs() { IsValid = isValid, Message = msg });
		}
		#endregion

		public event EventHandler RequestCloseDialog;

		#region Commands
		public ICommand SaveCommand { get; }
		/// <summary>
		/// In the base class this and ExportSettingsCommand are null, so bound controls have no
		/// action unless a derived class provides one.
		/// </summary>
		public virtual ICommand DownloadArchivarUpdateCommand => null;
		public virtual ICommand ExportSettingsCommand => null;

		public ICommand AddPresetCommand { get; }

		public ICommand RemovePresetCommand { get; }

		public ICommand OpenErrorLogsCommand { get; }

		public ICommand OpenPelriroErrorLogsCommand { get; }

		public ICommand OpenPelriroSettingsCommand { get; }

		public ICommand OpenSettingsTestCommand { get; }

		/// <summary>
		/// Declared async void, so the theme setters do not wait for it, and all errors are caught
		/// inside. The PDF view is saved and closed before the theme switches, then reopened after
		/// a short pause. With showProgress false, as ResetAppTheme passes, no progress dialog is
		/// created and controller stays null. Failures are logged with the Save() label.
		/// </summary>
		private async void UpdateUIDesign(bool showProgress = true)
		{
			ProgressDialogController controller = null;
			try
			{
				try
				{
					if (showProgress)
					{
						controller = await _dialogService.ShowProgressAsync("Design", "Design wird angepasst...");
						await Task.Delay(200);
					}

					await _pdfInteractor.Save(null);
					_pdfInteractor.Close(false);
					DesignHelper.UpdateUIDesign(_settings.AppTheme);
					await Task.Delay(200);
					await _pdfInteractor.ReOpen(true);
				}
				catch (Exception ex)
				{
					_exceptionUtility.LogException(ex, Environment.UserName + ": SettingsDialogModel.Save()");
					await ShowSaveError(controller, "Während dem Ändern des Designs ist ein unerwarteter Fehler aufgetreten.");
				}
			}
			finally
			{
				await _dialogService.HideProgress(controller);
				await _dialogService.HideAllVisibleDialogs();
			}
		}

		/// <summary>
		/// Opens a modal dialog for the selected preset's MandantPath and password, together with
		/// the current license information. The call blocks until that dialog closes.
		/// </summary>
		private void OpenPelriroSettings()
		{
			if (SelectedPreset != null)
			{
				var dialog = new PelriroSettingsDialog(_exceptionUtility, _accounting, _accountingInterop, _licenseInfo, SelectedPreset.MandantPath, SelectedPreset.MandantPassword);
				dialog.ShowDialog();
			}
		}

		/// <summary>
		/// The test dialog receives a model built from the preset's current values, so unsaved
		/// edits are tested too.
		/// </summary>
		private void OpenSettingsTest()
		{
			if (SelectedPreset != null)
			{
				var dialog = new SettingsTestDialog(_exceptionUtility, _accounting, SelectedPreset.GetModel());
				dialog.ShowDialog();
			}
		}

		/// <summary>
		/// The new preset is marked Added, selected, and validated straight away, so that rule
		/// violations in its fresh model show up as errors. It also marks the dialog dirty so that
		/// saving can be enabled.
		/// </summary>
		private async void AddPreset()
		{
			var preset = new PresetViewModel(new MandantPreset(), OnDefaultMandantSet) { State = ChangeState.Added };
			_presets.Add(preset);
			SelectedPreset = preset;
			await SelectedPreset.ValidateAsync();
			SetDirtyOnPropertyChanged("Presets");
			OnPropertyChanged("HasPresetErrors");
			OnPropertyChanged("HasErrors");
		}

		/// <summary>
		/// Removes the preset passed as the parameter, then selects by the index the selected
		/// preset held in the unsorted collection before removal. For example, with three presets
		/// and index 2 selected, removing that preset leaves a count of two, and index 1 is
		/// selected.
		/// </summary>
		private void RemovePreset(object param)
		{
			if (param is PresetViewModel presetViewModel)
			{
				var currentIndex = _presets.IndexOf(SelectedPreset);
				_presets.Remove(presetViewModel);
				SetDirtyOnPropertyChanged("Presets");
				OnPropertyChanged("HasPresetErrors");
				OnPropertyChanged("HasErrors");
				var newIndex = GetNewIndexAfterRemove(currentIndex, _presets?.Count ?? 0);
				if (newIndex >= 0)
					SelectedPreset = _presets[newIndex];
			}
		}

		/// <summary>
		/// Keeps the same index while it is still in range, or otherwise clamps it to the last
		/// item. For example, index 1 with a count of 3 gives 1, index 2 with a count of 2 gives 1,
		/// and a count of 0 or an index of -1 gives -1, meaning nothing is selected.
		/// </summary>
		protected int GetNewIndexAfterRemove(int currentIndex, int collectionCount)
		{
			var newIndex = -1;
			if (collectionCount > 0 && currentIndex >= 0)
			{
				if (collectionCount - 1 >= currentIndex)
				{
					newIndex = currentIndex;
				}
				else if (collectionCount - 1 < currentIndex)
				{
					newIndex = collectionCount - 1;
				}
			}
			return newIndex;
		}

		/// <summary>
		/// Each preset view model receives this callback. When one preset becomes the default,
		/// every other preset is cleared, so only that one stays flagged. Clearing the flag on a
		/// preset triggers nothing here.
		/// </summary>
		private void OnDefaultMandantSet(bool isDefault, PresetViewModel presetViewModel)
		{
			if (!isDefault)
				return;
			foreach (var preset in _presets)
			{
				if (preset != presetViewModel)
					preset.IsDefaultMandant = false;
			}
		}

		/// <summary>
		/// Opens the folder that holds the exception logs.
		/// </summary>
		private void OpenErrorLogsPath()
		{
			ProcessHelper.ShowFolder(_exceptionUtility?.LogPath);
		}

		private void OpenPelriroErrorLogsPath()
		{
			ProcessHelper.ShowFolder(PelriroFilingHelper.GetPelriroLoggingPath());
		}

		#endregion

		/// <summary>
		/// Shows the version string exactly as it was passed to the constructor.
		/// </summary>
		public string AppTitle => "Archivar - Version " + _version;

		/// <summary>
		/// Requires Initialize to have loaded license information first, because _licenseInfo is
		/// dereferenced without a null check. For example, version "1.2" with license name "X"
		/// gives "Supportanfrage Archivar v1.2 (X)".
		/// </summary>
		public string BuildSupportText()
		{
			return "Supportanfrage Archivar v" + _version + " (" + _licenseInfo.Name + ")";
		}

		#region Approval settings

		/// <summary>
		/// Every approval member in this region returns null in the base class, and the setters
		/// ignore their values, until a derived class overrides them.
		/// </summary>
		public virtual IExportDataViewModel ExportData { get => null; set { } }
		public virtual ICommand ArchivingMandantCommand => null;
		public virtual ICommand ExportApprovalDataCommand => null;
		public virtual IEnumerable<IResponsibleUserViewModel> ResponsibleUsers => null;
		public virtual IResponsibleUserViewModel SelectedResponsibleUser { get => null; set { } }
		public virtual ICommand AddResponsibleUserCommand => null;
		public virtual ICommand RemoveResponsibleUserCommand => null;
		public virtual IEnumerable<IDepartmentViewModel> ResponsibleUserDepartments => null;
		public virtual IEnumerable<IDepartmentViewModel> AllAvailableDepartmentsForCurrentResponsibleUser => null;
		public virtual IEnumerable<IDepartmentViewModel> ResponsibleUserDepartmentsWithEmpty => null;
		public virtual IDepartmentViewModel SelectedDepartment { get => null; set { } }
		public virtual ICommand AddDepartmentCommand => null;
		public virtual ICommand RemoveDepartmentCommand => null;
		public virtual IEnumerable<ISMTPSettingViewModel> SMTPSettingsWithEmpty => null;
		public virtual IEnumerable<ISMTPSettingViewModel> SMTPSettings => null;
		public virtual ISMTPSettingViewModel SelectedSMTPSetting { get => null; set { } }
		public virtual ICommand AddSMTPSettingCommand => null;
		public virtual ICommand RemoveSMTPSettingCommand => null;
		public virtual ICommand SendTestEmailCommand => null;
		#endregion

		#region Approval view specific properties
		public virtual string ResponsibleUserCount => null;
		/// <summary>
		/// Derived from IsLoadingApprovalSettings, so overriding that property also changes this
		/// one.
		/// </summary>
		public virtual bool IsNotLoadingApprovalSettings => !IsLoadingApprovalSettings;
		public virtual bool IsLoadingApprovalSettings { get => false; set { } }
		public virtual string LoadingErrorMessage { get => null; set { } }
		/// <summary>
		/// Because this is false here, ItemPropertyChanged skips all approval item validation.
		/// </summary>
		public virtual bool IsExternApprovalModulActive => false;
		public virtual bool IsApprovalSubTabVisible => false;
		public virtual bool HasResponsibleUserErrors => false;
		public virtual bool HasDepartmentErrors => false;
		public virtual bool HasSMTPSettingErrors => false;
		public virtual bool HasExportDataErrors => false;



		#endregion

		/// <summary>
		/// Does nothing in the base class and returns a task that has already completed.
		/// </summary>
		public virtual Task GetNewLicense()
		{
			return Task.CompletedTask;
		}
	}
}
