using System.Collections.Generic;
using System.Windows;
using Archivar.DataExtern.Webservice;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.UI;
using Welbevik.Archivar.DataExtern.Webservice;

#pragma warning disable CS1591

namespace Archivar.DataExtern.UI
{
    /// <summary>
    /// Shows the approval dialog modally and turns what the user chose into an
    /// ApprovalSelectionResult.
    /// </summary>
    public class ApprovalSelector : Archivar.DataExtern.Services.IApprovalSelector
    {
        private VendorInvoicePrepareDialog _dialog;

        public ApprovalSelector()
        {

        }

        public ApprovalSelectionResult GetApprovalSelection(InvoiceDocumentInformation invoiceDocumentInformation, List<ResponsibleUser> responsibleUsers, IApprovalSetNameAndDescriptionViewModel settings, List<ResponsibleUserDepartment> groups, int preselectedGroupId, bool isPreApproval, bool canDeletePreApproval, string approvalComment)
        {
            // Only one dialog can be open at a time. While an earlier one is still visible, the
            // call returns null instead of a result. The window is asked on its own thread.
            if (_dialog == null || !_dialog.Dispatcher.Invoke(() => _dialog.IsVisible))
                return Application.Current.Dispatcher.Invoke(() =>
                {
                    // The view model and window are built on the UI dispatcher. Invoke blocks
                    // until ShowDialog returns, so the result reflects the closed dialog.
                    VendorInvoicePrepareDialogViewModel vm = new VendorInvoicePrepareDialogViewModel(invoiceDocumentInformation, responsibleUsers, settings, groups, preselectedGroupId, isPreApproval, canDeletePreApproval, approvalComment);
                    _dialog = new VendorInvoicePrepareDialog
                    {
                        DataContext = vm
                    };
                    _dialog.ShowDialog();
                    return vm.GetSelectionResult();
                });

            return null;
        }
    }
}
