namespace Welbevik.Archivar.Documents
{
    /// <summary>
    /// The user's choice when an already filed document is processed again.
    /// </summary>
    public enum RestartApprovalDocumentOptions
    {
        /// <summary>Nothing is done.</summary>
        Cancel,
        /// <summary>The selected pages are appended to the filed document.</summary>
        AppendToCurrentFile,
        /// <summary>The filed document is replaced by the selected pages.</summary>
        ReplaceCurrentFile,
        /// <summary>The filed document stays as it is.</summary>
        RestartWithCurrentFile
    }
}
