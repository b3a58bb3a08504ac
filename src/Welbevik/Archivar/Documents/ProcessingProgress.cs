namespace Welbevik.Archivar.Documents
{
    public class ProcessingProgress
    {
        public string Message { get; set; }
        public bool IsProgressFinished { get; set; }
        public bool HasError { get; set; }
        public bool ReloadDocument { get; set; }
    }
}
