namespace Welbevik.Archivar.Documents
{
    /// <summary>
    /// What a processing run does with the document.
    /// </summary>
    public enum ProcessingType
    {
        /// <summary>Filed without approval steps, signing or document number check.</summary>
        None,
        /// <summary>A new document is filed; it must not be filed yet.</summary>
        ArchivalFile,
        /// <summary>A pre-approved document is filed; it must not be filed yet.</summary>
        ArchivePreapprovalFile,
        /// <summary>A new pre-approval is started for the open document.</summary>
        ArchivePreapproved,
        /// <summary>An existing pre-approval is run again.</summary>
        ArchiveRepeatPreapprovalOrApproval,
        /// <summary>The approval of a filed document is run again.</summary>
        Approval,
        /// <summary>A filed document is changed without approval.</summary>
        Correction
    }
}
