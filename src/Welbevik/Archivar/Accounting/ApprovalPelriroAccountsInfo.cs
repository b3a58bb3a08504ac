namespace Welbevik.Archivar.Accounting
{
    /// <summary>
    /// Which ledgers of a mandant go through approval.
    /// </summary>
    public class ApprovalPelriroAccountsInfo : ApprovalSageAccountsInfo
    {
        public ApprovalPelriroAccountsInfo(bool kreditors, bool debitors, bool fibu)
            : base(kreditors, debitors, fibu)
        {
        }
    }

    /// <summary>
    /// The older name of the same set; the Sage50 classes take it.
    /// </summary>
    public class ApprovalSageAccountsInfo
    {
        public ApprovalSageAccountsInfo(bool kreditors, bool debitors, bool fibu)
        {
            Kreditors = kreditors;
            Debitors = debitors;
            Fibu = fibu;
        }

        public bool Kreditors { get; set; }
        public bool Debitors { get; set; }
        public bool Fibu { get; set; }
    }
}
