/*
 * Declares document processing for a mandant. FilePath and IsPreApprovalFile are read-only and are
 * set together through SetFilePath. IsProcessing is a settable busy flag. There are three async
 * entry points (pre-approval, normal and restart processing), each taking its own argument type
 * and returning a success flag.
 */
using Welbevik.Archivar.Accounting;
using System;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Services
{
    public interface IDocumentService
    {
        Boolean IsProcessing { get; set; }

        String FilePath { get; }

        Boolean IsPreApprovalFile { get; }

        void SetFilePath(String filePath, Boolean isPreApprovalFile);

        Boolean IsApprovalModuleActive(MandantInfo info);

        Task<bool> ProcessPreApprovalAsync(ProcessingArgumentsBase args, MandantInfo mandantInfo);

        Task<bool> ProcessAsync(ProcessingArguments args, MandantInfo mandantInfo);

        Task<bool> RestartProcessAsync(RestartProcessingArguments args, MandantInfo mandantInfo);
    }
}
