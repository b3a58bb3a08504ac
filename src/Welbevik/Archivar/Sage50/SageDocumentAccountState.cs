namespace Welbevik.Archivar.Sage50
{
    /// <summary>
    /// Ledger in which a voucher was found, or the error of the search (twin of
    /// PelriroDocumentAccountState).
    /// </summary>
    public class SageDocumentAccountState
    {
        public bool hasErrors { get; set; }
        public string ErrorMessage { get; set; }
        public SageBuchungType Type { get; set; }
    }
}
