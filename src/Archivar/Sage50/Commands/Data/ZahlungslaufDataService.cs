/*
 * Loads every approval of one payment run and adds approval states from the web service. The run
 * number comes from a ZahlungslaufDialog or is passed in, and it must parse as a short; the dialog
 * also supplies a value date when the service was built with includeValuta. Items are read from
 * the SQL database or the mandant's files. Items dated before the mandant's StartDate are then
 * replaced by their counterparts from the previous year's data. Finally each group is sent to the
 * web service under the mandant it belongs to.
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
using System.Linq;
using System.Threading.Tasks;

namespace Archivar.Sage50.Commands.Data
{
    public class ZahlungslaufDataService : IDataService
    {
        private readonly IExternWebservice _webService;
        /// <summary>
        /// Decides whether the dialog is asked for a value date and whether ValutaDate is filled.
        /// </summary>
        private bool _includeValuta;

        public ZahlungslaufDataService(IExternWebservice webService, bool includeValuta = false)
        {
            _webService = webService;
            _includeValuta = includeValuta;
        }

        public string DisplayTitle { get; private set; }
        /// <summary>
        /// Set only by the dialog-driven overload when includeValuta is true; otherwise it keeps
        /// its earlier value, initially null.
        /// </summary>
        public string ValutaDate { get; private set; }

        public async Task<List<Approval>> LoadDataAsync(MandantSettings mandantSettings, MandantSettings previousMandantSettings, ProgressDialogController controller, LogWriter logWriter)
        {
            controller?.SetMessage(StaticData.UIWaitingTextAsPrefix + "ZahlungslaufNr wird ermittelt");

            var dialog = new ZahlungslaufDialog(_includeValuta);

            var paymentRunId = dialog.PaymentRunId;

            if (_includeValuta)
            {
                ValutaDate = dialog.ValutaDate;
            }

            return await LoadDataAsync(paymentRunId, mandantSettings, previousMandantSettings, controller, logWriter);
        }

        /// <summary>
        /// Loads the approvals of the payment run that the dialog showed.
        /// </summary>
        public async Task<List<Approval>> LoadDataAsync(string paymentRunId, MandantSettings mandantSettings, MandantSettings previousMandantSettings, ProgressDialogController controller, LogWriter logWriter)
        {
            controller?.SetMessage(StaticData.UIWaitingTextAsPrefix + "Offene Posten werden geladen");

            // The id must be non-empty and fit a short: "12" gives 12, while "abc" or "40000" fail
            // and lead to the SageUIException below. A null mandantSettings leads there too.
            if (!string.IsNullOrEmpty(paymentRunId) && short.TryParse(paymentRunId, out short zahlungslaufNr) && mandantSettings != null)
            {
                DisplayTitle = "Zahlungslauf " + paymentRunId;

                List<Approval> approvals;

                if (mandantSettings.IsSqlMandant)
                {
                    var approvalSqlDataExtractor = new ApprovalSqlDataExtractor(mandantSettings.SqlConnectionString, mandantSettings.SqlDbName);
                    approvals = await approvalSqlDataExtractor.GetApprovalsFromPaymentRunIdAsync(zahlungslaufNr);
                }
                else
                {
                    var invoiceDocument = new InvoiceDocumentObj(mandantSettings.MandantPath, 0, mandantSettings.Password);
                    approvals = invoiceDocument.GetByPaymentRun(zahlungslaufNr);
                }

                // Previous-year items are swapped in first, so that the web service step can route
                // them to the previous mandant.
                approvals = await CheckAndSetPreviousYearApprovalsAsync(approvals, mandantSettings, previousMandantSettings);
                approvals = await FillWebserviceApprovalsAsync(approvals, mandantSettings, previousMandantSettings);

                logWriter?.LogObj(approvals, "Approvals von ZahlungslaufDataService.LoadData");

                return approvals;
            }
            throw new SageUIException("Zahlungslauf-Nummer konnte nicht ermittelt werden!");
        }

        /// <summary>
        /// Runs only when some item predates StartDate and previous settings exist; otherwise the
        /// list comes back untouched. The result is the current-year items followed by whatever the
        /// previous-year lookup returned. For example, 5 items with 2 older ones give the 3 current
        /// items plus the lookup result, so any older item the lookup does not return is dropped.
        /// </summary>
        private async Task<List<Approval>> CheckAndSetPreviousYearApprovalsAsync(List<Approval> approvals, MandantSettings mandantSettings, MandantSettings previousMandantSettings)
        {
            if (approvals.Any(i => i.InvoiceDate < mandantSettings.StartDate) && previousMandantSettings != null)
            {
                List<Approval> oldYearApprovals;

                if (mandantSettings.IsSqlMandant)
                {
                    // Only older items with a non-empty InvoiceNr are looked up; if none has one,
                    // the older items are replaced by nothing.
                    var opNrs = approvals.Where(i => i.InvoiceDate < mandantSettings.StartDate && !string.IsNullOrEmpty(i.InvoiceNr)).Select(i => i.InvoiceNr).ToArray();
                    if (opNrs != null && opNrs.Length > 0)
                    {
                        var approvalSqlDataExtractor = new ApprovalSqlDataExtractor(mandantSettings.PreviousYearPath);
                        oldYearApprovals = await approvalSqlDataExtractor.GetApprovalsFromOpNrArrayAsync(opNrs);
                    }
                    else
                    {
                        oldYearApprovals = new List<Approval>();
                    }
                }
                else
                {
                    // The non-SQL path passes the older items themselves to a reader opened with
                    // the previous mandant's path and password.
                    var invoiceDocument = new InvoiceDocumentObj(previousMandantSettings.MandantPath, 0, previousMandantSettings.Password);
                    oldYearApprovals = invoiceDocument.GetApprovalFromApprovalsOpNr(approvals.Where(i => i.InvoiceDate < mandantSettings.StartDate).ToList());
                }

                approvals = approvals.Where(i => i.InvoiceDate >= mandantSettings.StartDate).Concat(oldYearApprovals).ToList();
            }

            return approvals;
        }

        /// <summary>
        /// Splits the items by StartDate the same way as the previous step. Without older items,
        /// the whole list goes to the current mandant and the web service result replaces it
        /// directly, even when that result is empty.
        /// </summary>
        private async Task<List<Approval>> FillWebserviceApprovalsAsync(List<Approval> approvals, MandantSettings mandantSettings, MandantSettings previousMandantSettings)
        {
            List<Approval> previousYearApprovals;
            List<Approval> currentYearApprovals;

            if (approvals.Any(i => i.InvoiceDate < mandantSettings.StartDate))
            {
                string previousMandantId = previousMandantSettings?.Id;

                // Current-year items go to the current mandant; prior-year items go to the prior
                // mandant only when it has an id, else they are kept without states.
                currentYearApprovals = await _webService.GetApprovalStates(mandantSettings.MandantPath, mandantSettings.Id, mandantSettings.IsArchived, approvals.Where(i => i.InvoiceDate >= mandantSettings.StartDate).ToList());
                if (!string.IsNullOrEmpty(previousMandantId))
                {
                    previousYearApprovals = await _webService.GetApprovalStates(previousMandantSettings.MandantPath, previousMandantSettings.Id, previousMandantSettings.IsArchived, approvals.Where(i => i.InvoiceDate < mandantSettings.StartDate).ToList());
                }
                else
                {
                    previousYearApprovals = approvals.Where(i => i.InvoiceDate < mandantSettings.StartDate).ToList();
                }

                // The two results are combined with current items first. A side that came back
                // null or empty is left out, and if both did, the input list is returned
                // unchanged.
                var hasCurrent = currentYearApprovals != null && currentYearApprovals.Any();
                var hasPrevious = previousYearApprovals != null && previousYearApprovals.Any();

                if (hasCurrent && !hasPrevious)
                {
                    approvals = currentYearApprovals;
                }
                else if (hasPrevious && !hasCurrent)
                {
                    approvals = previousYearApprovals;
                }
                else if (hasCurrent && hasPrevious)
                {
                    approvals = currentYearApprovals.Concat(previousYearApprovals).ToList();
                }
            }
            else
            {
                currentYearApprovals = await _webService.GetApprovalStates(mandantSettings.MandantPath, mandantSettings.Id, mandantSettings.IsArchived, approvals);
                approvals = currentYearApprovals;
            }

            return approvals;
        }
    }
}
