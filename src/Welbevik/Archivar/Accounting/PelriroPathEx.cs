using System;

namespace Welbevik.Archivar.Accounting
{
    /// <summary>
    /// Mandant paths in a form that does not depend on where the accounting program's data folder
    /// is reached from (drive letter, share, case, trailing separator).
    /// </summary>
    public static class PelriroPathEx
    {
        private const string PelriroFolderName = "pelriro";

        /// <summary>
        /// Lower case, without a trailing separator; null stays null.
        /// </summary>
        public static string PelriroPath(this string mandantPath)
        {
            return mandantPath?.Trim().TrimEnd('\\', '/').ToLowerInvariant();
        }

        /// <summary>
        /// The part of the path from the accounting program's folder on, e.g.
        /// "\\server\data\Pelriro\Mandanten\ABC\" gives "Pelriro\Mandanten\ABC". A path without
        /// that folder is returned whole.
        /// </summary>
        public static string PelriroPathShort(string mandantPath)
        {
            var path = mandantPath?.Trim().TrimEnd('\\', '/');
            var index = path?.IndexOf(PelriroFolderName, StringComparison.OrdinalIgnoreCase) ?? -1;
            return index < 0 ? path : path.Substring(index);
        }
    }

    /// <summary>
    /// The older name of PelriroPathEx; the Sage50 classes call it.
    /// </summary>
    public static class SagePathEx
    {
        public static string SagePathWithoutPelriro(string mandantPath) => PelriroPathEx.PelriroPathShort(mandantPath);
    }
}
