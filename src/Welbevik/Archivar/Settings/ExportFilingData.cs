namespace Welbevik.Archivar.Settings
{
    /// <summary>
    /// Where filing data is exported: a folder, or a web address with optional credentials.
    /// </summary>
    public class ExportFilingData
    {
        public bool IsActive { get; set; }
        public bool IsWebUrl { get; set; }
        public string Path { get; set; }
        public string OptionalWebUserName { get; set; }
        public string OptionalWebPassword { get; set; }
    }
}
