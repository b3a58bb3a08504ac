using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Pdf
{
    /// <summary>
    /// Reads and edits the PDF files that are opened, OCR'd, filed and mailed.
    /// </summary>
    public interface IPdfHandler
    {
        int PagesCount(string path);
        bool HasCustomMetadata(string file, string key, string value);
        bool IsCurrentFileSizeToLargeForEmail(string path);
        void SetDocumentTitleAttribute(string path, string title);
        void FlattenAllAnnotations(string path);
        string ExportAllAnnotations(string pdfFile);
        bool ImportAllAnnotations(string pdfFile, string tempAnnotationsFile);
        Task SignPdfAsync(string inputPath, string outputPath, bool disabledLtv, string timestampServer, X509Certificate2 cert);
        void MergeFiles(string path, string[] pieces, bool setOcrDoneTag = false);
        string ExportPageRangeToTempFile(string filePath, int startPage, int endPage);
        void RemovePages(string path, int[] excludedPages);
        void Concatenate(string[] paths, string destPath);
        void RepairFile(string path);
        void SaveAs(string sourcePath, string destPath, int[] includedPages, PdfSavingType savingType);
        string GetCompressedBase64String(string path);
    }
}
