/*
 * Gathers all documents for one debtor invoice of an event. These are catalog documents from an
 * async source, working files in the event filing subfolder found by invoice file name, and an
 * optional stored invoice file. The combined list then passes through four strategies in a fixed
 * order that set the valuable, storable, valid and revisable flags.
 */
using velriRel.Entities;
using velriRel.Filing;
using velriRel.Invoicing.Strategies;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace velriRel.Invoicing
{
    public class DocumentsHandler
    {
        private readonly int _eventNr;
        private readonly EventFilingSearchHandler _eventFilingSearchHandler;
        private readonly DebtorInvoiceType _debtorInvoiceType;
        private readonly int _debtorInvoiceNr;
        private readonly string _debtorInvoiceDocumentPath;

        /// <summary>
        /// The invoice number defaults to 0, and it is used in the file name unless the type is
        /// ProForma.
        /// </summary>
        public DocumentsHandler(int eventNr, string eventFilingPath, string eventFilingSubFolder, DebtorInvoiceType debtorInvoiceType, int debtorInvoiceNr = 0, string debtorInvoiceDocumentPath = null)
        {
            _eventNr = eventNr;
            _eventFilingSearchHandler = new EventFilingSearchHandler(eventFilingPath, eventFilingSubFolder);
            _debtorInvoiceType = debtorInvoiceType;
            _debtorInvoiceNr = debtorInvoiceNr;
            _debtorInvoiceDocumentPath = debtorInvoiceDocumentPath;
        }

        public async Task<IEnumerable<InvoicingDocument>> GetDocumentsAsync(ICatalogDocumentsSource catalogDocumentsSource)
        {
            if (catalogDocumentsSource == null)
                throw new ArgumentNullException();

            List<InvoicingDocument> invoicingDocuments = new List<InvoicingDocument>();

            foreach (InvoicingCatalogDocument catalogDoc in await catalogDocumentsSource.GetAsync())
                invoicingDocuments.Add(catalogDoc);

            string fileRule = "RE-" + _eventNr;
            // Event 42 with invoice 3 searches for "RE-42-3"; a pro forma invoice searches for
            // "RE-42-ProForma". Because matching is by prefix, "RE-42-30.pdf" is also found, but
            // as not exact.
            fileRule = _debtorInvoiceType == DebtorInvoiceType.ProForma ? fileRule + "-ProForma" : $"{fileRule}-{_debtorInvoiceNr}";

            IEnumerable<FilingItem> fileDocuments = _eventFilingSearchHandler.GetItems(fileRule);

            foreach (FilingItem fileDoc in fileDocuments)
                invoicingDocuments.Add(new InvoicingWorkDocument(fileDoc));

            // The path is wrapped even if the file is missing, in which case its LastModified is
            // DateTime.MinValue.
            if (_debtorInvoiceDocumentPath != null)
                invoicingDocuments.Add(new InvoicingFiledDocument(_debtorInvoiceDocumentPath));

            // Order matters: the storable and revisable strategies read IsValuable, and
            // IsValidFiledStrategy reads IsStorable.
            new IsValuableStrategy().Apply(invoicingDocuments);
            new IsStorableStrategy().Apply(invoicingDocuments);
            new IsValidFiledStrategy().Apply(invoicingDocuments);
            new IsRevisableStrategy().Apply(invoicingDocuments);

            return invoicingDocuments;
        }
    }
}
