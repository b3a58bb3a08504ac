using System;

namespace Welbevik.Archivar.Auxiliary
{
    /// <summary>
    /// A scanned value could not be handed to the accounting program.
    /// </summary>
    public class UIScanException : Exception
    {
        public UIScanException(string message) : base(message)
        {
        }
    }
}
