using System;

namespace Welbevik.Archivar.Auxiliary
{
    /// <summary>
    /// Stops a run without an error message: false when the user cancelled, true when the
    /// document itself was changed (a deleted pre-approval) and must be reloaded.
    /// </summary>
    public class AbortException : Exception
    {
        public AbortException(bool reloadDocument) : base("Der Vorgang wurde abgebrochen.")
        {
            ReloadDocument = reloadDocument;
        }

        public bool ReloadDocument { get; }
    }
}
