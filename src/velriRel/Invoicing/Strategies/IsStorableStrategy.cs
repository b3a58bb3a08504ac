/*
 * Marks at most one working file as storable, and only when the list holds a stored invoice file.
 */
using System.Collections.Generic;
using System.Linq;

namespace velriRel.Invoicing.Strategies
{
    public class IsStorableStrategy
    {
        public void Apply(List<InvoicingDocument> documents)
        {
            if (!documents.OfType<InvoicingFiledDocument>().Any())
                return;

            bool hasCatalogDoc = documents.Any(a => a is InvoicingCatalogDocument);

            // With catalog documents present, the first valuable PDF is chosen. Otherwise exactly
            // one valuable .docx or .xlsx file must exist: RE-42-3.docx together with RE-42-3.xlsx
            // leaves none marked.
            if (hasCatalogDoc)
            {
                InvoicingWorkDocument storable = documents.
                    OfType<InvoicingWorkDocument>().
                    Where(a => a.IsValuable && a.FilingDocument.FileExtension == ".pdf").
                    FirstOrDefault();

                if (storable != null)
                    storable.IsStorable = true;
            }
            else
            {
                IEnumerable<InvoicingWorkDocument> storables = documents.
                    OfType<InvoicingWorkDocument>().
                    Where(a => a.IsValuable && (a.FilingDocument.FileExtension == ".docx" || a.FilingDocument.FileExtension == ".xlsx"));

                if (storables.Count() == 1)
                    storables.Single().IsStorable = true;
            }
        }
    }
}
