/*
 * A document identified by a catalog id instead of a file; IsValuableStrategy marks it valuable.
 */
namespace velriRel.Invoicing
{
    public class InvoicingCatalogDocument : InvoicingDocument
    {
        public InvoicingCatalogDocument(int documentId)
        {
            DocumentId = documentId;
        }

        public int DocumentId { get; }
    }
}
