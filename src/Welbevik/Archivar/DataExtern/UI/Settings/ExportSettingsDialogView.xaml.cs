/*
 * Builds the export settings view model with this window as owner, and closes the window by
 * setting DialogResult to the bool the view model passes in its close request, so a null result
 * never occurs here.
 */
using Welbevik.Archivar.UI.Models;
using MahApps.Metro.Controls;
using Welbevik.Archivar.Settings;

namespace Welbevik.Archivar.DataExtern.UI.Settings
{
	public partial class ExportSettingsDialogView : MetroWindow
	{
		#region Constructors

		public ExportSettingsDialogView(ISettings settings, IDocumentsSelector documentsSelector, IExceptionUtility exceptionUtility)
		{
			InitializeComponent();
			ShowDialogsOverTitleBar = false;

			ExportSettingsDialogViewModel model = new ExportSettingsDialogViewModel(settings, documentsSelector, exceptionUtility, this);
			model.RequestCloseDialog += Model_RequestCloseDialog;
			DataContext = model;
		}

		#endregion

		#region Callbacks

		private void Model_RequestCloseDialog(object sender, bool e)
		{
			DialogResult = e;
		}

		#endregion
	}
}
