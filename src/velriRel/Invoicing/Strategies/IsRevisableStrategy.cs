/*
 * Sets IsRevisable once IsValuable is known. Catalog documents are revisable when any valuable PDF
 * working file exists. Valuable working files are revisable when they are .xlsx or .docx files.
 * Filed documents are left unchanged.
 */
using System.Collections.Generic;
using System.Linq;

namespace velriRel.Invoicing.Strategies
{
    public class IsRevisableStrategy
    {
        public void Apply(List<InvoicingDocument> documents)
        {
            foreach (InvoicingDocument document in documents)
            {
                if (document is InvoicingCatalogDocument)
                {
                    bool hasValuablePdf = documents.
                        OfType<InvoicingWorkDocument>().
                        Where(a => a.IsValuable && a.FilingDocument.FileExtension == ".pdf").
                        Any();

                    document.IsRevisable = hasValuablePdf;

                    continue;
                }

                if (document is InvoicingWorkDocument workDocument)
                {
                    // The comparison is against lowercase extensions, because FileExtension
                    // lowercases them, so "FILE.DOCX" also matches.
                    document.IsRevisable = document.IsValuable && (workDocument.FilingDocument.FileExtension == ".xlsx" || workDocument.FilingDocument.FileExtension == ".docx");
                }
            }
        }
    }
}
