namespace velriRel.Entities {
    
    
    /// <summary>
    /// Dedicated Enum for Fields searchable according to Type.
    /// </summary>
    public enum SearchFieldEnum
    {
        /// <summary>
        /// Implicit values from 0 in declaration order, so new fields belong at the end.
        /// </summary>
        EventNr,
        InvoiceNr,
        CustomerName,
        Street,
        City,
        ContactName,
        Numbers,
        ObjectAddress,
        Commission,
        Description,
        AddressName,
        BillingAddressName,
    }
}
