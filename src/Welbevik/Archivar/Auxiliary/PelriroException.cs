using System;

namespace Welbevik.Archivar.Auxiliary
{
    /// <summary>
    /// Reading or writing the accounting program's data failed.
    /// </summary>
    public class PelriroException : Exception
    {
        public PelriroException(string message) : base(message)
        {
        }

        public PelriroException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The older name of PelriroException; the Sage50 classes throw it.
    /// </summary>
    public class SageException : PelriroException
    {
        public SageException(string message) : base(message)
        {
        }

        public SageException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
