/*
 * The stored invoice file, always marked as an exact match; IsValid shows whether it is at least
 * as recent as the storable working file.
 */
using velriRel.Filing;

namespace velriRel.Invoicing
{
    public class InvoicingFiledDocument : InvoicingDocument
    {
        public InvoicingFiledDocument(string storedDocumentPath)
        {
            FilingDocument = new FilingItem(storedDocumentPath, true);
        }

        public FilingItem FilingDocument { get; }

        public bool IsValid { get; set; }

        public override string Name => FilingDocument.FileName;
    }
}
