/*
 * Looks up the approval of one open item by its number and booking type, which come from an
 * OPDialog or are passed in. SQL mandants query the database; other mandants read the mandant's
 * files, opened with document number 0 because the lookup goes by open-item number. The result
 * holds zero or one approval, and DisplayTitle names both the open item and the voucher that was
 * found.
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
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Archivar.Sage50.Commands.Data
{
    public class OPDataService : IDataService
    {
        public string DisplayTitle { get; private set; }

        public async Task<List<Approval>> LoadDataAsync(MandantSettings mandantSettings, MandantSettings previousMandantSettings, ProgressDialogController controller, LogWriter logWriter)
        {
            // Created outside the try so that the finally block can release it whether reading the
            // dialog or loading fails.
            var dialog = new OPDialog();

            try
            {
                controller?.SetMessage(StaticData.UIWaitingTextAsPrefix + "OpNr wird ermittelt");

                var opNr = dialog.OpNr;

                return await LoadDataAsync(opNr, dialog.BuchungType, mandantSettings, previousMandantSettings, controller, logWriter);
            }
            catch (Exception) { throw; }
            finally
            {
                dialog.CleanUp();
            }
        }

        /// <summary>
        /// Loads the approval of the open item that the dialog showed, in the ledger the dialog showed.
        /// </summary>
        public async Task<List<Approval>> LoadDataAsync(string opNr, SageBuchungType buchType, MandantSettings mandantSettings, MandantSettings previousMandantSettings, ProgressDialogController controller, LogWriter logWriter)
        {
            controller?.SetMessage(StaticData.UIWaitingTextAsPrefix + "OP wird geladen");

            // A null or empty number throws SageUIException. mandantSettings must be non-null,
            // because it is dereferenced without a check.
            if (!string.IsNullOrEmpty(opNr))
            {
                Approval approval;

                if (mandantSettings.IsSqlMandant)
                {
                    var sqlDataExtractor = new ApprovalSqlDataExtractor(mandantSettings.SqlConnectionString, mandantSettings.SqlDbName);
                    approval = await sqlDataExtractor.GetApprovalFromOpNrAsync(opNr, buchType);
                }
                else
                {
                    var invoiceDocument = new InvoiceDocumentObj(mandantSettings.MandantPath, 0, mandantSettings.Password);
                    approval = invoiceDocument.GetApprovalFromOpNr(opNr, buchType);
                }

                // Set after the lookup; with no approval the voucher part is empty, e.g. "OP 123,
                // Beleg ".
                DisplayTitle = "OP " + opNr + ", Beleg " + approval?.DocumentNr.ToString();
                logWriter?.LogObj(approval, "Approval von OPDataService.LoadData");

                var returnValue = new List<Approval>();

                // No match gives an empty list instead of a null entry.
                if (approval != null)
                {
                    returnValue.Add(approval);
                }

                await Task.CompletedTask;

                return returnValue;
            }
            throw new SageUIException("OpNr konnte nicht ausgelesen werden!");
        }
    }
}
