/*
 * Declares one call that turns a document's invoice information, the responsible users and groups,
 * a preselected group id, the pre-approval flags and a comment into an ApprovalSelectionResult.
 */
using Archivar.DataExtern.Webservice;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern.UI;
using Welbevik.Archivar.DataExtern.Webservice;
using System.Collections.Generic;

namespace Archivar.DataExtern.Services
{
    public interface IApprovalSelector
    {
        ApprovalSelectionResult GetApprovalSelection(InvoiceDocumentInformation invoiceDocumentInformation, List<ResponsibleUser> responsibleUsers, IApprovalSetNameAndDescriptionViewModel settings, List<ResponsibleUserDepartment> groups, int preselectedGroupId, bool isPreApproval, bool canDeletePreApproval, string approvalComment);
    }
}
