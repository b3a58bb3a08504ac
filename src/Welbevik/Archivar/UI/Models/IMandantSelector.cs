namespace Welbevik.Archivar.UI.Models
{
    /// <summary>
    /// Picks a mandant directory; the chosen directory is returned through the out parameter.
    /// </summary>
    public interface IMandantSelector
    {
        /// <summary>
        /// Starts the specified initial directory.
        /// </summary>
        /// <param name="initialDirectory">The initial directory.</param>
        /// <param name="directory">The directory.</param>
        void Start(string initialDirectory, out string directory);
    }
}
