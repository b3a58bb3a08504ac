using System;

namespace Welbevik.Archivar.Accounting
{
    /// <summary>
    /// A file to open, sent for a mandant.
    /// </summary>
    public class FilePathEventArgs : EventArgs
    {
        public FilePathEventArgs(string filePath, string mandantPath)
        {
            FilePath = filePath;
            MandantPath = mandantPath;
        }

        public string FilePath { get; }
        public string MandantPath { get; }
    }
}
