/*
 * Declares a single operation that runs OCR for the mandant at a path.
 */
namespace Welbevik.Archivar.Services
{
    public interface IOcrProgressDialog
    {
        void ProcessOcr(string mandantPath);
    }
}
