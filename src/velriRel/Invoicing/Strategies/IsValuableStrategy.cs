/*
 * Catalog documents are always valuable; working files are valuable only when their name equals
 * the search prefix exactly. Filed documents are left unchanged.
 */
using System.Collections.Generic;

namespace velriRel.Invoicing.Strategies
{
    public class IsValuableStrategy
    {
        public void Apply(List<InvoicingDocument> documents)
        {
            foreach (InvoicingDocument document in documents)
            {
                if (document is InvoicingCatalogDocument)
                {
                    document.IsValuable = true;
                    continue;
                }

                if (document is InvoicingWorkDocument workDocument)
                    document.IsValuable = workDocument.FilingDocument.IsExactMatch;
            }
        }
    }
}
