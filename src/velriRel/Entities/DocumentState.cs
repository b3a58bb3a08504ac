namespace velriRel.Entities
{
    /// <summary>
    /// Values are implicit (InProcess 0, Completed 1, Internal 2); reordering changes persisted
    /// values. Internal is kept so old data still maps.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum DocumentState
    {
        /// <summary>
        /// In Bearbeitung
        /// </summary>
        [LocalizableDescription("DocumentState_InProcess", typeof(Strings))]
        InProcess, 
        /// <summary>
        /// Abgeschlossen
        /// </summary>
        [LocalizableDescription("DocumentState_Completed", typeof(Strings))]
        Completed, 
        /// <summary>
        /// Intern (nicht mehr verwendeter Typ)
        /// </summary>
        [LocalizableDescription("DocumentState_Internal", typeof(Strings))]
        Internal
    }
}
