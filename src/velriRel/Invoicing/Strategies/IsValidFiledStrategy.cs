/*
 * Marks the filed document as valid when its file was last written no earlier than the storable
 * working file.
 */
using System.Collections.Generic;
using System.Linq;

namespace velriRel.Invoicing.Strategies
{
    public class IsValidFiledStrategy
    {
        public void Apply(List<InvoicingDocument> documents)
        {
            // SingleOrDefault throws if two filed documents are present. With no filed or no
            // storable document, IsValid keeps its current value.
            InvoicingFiledDocument filed = documents.OfType<InvoicingFiledDocument>().SingleOrDefault();
            if (filed == null)
                return;

            InvoicingWorkDocument storable = documents.OfType<InvoicingWorkDocument>().Where(a => a.IsStorable).FirstOrDefault();
            if (storable == null)
                return;

            filed.IsValid = filed.FilingDocument.LastModified >= storable.FilingDocument.LastModified;
        }
    }
}
