/*
 * Base for readers that look up a document's bookings, open items, vendor accounts and ledger
 * accounts through an OMandant supplied by the caller. Each reader creates a fresh SDK record with
 * one of the client's Neu factory methods and reads into it. A missing record or any exception
 * becomes null, an empty string or a default currency instead of being thrown. Derived classes
 * hold the session and pass its OMandant into these readers.
 */
using fibusdk;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern.Webservice;
using System;

namespace Welbevik.Archivar.Sage50
{
    public class PelriroObjBase
    {
        protected readonly string _mandantPath = null;
        protected readonly string _passwd = null;

        public PelriroObjBase(string mandantPath, string passwd)
        {
            // A null path throws at construction, but a null password is accepted.
            _mandantPath = mandantPath ?? throw new ArgumentNullException("PelriroObjBase --> Mandantenpfad ist leer!");
            _passwd = passwd;
        }

        protected string FibuVendorText
        {
            get
            {
                return "Fibu Buchung";
            }
        }

        /// <summary>
        /// A Lesen result of 0 counts as found. Any other result, or a null or empty open-item
        /// number, yields null.
        /// </summary>
        protected OpSet GetOP(OMandant mandant, string opNr)
        {
            try
            {
                if (string.IsNullOrEmpty(opNr)) return null;

                if (mandant.NeuOP() is OpSet op
                    && op.Lesen(opNr) == 0)
                {
                    return op;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the vendor account's description. A non-positive number, a failed read or an
        /// error gives an empty string.
        /// </summary>
        protected string GetBillerName(OMandant mandant, int pkNr)
        {
            try
            {
                if (mandant.NeuPK() is PkSet pk)
                {
                    if (pkNr > 0 && pk.Lesen(pkNr) == 0)
                        return pk.Bezeichnung;
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the first booking of the document with a nonempty open-item number, or null when
        /// no booking has one.
        /// </summary>
        protected Buchung GetBuchung(OMandant mandant, int docNr)
        {
            try
            {
                if (mandant.NeuBeleg() is Beleg b)
                {
                    b.Lesen(docNr, mandant);

                    for (short i = 0; i < b.AnzBuchungen(); i++)
                    {
                        if ((Buchung)b.Buchung(i) is Buchung buch)
                        {
                            if (buch != null && !string.IsNullOrEmpty(buch.OpNr))
                            {
                                return buch;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        protected SageBuchungType? GetBuchungType(OMandant mandant, int docNr)
        {
            try
            {
                if (mandant.NeuBeleg() is Beleg b)
                {
                    b.Lesen(docNr, mandant);

                    for (short i = 0; i < b.AnzBuchungen(); i++)
                    {
                        Buchung buch = (Buchung)b.Buchung(i);
                        if (buch != null && !string.IsNullOrEmpty(buch.OpNr))
                        {
                            // The first booking with an open-item number decides the type. Its
                            // Ursprung is offset by one to give the enum value, so Ursprung 2
                            // becomes enum value 3.
                            return (SageBuchungType)(buch.Ursprung + 1);
                        }
                        else if (buch != null && buch.Ursprung + 1 == 1)
                        {
                            // A booking without an open-item number whose Ursprung is 0 marks a
                            // ledger-only document. If no booking matches either case, the result
                            // is null.
                            return SageBuchungType.FibuOnly;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the first credit-side booking of the document, or null if no booking is
        /// credit-side.
        /// </summary>
        protected Buchung GetFibuBuchung(OMandant mandant, int docNr)
        {
            try
            {
                if (mandant.NeuBeleg() is Beleg b)
                {
                    b.Lesen(docNr, mandant);

                    for (short i = 0; i < b.AnzBuchungen(); i++)
                    {
                        if ((Buchung)b.Buchung(i) is Buchung buch)
                        {
                            // haben buchung
                            if (buch != null && buch.IstHaben)
                            {
                                return buch;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Fills the approval from the booking's own date, open-item number and amounts rather than
        /// from an open item. The result is null when the document has no credit-side booking.
        /// </summary>
        protected Approval GetApprovalFromBelegNrForFibu(OMandant mandant, int documentNr)
        {
            try
            {
                var buchung = GetFibuBuchung(mandant, documentNr);
                if (buchung != null)
                {
                    var currency = GetCurrency(mandant, buchung.KontoNr);
                    var retVal = new Approval();
                    retVal.DocumentNr = documentNr;
                    retVal.InvoiceDate = buchung.Datum;
                    retVal.InvoiceNr = buchung.OpNr;
                    retVal.Vendor = FibuVendorText; // bei BelegNr buchung immer duch eine direkte Fibu Buchung erfolgt.
                    retVal.Amount = buchung.Betrag;
                    retVal.FwAmount = buchung.BetragFW;
                    retVal.Currency = currency;
                    retVal.LastUserChanged = buchung.LastUserChanged;

                    buchung = null;

                    return retVal;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// A null or whitespace account number gives null. An account that cannot be read, an
        /// account with no foreign currency ID, or an error all give "CHF".
        /// </summary>
        protected string GetCurrency(OMandant mandant, string kontoNr)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(kontoNr)) return null;

                if (mandant.NeuKonto() is Konto k)
                {
                    if ((k.Lesen(kontoNr)) == 0)
                    {
                        if (!string.IsNullOrWhiteSpace(k.FwID)) return k.FwID;
                    }
                }
            }
            catch (Exception)
            {
            }
            return "CHF";
        }

    }
}
