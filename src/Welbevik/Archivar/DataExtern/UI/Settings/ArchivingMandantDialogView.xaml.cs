/*
 * Opens the archiving dialog for one preset's mandant and, once the window has loaded, warns when
 * the server still has open approvals. The constructor builds the view model with this window as
 * owner and turns the view model's close request into DialogResult. The load handler gets the
 * mandant id from the preset's path and asks the web service whether every approval state is
 * completed. If not, it shows a confirmation, and cancelling that closes the dialog with false.
 */
#region Using Directives

using Welbevik.Archivar;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.UI.ViewModels;
using MahApps.Metro.Controls;
using System;
using System.Windows;

#endregion

namespace Welbevik.Archivar.DataExtern.UI.Settings
{
	public partial class ArchivingMandantDialogView : MetroWindow
	{
		#region Variables

		private readonly IAccounting _accounting;
		private readonly IExternWebservice _webservice;

		private readonly PresetViewModel _selectedPreset;

		#endregion

		#region Constructors

		public ArchivingMandantDialogView(PresetViewModel preset, IExternWebservice webservice, IAccounting accounting, IExceptionUtility exceptionUtility, IJsonFileService jsonFileService)
		{
			_accounting = accounting;
			_selectedPreset = preset;
			_webservice = webservice;

			InitializeComponent();
			// MahApps setting so that metro dialogs shown in this window do not cover its title
			// bar.
			ShowDialogsOverTitleBar = false;

			ArchivingMandantDialogViewModel model = new ArchivingMandantDialogViewModel(webservice, accounting, exceptionUtility, jsonFileService, preset, this);
			model.RequestCloseDialog += Model_RequestCloseDialog;
			DataContext = model;
		}

		#endregion

		#region Callbacks

		private void Model_RequestCloseDialog(object sender, bool? e)
		{
			// Setting DialogResult ends a window opened with ShowDialog; null, true or false is
			// passed through as the result.
			DialogResult = e;
		}

		/// <summary>
		/// Mit dem Laden vom Dialog wird geprüft von allen Dokumenten und Vorgängen auf dem Server alle Genehmigungen ausgegeben wurden. Ist das nicht der
		/// Fall wird ein Hinweis ausgegeben. Wird nicht mit Ja bestätigt wird der Archivierungsvorgang abgebrochen.
		/// </summary>
		private async void MetroWindow_Loaded(object sender, RoutedEventArgs e)
		{
			ArchivingMandantDialogViewModel vm = DataContext as ArchivingMandantDialogViewModel;
			if (vm == null) return;

			string mandantId = _accounting.GetIdFromMandantPath(_selectedPreset.MandantPath);
			bool allApprovalsCompleted = await _webservice.AllApprovalStatesCompleted(mandantId);

			if (!allApprovalsCompleted)
			{
				await vm.DialogService.ShowConfirmation("Offene Vor-/Genehmigungen", "Auf dem Server sind noch offene Vor-/Gehenmigungen vorhanden. Diese können nach dem Archivieren nicht mehr genehmigt werden!" + Environment.NewLine + Environment.NewLine + "Möchten Sie trotzdem fortfahren?", 400, isCancel =>
				{
					// The callback goes through the application dispatcher in case it runs off the
					// UI thread, since the window may only be touched there.
					if (isCancel) Application.Current.Dispatcher.Invoke(() => Model_RequestCloseDialog(this, false));
				});
			}
		}

		#endregion
	}
}
