/*
 * Wraps one fibusdk client session that reads invoice documents and turns them into webservice
 * Approval records. The constructor opens a MandantObj but does not log in, so Login must be
 * called before any lookup; until then every lookup returns null. Lookups pass the session's
 * OMandant to the protected readers of PelriroObjBase, and any exception becomes a null result.
 * LogOut ends the session only when it is logged in.
 */
using fibusdk;
using Welbevik.Archivar.Accounting;
using System;

namespace Welbevik.Archivar.Sage50
{
    public class HighPerformanceInvoiceDocumentObj : PelriroObjBase
    {
        /// <summary>
        /// This field is static, so all instances share one session. Each new instance replaces it,
        /// and LogOut on any instance ends the session of the most recently constructed one.
        /// </summary>
        private static MandantObj _mandant = null;

        public HighPerformanceInvoiceDocumentObj(string mandantPath, string passwd) : base(mandantPath, passwd)
        {
            _mandant = new MandantObj(_mandantPath, _passwd, false);
        }

        public SageBuchungType? GetBuchungType(int documentNr)
        {
            try
            {
                // A document number of zero or below returns null without calling the SDK.
                if (_mandant != null && _mandant.LoggedIn && documentNr > 0)
                {
                    return base.GetBuchungType(_mandant.OMandant, documentNr);
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Starts from the first booking of the document that has an open-item number. It then
        /// reads that open item, the vendor name and the account currency. The result is null if
        /// there is no such booking or open item, if the session is not logged in, or if any call
        /// throws.
        /// </summary>
        public DataExtern.Webservice.Approval GetApprovalFromBelegNr(int documentNr)
        {
            try
            {
                if (_mandant != null && _mandant.LoggedIn)
                {
                    var buchung = GetBuchung(_mandant.OMandant, documentNr);
                    if (buchung != null)
                    {
                        var op = GetOP(_mandant.OMandant, buchung.OpNr);
                        if (op != null)
                        {
                            var billerName = GetBillerName(_mandant.OMandant, op.PkNr);
                            var currency = GetCurrency(_mandant.OMandant, buchung.KontoNr);
                            var retVal = new DataExtern.Webservice.Approval();
                            retVal.DocumentNr = documentNr;
                            retVal.InvoiceDate = op.Datum;
                            retVal.InvoiceNr = op.OpNr;
                            retVal.Vendor = billerName;
                            // Both amounts are the open item's invoice amounts, not the booking's
                            // own amounts.
                            retVal.Amount = op.BetragFaktura;
                            retVal.FwAmount = op.BetragFakturaFW;
                            retVal.Currency = currency;
                            retVal.LastUserChanged = buchung.LastUserChanged;

                            buchung = null;
                            op = null;

                            return retVal;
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
        /// This path is for documents booked directly in the ledger, where the vendor is a fixed
        /// text rather than an account name.
        /// </summary>
        public DataExtern.Webservice.Approval GetApprovalFromBelegNrForFibu(int documentNr)
        {
            try
            {
                if (_mandant != null && _mandant.LoggedIn)
                {
                    return base.GetApprovalFromBelegNrForFibu(_mandant.OMandant, documentNr);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// The type value is passed unchanged to MandantObj.Login.
        /// </summary>
        public void Login(short type = 3)
        {
            _mandant.Login(type);
        }

        public void LogOut()
        {
            if (_mandant != null && _mandant.LoggedIn)
            {
                _mandant.Logout();
            }
        }

    }
}
