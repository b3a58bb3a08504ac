using System;

namespace Welbevik.Archivar.Pdf
{
    /// <summary>
    /// Thrown when a PDF that must be saved in place is write-protected.
    /// </summary>
    public class ReadonlyException : Exception
    {
        public ReadonlyException() : base("Die Datei ist schreibgeschützt.")
        {
        }
    }
}
