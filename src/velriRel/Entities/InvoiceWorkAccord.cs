namespace velriRel.Entities
{
    /// <summary>
    /// Starts at 1, so a default-initialized value of 0 has no named member and no description.
    /// </summary>
    [System.ComponentModel.TypeConverterAttribute(typeof(EnumDescriptionTypeConverter))]
    public enum InvoiceWorkAccord
    {
        /// <summary>
        /// Angebotsbasierende Rechnung
        /// </summary>
        [LocalizableDescription("InvoiceWorkAccord_Offer", typeof(Strings))]
        Offer = 1, // Angebotsbasierende Rechnung
        /// <summary>
        /// Auftragsbestätigungsbasierende Rechnung
        /// </summary>
        [LocalizableDescription("InvoiceWorkAccord_OrderConfirmation", typeof(Strings))]
        OrderConfirmation = 2, // Auftragsbestätigungsbasierende Rechnung
        /// <summary>
        /// Werkvertragsrechnung
        /// </summary>
        [LocalizableDescription("InvoiceWorkAccord_WorksContract", typeof(Strings))]
        WorksContract = 3
    }
}
