using System.Threading.Tasks;

namespace Welbevik.Archivar.Accounting
{
    /// <summary>
    /// The archive's view of the accounting program: mandant settings, ledger and invoice data of a
    /// voucher, and the link from a booking to its document.
    /// </summary>
    public interface IAccounting
    {
        string GetIdFromMandantPath(string mandantPath);

        void ClearSageMandantId(MandantInfo info);

        MandantInfo GetMandantInfo(string mandantPath, string passwd);

        MandantInfo GetMandantInfo(string mandantPath);

        void SaveMandantInfo(MandantInfo mandantInfo);

        Task<PelriroDocumentAccountState> GetDocumentAccountStateAsync(MandantInfo mandantInfo, string documentNr,
            ApprovalPelriroAccountsInfo approvalSageAccountsInfo);

        void CheckAndSetDocIdIfNotExists(string mandantPath, string pwd, string documentNr);

        Task<InvoiceDocumentInformation> GetInvoiceDocumentInformationAsync(MandantInfo mandantInfo, string documentNr,
            PelriroBuchungType buchType);
    }
}
