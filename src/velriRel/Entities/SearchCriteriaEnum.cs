namespace velriRel.Entities {
    
    
    /// <summary>
    /// Dedicated Search Criterias for Replication in the Advanced Search
    /// </summary>
    public enum SearchCriteriaEnum
    {
        /// <summary>
        /// Implicit values from 0 in declaration order; reordering changes them.
        /// </summary>
        CreationDate,
        InvoiceDate,
        City,
        PostalCode,
        Canton,
        Description,
        AccountManager,
        Designer,
    }
}
