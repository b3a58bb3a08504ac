using System;
using System.IO;

namespace Welbevik.Archivar.Auxiliary
{
    public static class TempFileHelper
    {
        /// <summary>
        /// The program's temp folder, created if missing; it ends with a separator so a file
        /// name can be appended.
        /// </summary>
        public static string GetDirectory()
        {
            var dir = Path.Combine(Path.GetTempPath(), "Archivar") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A new unique file name in the temp folder; the file is not created.
        /// </summary>
        public static string GetFile(string extension = null)
        {
            return GetDirectory() + Guid.NewGuid().ToString("N") + (extension ?? ".tmp");
        }
    }
}
