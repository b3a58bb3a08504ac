namespace Welbevik.Archivar.Accounting
{
    /// <summary>
    /// Ledger in which a voucher was found, or the error of the search.
    /// </summary>
    public class PelriroDocumentAccountState
    {
        public bool HasErrors { get; set; }
        public string ErrorMessage { get; set; }
        public PelriroBuchungType Type { get; set; }

        /// <summary>
        /// True when the voucher's ledger is one that goes through approval.
        /// </summary>
        public bool CheckAccountState(ApprovalPelriroAccountsInfo accountsInfo)
        {
            return (Type == PelriroBuchungType.Kreditors && accountsInfo.Kreditors)
                || (Type == PelriroBuchungType.Debitors && accountsInfo.Debitors)
                || (Type == PelriroBuchungType.Fibu && accountsInfo.Fibu);
        }
    }
}
