using Welbevik.Archivar.Accounting;
using System;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Documents
{
    /// <summary>
    /// The approval steps that DocumentService runs while filing a document, in this order:
    /// destination path, pre-approval check, account state, approval dialog, file finalizing, web requests.
    /// </summary>
    public interface IERPInteraction
    {
        Task<string> DetermineDestinationPathAsync(MandantInfo mandantInfo, string documentIdentifier, IProgress<ProcessingProgress> progress,
            bool isPrivateDocument, ProcessingType processingType, int preOrApprovalId, string existingApprovalComment);
        Task<bool> CanProcessPreApprovalAsync(string mandantId, string filepath);
        Task CheckAccountStateAsync();
        Task ShowPrepareVendorInvoiceDialogAsync(IProgress<ProcessingProgress> progress, int editResponsibleUserId,
            int editResponsibleUserApprovalStateId, bool isRestartApproval, bool isApprovalModuleActive);
        void FinalizeFile(string path);
        Task ExecuteWebRequestsAsync(bool isPreApprovalFile);
    }
}
