namespace Welbevik.Archivar.Accounting
{
    /// <summary>
    /// Ledger of a booking. A value is the accounting program's login type, and booking origin + 1.
    /// </summary>
    public enum PelriroBuchungType
    {
        None = 0,
        Fibu = 1,
        Debitors = 2,
        Kreditors = 3,
        Anlagen = 4
    }
}
