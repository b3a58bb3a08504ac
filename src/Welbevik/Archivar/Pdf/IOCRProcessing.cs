using System;
using System.Threading.Tasks;
using Welbevik.Archivar.Documents;

namespace Welbevik.Archivar.Pdf
{
    /// <summary>
    /// Makes PDF documents searchable, one open document or a batch of files; AbortProcess stops a
    /// running recognition.
    /// </summary>
    public interface IOCRProcessing
    {
        bool AbortProcess { get; set; }

        bool HasError { get; set; }

        string ErrorMessage { get; set; }

        bool IsOCRRunning { get; }

        bool IsOcrRecommended(string file);

        Task ProcessSingleDocumentAsync(string path, IProgress<ProcessingProgress> progress);

        Task StartBulkProcessingAsync(string alternativeDirectory, string[] files, IProgress<OcrProgress> progress, bool moveFiles);
    }
}
