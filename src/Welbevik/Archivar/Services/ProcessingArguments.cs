namespace Welbevik.Archivar.Services
{
    /// <summary>
    /// Arguments for first-time filing, adding whether the document is filed as private.
    /// </summary>
    public class ProcessingArguments : ProcessingArgumentsBase
    {
        /// <summary>
        /// Gibt an, ob der Beleg als vertraulich abgelegt werden soll. Falls ja, ist ein weiterer Ablagepfad erforderlich
        /// </summary>
        public bool IsPrivateDocument { get; set; }
    }
}
