using System.Threading.Tasks;

namespace Welbevik.Archivar.Pdf
{
    /// <summary>
    /// Writes a signed copy of inputPath to outputPath.
    /// </summary>
    public interface IPdfSigner
    {
        Task SignAsync(string inputPath, string outputPath, bool disabledLtv);
    }
}
