using System;

namespace Welbevik.Archivar.Auxiliary
{
    /// <summary>
    /// The message is fixed; neither the file name nor an inner exception is kept.
    /// </summary>
    public class FileAlreadyExistsException : Exception
    {
        public FileAlreadyExistsException() : base("Die Datei existiert bereits.")
        {
        }
    }
}
