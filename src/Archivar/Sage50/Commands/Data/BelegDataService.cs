/*
 * Looks up the approval of one voucher. The parameterless overload reads the voucher number and
 * booking type from a BelegDialog, and the overload that takes them does the loading. SQL mandants
 * read both the booking type and the approval from the database, while other mandants read the
 * approval from the mandant's files. The result holds zero or one approval, and DisplayTitle is
 * set for the caller to show.
 */
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.Sage50;
using Welbevik.Archivar.Sage50.Auxiliary;
using Welbevik.Archivar.Sage50.InfoniqaDb;
using Welbevik.Archivar.Sage50.Shared;
using Welbevik.Archivar.Sage50.UI;
using MahApps.Metro.Controls.Dialogs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Archivar.Sage50.Commands.Data
{
	public class BelegDataService : IDataService
	{
		/// <summary>
		/// Set by the loading overload before any lookup, e.g. voucher 42 gives "Beleg 42".
		/// </summary>
		public string DisplayTitle { get; private set; }

		public async Task<List<Approval>> LoadDataAsync(MandantSettings mandantSettings, MandantSettings previousMandantSettings, ProgressDialogController controller, LogWriter logWriter)
		{
			controller?.SetMessage(StaticData.UIWaitingTextAsPrefix + "BelegNr wird ermittelt");
			var dialog = new BelegDialog();

			var belegNr = dialog.BelegNr;

			return await LoadDataAsync(belegNr, dialog.BuchungType, mandantSettings, previousMandantSettings, controller, logWriter);
		}

		/// <summary>
		/// Loads the approval of the voucher that the dialog showed, with the type the dialog showed.
		/// </summary>
		public async Task<List<Approval>> LoadDataAsync(int? belegNr, SageBuchungType dialogBuchungType, MandantSettings mandantSettings, MandantSettings previousMandantSettings, ProgressDialogController controller, LogWriter logWriter)
		{
			controller?.SetMessage(StaticData.UIWaitingTextAsPrefix + "Beleg wird geladen");

			// The number and the settings are both required; if either is missing, nothing is
			// loaded and the SageUIException below is thrown.
			if (belegNr != null && mandantSettings != null)
			{
				DisplayTitle = "Beleg " + belegNr.ToString();

				SageBuchungType? buchType = null;

				// On SQL mandants the booking type stored with the voucher takes precedence over
				// the passed one; a null state, or one with errors, leaves it unset.
				if (mandantSettings.IsSqlMandant)
				{
					var sqlDataExtractor = new InvoiceSqlDataExtractor(mandantSettings.SqlConnectionString, mandantSettings.SqlDbName);
					var docAccountState = await sqlDataExtractor.GetDocumentAccountStateAsync(belegNr.Value);
					if (docAccountState != null && !docAccountState.hasErrors)
					{
						buchType = docAccountState.Type;
					}
				}

				// Non-SQL mandants, and SQL lookups that gave no usable type, use the passed type.
				if (!buchType.HasValue)
				{
					buchType = dialogBuchungType;
				}

				Approval approval;

				if (mandantSettings.IsSqlMandant)
				{
					var approvalSqlDataExtractor = new ApprovalSqlDataExtractor(mandantSettings.SqlConnectionString, mandantSettings.SqlDbName);
					approval = await approvalSqlDataExtractor.GetApprovalFromBelegNrAsync(belegNr.Value, buchType.Value);
				}
				else
				{
					var invoiceDocument = new InvoiceDocumentObj(mandantSettings.MandantPath, belegNr.Value, mandantSettings.Password);
					approval = invoiceDocument.GetApprovalFromBelegNr(buchType.Value);
				}

				logWriter?.LogObj(approval, "Approval von BelegDataService.LoadData");

				var returnValue = new List<Approval>();

				// A lookup that finds nothing yields an empty list rather than a list holding
				// null.
				if (approval != null)
				{
					returnValue.Add(approval);
				}

				await Task.CompletedTask;

				return returnValue;
			}

			throw new SageUIException("Die BelegNr konnte nicht ausgelesen werden!");
		}
	}
}
