using System;

namespace Welbevik.Archivar.Accounting
{
    /// <summary>
    /// A voucher number sent by the accounting program for a mandant.
    /// </summary>
    public class DocumentIdentifierEventArgs : EventArgs
    {
        public DocumentIdentifierEventArgs(string documentIdentifier, string mandantPath)
        {
            DocumentIdentifier = documentIdentifier;
            MandantPath = mandantPath;
        }

        public string DocumentIdentifier { get; }
        public string MandantPath { get; }
    }
}
