/*
 * A working file found in the filing subfolder, named after its file; IsStorable marks the single
 * file chosen for storing.
 */
using velriRel.Filing;
using System;

namespace velriRel.Invoicing
{
    public class InvoicingWorkDocument : InvoicingDocument
    {
        public InvoicingWorkDocument(FilingItem filingItem)
        {
            FilingDocument = filingItem ?? throw new ArgumentNullException();
        }

        public FilingItem FilingDocument { get; }

        public bool IsStorable { get; set; }

        public override string Name => FilingDocument.FileName;
    }
}
