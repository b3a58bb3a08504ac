using System;
using System.IO;

namespace Welbevik.Archivar.Accounting
{
    /// <summary>
    /// Where the archive files a voucher: "&lt;docId&gt;.pdf" in the mandant's filing folder, or in its
    /// private folder; a pre-approval as "&lt;id&gt;_Archivar-Vorgenehmigung.pdf" in the filing folder.
    /// </summary>
    public static class PelriroFilingHelper
    {
        public const string PreApprovalFileSuffix = "_Archivar-Vorgenehmigung.pdf";

        public static bool IsFileStored(string docId, string filingPath, string privateFilingPath)
        {
            return !string.IsNullOrEmpty(GetEffectiveFilePath(docId, filingPath, privateFilingPath));
        }

        public static bool IsPrivateFile(string docId, string privateFilingPath)
        {
            return !string.IsNullOrEmpty(GetExistingFile(docId, privateFilingPath));
        }

        /// <summary>
        /// The stored file of the voucher, or null when it is in neither folder.
        /// </summary>
        public static string GetEffectiveFilePath(string docId, string filingPath, string privateFilingPath)
        {
            return GetExistingFile(docId, filingPath) ?? GetExistingFile(docId, privateFilingPath);
        }

        public static string GetEffectiveDestinationPath(bool isPrivate, string docId, string filingPath, string privateFilingPath)
        {
            return Path.Combine(isPrivate ? privateFilingPath : filingPath, docId + ".pdf");
        }

        /// <summary>
        /// A new pre-approval has no id yet; "{PreApprovalId}" is replaced once the web service gave one.
        /// </summary>
        public static string GetPreApprovalDestinationPath(string filingPath)
        {
            return Path.Combine(filingPath, "{PreApprovalId}" + PreApprovalFileSuffix);
        }

        public static string GetEffectivePreApprovalFilePath(int preApprovalId, string filingPath)
        {
            return Path.Combine(filingPath, preApprovalId + PreApprovalFileSuffix);
        }

        public static string GetPelriroLoggingPath()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welbevik", "Archivar", "PelriroLog");
            Directory.CreateDirectory(path);
            return path;
        }

        private static string GetExistingFile(string docId, string folder)
        {
            if (string.IsNullOrEmpty(docId) || string.IsNullOrEmpty(folder))
                return null;

            var filePath = Path.Combine(folder, docId + ".pdf");
            return File.Exists(filePath) ? filePath : null;
        }
    }

    /// <summary>
    /// The older name of PelriroFilingHelper; the Sage50 classes call it.
    /// </summary>
    public static class SageFilingHelper
    {
        public static bool IsFileStored(string docId, string filingPath, string privateFilingPath) => PelriroFilingHelper.IsFileStored(docId, filingPath, privateFilingPath);

        public static string GetPelriroLoggingPath() => PelriroFilingHelper.GetPelriroLoggingPath();
    }
}
