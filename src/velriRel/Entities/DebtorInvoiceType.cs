/*
 * Debtor invoice kinds with implicit values: Akonto 0, Schlussrechnung 1, ProForma 2.
 */
using System;

namespace velriRel.Entities
{
    [Serializable]
    public enum DebtorInvoiceType
    {
        Akonto,
        Schlussrechnung,
        ProForma
    }
}
