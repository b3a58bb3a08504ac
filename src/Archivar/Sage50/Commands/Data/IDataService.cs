/*
 * Contract for loaders that collect approvals into a list; implementations set DisplayTitle as a
 * caption while loading.
 */
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.Sage50;
using Welbevik.Archivar.Sage50.Auxiliary;
using MahApps.Metro.Controls.Dialogs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Archivar.Sage50.Commands.Data
{
	public interface IDataService
	{
		string DisplayTitle { get; }

		Task<List<Approval>> LoadDataAsync(MandantSettings mandantSettings, MandantSettings previousMandantSettings, ProgressDialogController controller, LogWriter logWriter);
	}
}
