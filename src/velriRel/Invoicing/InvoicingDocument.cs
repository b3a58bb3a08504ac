/*
 * Base class for invoice documents, holding the flags that the strategies set.
 */
namespace velriRel.Invoicing
{
    public abstract class InvoicingDocument
    {
        public virtual string Name { get; set; }

        public bool IsValuable { get; set; }

        public bool IsRevisable { get; set; }
    }
}
