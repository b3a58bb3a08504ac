namespace Welbevik.Archivar
{
    /// <summary>
    /// The field a scan result is meant for, from the scan through its clean-up to the accounting
    /// program.
    /// </summary>
    public enum DataField
    {
        InvoiceNumber,
        InvoiceCost,
        QrCode,
        DocumentIdentifier,
        VendorNumber
    }
}
