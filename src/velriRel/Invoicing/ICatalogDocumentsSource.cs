/*
 * Supplies an invoice's catalog documents asynchronously; GetDocumentsAsync awaits it once and
 * adds every result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace velriRel.Invoicing
{
    public interface ICatalogDocumentsSource
    {
        Task<IEnumerable<InvoicingCatalogDocument>> GetAsync();
    }
}
