/*
 * Opens a modal window for exporting approval data. Its view model receives the preset, the
 * services and the window itself, and the window closes when the view model raises
 * RequestCloseDialog.
 */
#region Using Directives

using Welbevik.Archivar.UI.Models;
using MahApps.Metro.Controls;
using Welbevik.Archivar.DataExtern;
using System;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.UI.ViewModels;
using Welbevik.Archivar.Accounting;

#endregion

namespace Welbevik.Archivar.DataExtern.UI.Settings
{
	public partial class ExportApprovalDataDialogView : MetroWindow
	{
		#region Constructors

		public ExportApprovalDataDialogView(PresetViewModel preset, IExternWebservice webservice, IAccounting accounting, IDocumentsSelector documentsSelector, IExceptionUtility exceptionUtility, IJsonFileService jsonFileService)
		{
			InitializeComponent();
			// Metro dialogs shown by this window appear below the title bar rather than over it.
			ShowDialogsOverTitleBar = false;

			// The window itself is handed to the view model, so the view model is built only after
			// InitializeComponent.
			ExportApprovalDataDialogViewModel model = new ExportApprovalDataDialogViewModel(preset, webservice, accounting, documentsSelector, exceptionUtility, jsonFileService, this);
			// Without this subscription, a close request from the view model would leave the
			// window open.
			model.RequestCloseDialog += Model_RequestCloseDialog;
			DataContext = model;
		}

		#endregion

		#region Callbacks

		/// <summary>
		/// The window is simply closed, so no DialogResult is set and ShowDialog returns false.
		/// </summary>
		private void Model_RequestCloseDialog(object sender, EventArgs e)
		{
			Close();
		}

		#endregion
	}
}
