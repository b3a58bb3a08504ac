namespace Welbevik.Archivar.Sage50
{
    /// <summary>
    /// Ledger of a booking; a value is the accounting program's login type and booking origin + 1,
    /// as in PelriroBuchungType. The dialogs and the SQL code name the same values differently, so
    /// those names share a value; a dialog that shows no type means the creditors' ledger.
    /// </summary>
    public enum SageBuchungType
    {
        None = 0,
        Fibu = 1,
        FinanzBuchhaltung = Fibu,
        fibu = Fibu,
        Debitoren = 2,
        Debitor = Debitoren,
        debitor = Debitoren,
        Kreditoren = 3,
        kreditor = Kreditoren,
        Unbekannt = Kreditoren,
        Anlagen = 4,
        /// <summary>
        /// A ledger voucher without an open item.
        /// </summary>
        FibuOnly = 5
    }
}
