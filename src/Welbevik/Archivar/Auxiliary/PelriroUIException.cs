using System;

namespace Welbevik.Archivar.Auxiliary
{
    /// <summary>
    /// A window or field of the accounting program was not found or could not be read or written.
    /// </summary>
    public class PelriroUIException : Exception
    {
        public PelriroUIException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The older name of PelriroUIException; the Sage50 dialogs throw it.
    /// </summary>
    public class SageUIException : PelriroUIException
    {
        public SageUIException(string message) : base(message)
        {
        }
    }
}
