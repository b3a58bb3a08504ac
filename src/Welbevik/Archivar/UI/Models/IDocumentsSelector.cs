namespace Welbevik.Archivar.UI.Models
{
    /// <summary>
    /// File and folder pickers for documents. Start returns a DocumentsSelectionResult, and its
    /// filesToOpen defaults to null. StartOcrFileSelection returns its files through an out array,
    /// while the single-file and folder selections return a string.
    /// </summary>
    public interface IDocumentsSelector
    {
        /// <summary>
        /// Starts the specified initial directory.
        /// </summary>
        /// <param name="initialDirectory">The initial directory.</param>
        /// <param name="filesToOpen">The files to open.</param>
        DocumentsSelectionResult Start(string initialDirectory, string[] filesToOpen = null);

        /// <summary>
        /// Gets the file selection.
        /// </summary>
        /// <param name="initialDirectory">The initial directory.</param>
        /// <returns></returns>
        string GetFileSelection(string initialDirectory);
        /// <summary>
        /// Starts the OCR file selection.
        /// </summary>
        /// <param name="initialDirectory">The initial directory.</param>
        /// <param name="files">The files.</param>
        void StartOcrFileSelection(string initialDirectory, out string[] files);
        /// <summary>
        /// Gets the folder selection.
        /// </summary>
        /// <param name="initialDirectory">The initial directory.</param>
        /// <returns></returns>
        string GetFolderSelection(string initialDirectory);
    }
}
