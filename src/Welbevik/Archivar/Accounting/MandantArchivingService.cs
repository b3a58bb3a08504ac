using System.IO;
using System.Linq;

namespace Welbevik.Archivar.Accounting
{
    /// <summary>
    /// Keeps the approval data of an archived mandant as JSON in the mandant's archive folder
    /// (Archiv_Dat), so its approvals can still be read once the web service no longer holds them.
    /// A mandant counts as archived as soon as such a file exists.
    /// </summary>
    public class MandantArchivingService
    {
        private const string ArchiveFolder = "Archiv_Dat";
        private const string FilePrefix = "Archivar_Genehmigungen_";
        private const string FileExtension = ".archivar";

        public bool IsMandantArchived(string mandantPath)
        {
            var folder = GetArchiveFolder(mandantPath);
            return Directory.Exists(folder) && Directory.EnumerateFiles(folder, FilePrefix + "*" + FileExtension).Any();
        }

        /// <summary>
        /// Stores the exported approval data (root ExportMandantApprovalData) for the mandant.
        /// </summary>
        public void ArchiveMandant(string mandantPath, string mandantId, string approvalsJson)
        {
            Directory.CreateDirectory(GetArchiveFolder(mandantPath));
            File.WriteAllText(GetArchiveFile(mandantPath, mandantId), approvalsJson);
        }

        /// <summary>
        /// The text that ArchiveMandant stored, or null when the mandant has none.
        /// </summary>
        public string GetArchivedDataString(string mandantPath, string mandantId)
        {
            var file = GetArchiveFile(mandantPath, mandantId);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        private static string GetArchiveFolder(string mandantPath) => Path.Combine(mandantPath, ArchiveFolder);

        private static string GetArchiveFile(string mandantPath, string mandantId) => Path.Combine(GetArchiveFolder(mandantPath), FilePrefix + mandantId + FileExtension);
    }
}
