/*
 * Reads invoice data for one voucher number from the accounting mandant and writes its document id
 * back onto a booking. Each public method creates its own MandantObj, logs in with a ledger login
 * type, reads Beleg, Buchung and OpSet records, and logs out in a finally block, so no session
 * outlives a call. A lookup goes from the voucher number to its booking, then to the open item,
 * then to the biller name and currency through GetOP, GetBillerName and GetCurrency. Fibu lookups
 * read the booking alone. Several readers swallow errors and return null, while GetByPaymentRun
 * rethrows them as PelriroException.
 */
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.Sage50;
using fibusdk;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welbevik.Archivar.Pelriro
{
    public class InvoiceDocumentObj : PelriroObjBase
    {
        /// <summary>
        /// Voucher number that every lookup in this class uses. CheckAndSetDocIdIfNotExists does
        /// nothing when the value is 0 or less.
        /// </summary>
        private readonly int _documentNr;

        //definition of public functions

        #region public functions

        public InvoiceDocumentObj(string mandantPath, int documentNr, string passwd = null) : base(mandantPath, passwd)
        {
            _documentNr = documentNr;
        }

        /// <summary>
        /// Returns the invoice data for the voucher in the ledger of buchType. It returns null when
        /// nothing is found and also when any step throws, because the exception is swallowed and
        /// both cases end at the final return null.
        /// </summary>
        public InvoiceDocumentData Get(PelriroBuchungType buchType)
        {
            var mandant = new MandantObj(_mandantPath, _passwd);
            try
            {
                // The Fibu path takes the date and amounts from the booking and uses a fixed
                // vendor text. The other types go through the open item instead.
                if (buchType == PelriroBuchungType.Fibu)
                {
                    return GetFibu(mandant);
                }
                // The enum value is passed directly as the login type of the ledger.
                return Get(mandant, (short) buchType);

            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                // The property pattern checks for null and for LoggedIn in one test, so Logout is
                // skipped when the login failed.
                if (mandant is {LoggedIn: true})
                {
                    mandant.Logout();
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the ledger that holds a booking of this voucher by trying Kreditors, Debitors and
        /// Fibu in that order, and the first hit wins. It returns null when no ledger matches. When
        /// a search throws, it returns a state with HasErrors set, the exception message, and Type
        /// left at its default.
        /// </summary>
        public PelriroDocumentAccountState GetDocumentAccountState(ApprovalPelriroAccountsInfo approvalSageAccountsInfo)
        {
            var mandant = new MandantObj(_mandantPath, _passwd);
            var errorOutput = new PelriroDocumentAccountState();
            try
            {
                PelriroDocumentAccountState accountState = null;

                // Each search logs in again on the same MandantObj with its own login type. Only
                // the finally block logs out.
                accountState = SearchDocumentAccountFromLogin(mandant, (short) PelriroBuchungType.Kreditors);
                if (accountState != null)
                {
                    return accountState;
                }

                accountState = SearchDocumentAccountFromLogin(mandant, (short) PelriroBuchungType.Debitors);
                if (accountState != null)
                {
                    return accountState;
                }

                accountState = SearchDocumentAccountFromLogin(mandant, (short) PelriroBuchungType.Fibu);
                if (accountState != null)
                {
                    return accountState;
                }

                return null;
            }
            catch (Exception ex)
            {
                errorOutput.HasErrors = true;
                errorOutput.ErrorMessage = ex.Message;
            }
            finally
            {
                if (mandant is {LoggedIn: true})
                {
                    mandant.Logout();
                }
            }

            errorOutput.Type = default;
            return errorOutput;
        }

        /// <summary>
        /// Writes the voucher number as DocId onto one booking of the voucher and saves the
        /// voucher. It stops after the first booking it rewrites.
        /// </summary>
        public void CheckAndSetDocIdIfNotExists()
        {
            // 0 can not be DokumentId, also < is not allowed
            if (_documentNr <= 0)
            {
                return;
            }

            var mandant = new MandantObj(_mandantPath, _passwd);
            try
            {
                // The counter starts at the Kreditors login type and runs down while it stays
                // above 0. Each ledger gets its own login and logout, and an error in one ledger
                // only moves the loop on to the next ledger.
                for (short i = (short) PelriroBuchungType.Kreditors; i > 0; i--)
                {
                    try
                    {
                        mandant.Login(i);
                        var doc = (Beleg)mandant.OMandant.NeuBeleg();
                        doc.Lesen(_documentNr, mandant.OMandant);
                        if (doc == null) continue;
                        for (short k = 0; k < doc.AnzBuchungen(); k++)
                        {
                            var buch = (Buchung)doc.Buchung(k);
                            if (buch != null)
                            {
                                // Under login type 1 any booking qualifies. In the other ledgers
                                // only a booking flagged IstErsteBOP is stamped.
                                if (buch.IstErsteBOP || i == 1)
                                {
                                    // Example: for voucher 42, a booking whose DocId is empty or
                                    // "41" is set to "42". The voucher is then saved through
                                    // Ersetzen with the current user name and the method returns.
                                    // A booking that already holds "42" is passed over and the
                                    // search goes on.
                                    if (string.IsNullOrEmpty(buch.DocId) || buch.DocId != _documentNr.ToString())
                                    {
                                        buch.DocId = _documentNr.ToString();
                                        doc.LastUserChanged = Environment.UserName;
                                        doc.Ersetzen(mandant.OMandant);
                                        buch = null;
                                        doc = null;
                                        return;
                                    }
                                }
                            }
                            buch = null;
                        }
                        doc = null;
                    }
                    catch
                    {
                        // ignored
                    }
                    finally
                    {
                        // Logs out after each ledger so that the next iteration can log in with
                        // another login type.
                        if (mandant is { LoggedIn: true })
                        {
                            mandant.Logout();
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                if (mandant is { LoggedIn: true })
                {
                    mandant.Logout();
                }
            }
        }

        /// <summary>
        /// Lists every open item of the Kreditors ledger in the given payment run. Unlike the other
        /// readers, errors are rethrown wrapped in PelriroException.
        /// </summary>
        public List<Approval> GetByPaymentRun(short paymentRunId)
        {
            var mandant = new MandantObj(_mandantPath, _passwd);
            try
            {
                var paymentOutput = new List<Approval>();

                // Only the Kreditors ledger is read.
                mandant.Login((short)PelriroBuchungType.Kreditors);
                var op = (OpSet) mandant.OMandant.NeuOP();
                // The run number is set on the record before index 0 is selected and LesenRel(0)
                // reads the first record. LesenRel(3) then reads each next record until a read
                // returns a non-zero value.
                op.ZahlungslaufNr = paymentRunId;
                op.SetIndex(0);
                for (var rel = op?.LesenRel(0); rel == 0;)
                {
                    // Records from other runs are skipped without ending the loop. The scan goes
                    // on until a read fails.
                    if (op != null && op.ZahlungslaufNr == paymentRunId)
                    {
                        var billerName = GetBillerName(mandant.OMandant, op.PkNr);
                        var buch = GetBuchungByOpNr(mandant.OMandant, op.OpNr);
                        // When the open item has no first booking, the currency lookup gets a null
                        // account number and DocumentNr falls back to 0.
                        var currency = GetCurrency(mandant.OMandant, buch?.KontoNr);
                        var approval = new Approval
                        {
                            InvoiceDate = op.Datum,
                            InvoiceNr = op.OpNr,
                            Vendor = billerName,
                            Amount = op.BetragFaktura,
                            FwAmount = op.BetragFakturaFW,
                            Saldo = op.LzBetrag,
                            Currency = currency,
                            DocumentNr = buch?.BelegNr ?? 0,
                            LastUserChanged = buch?.LastUserChanged ?? ""
                        };
                        paymentOutput.Add(approval);

                        buch = null;
                    }

                    rel = op.LesenRel(3);
                }
                op = null;

                return paymentOutput;
            }
            catch (Exception ex)
            {
                // Wraps any failure, including a failed login, and keeps the original as the inner
                // exception.
                throw new PelriroException("Es ist ein Fehler beim Laden der offenen Posten aufgetreten", ex);
            }
            finally
            {
                if (mandant is { LoggedIn: true })
                {
                    mandant.Logout();
                }
            }
        }

        /// <summary>
        /// Refreshes a list of approvals by open item number in one Kreditors session and keeps the
        /// input order. Each entry is replaced by freshly read data, or kept as it is when its open
        /// item is not found.
        /// </summary>
        public List<Approval> GetApprovalFromApprovalsOpNr(List<Approval> approvals)
        {
            var mandant = new MandantObj(_mandantPath, _passwd);
            var output = new List<Approval>();
            try
            {
                // Example for the catch: with five approvals and a failure on the third lookup,
                // output holds two refreshed entries and Skip(2) appends the original third,
                // fourth and fifth. If the login fails, all five come back unchanged.
                mandant.Login((short)PelriroBuchungType.Kreditors);
                foreach (var approval in approvals)
                {
                    var approv = GetApprovalFromOpNrIntern(mandant, approval.InvoiceNr);
                    if (approv != null)
                    {
                        output.Add(approv);
                        continue;
                    }

                    output.Add(approval);
                }
            }
            catch (Exception)
            {
                // The entries not looked up yet are kept unchanged.
                output.AddRange(approvals.Skip(output.Count));
            }
            finally
            {
                if (mandant is {LoggedIn: true})
                {
                    mandant.Logout();
                }
            }

            return output;
        }

        /// <summary>
        /// Builds an approval for this voucher in the ledger of buchType and leaves Saldo unset. It
        /// returns null when the booking or its open item is missing, or when any step throws.
        /// </summary>
        public Approval GetApprovalFromBelegNr(PelriroBuchungType buchType)
        {
            var mandant = new MandantObj(_mandantPath, _passwd);
            try
            {
                mandant.Login((short) buchType);
                if (buchType == PelriroBuchungType.Fibu)
                {
                    // Fibu vouchers are handled by GetApprovalFromBelegNrForFibu, which gets the
                    // logged-in mandant.
                    return GetApprovalFromBelegNrForFibu(mandant.OMandant, _documentNr);
                }

                var buchung = GetBuchung(mandant.OMandant, _documentNr);
                if (buchung != null)
                {
                    // The booking's OpNr leads to its open item, which supplies the date, the
                    // amounts and the partner number.
                    var op = GetOP(mandant.OMandant, buchung.OpNr);
                    if (op != null)
                    {
                        var billerName = GetBillerName(mandant.OMandant, op.PkNr);
                        var currency = GetCurrency(mandant.OMandant, buchung.KontoNr);
                        var approval = new Approval
                        {
                            DocumentNr = _documentNr,
                            InvoiceDate = op.Datum,
                            InvoiceNr = op.OpNr,
                            Vendor = billerName,
                            Amount = op.BetragFaktura,
                            FwAmount = op.BetragFakturaFW,
                            Currency = currency,
                            LastUserChanged = buchung?.LastUserChanged ?? ""
                        };

                        buchung = null;
                        op = null;

                        return approval;
                    }

                    buchung = null;
                }
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                if (mandant is {LoggedIn: true})
                {
                    mandant.Logout();
                }
            }

            return null;
        }

        /// <summary>
        /// Main method for get an Approval from SAGE system
        /// </summary>
        public Approval GetApprovalFromOpNr(string opNr, PelriroBuchungType buchType)
        {
            var mandant = new MandantObj(_mandantPath, _passwd);
            try
            {
                // Errors from the login or the lookup are swallowed and give null, the same result
                // as an unknown open item.
                mandant.Login((short)buchType);

                return GetApprovalFromOpNrIntern(mandant, opNr);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                if (mandant is {LoggedIn: true})
                {
                    mandant.Logout();
                }
            }

            return null;
        }

        #endregion

        //definition of private funtions

        #region private functions

        /// <summary>
        /// Searches the document data within the mandant and returns an ErrorOutput to verify the account type
        /// </summary>
        private PelriroDocumentAccountState SearchDocumentAccountFromLogin(MandantObj mandant, short loginType)
        {
            Beleg doc = null;

            try
            {
                // The session stays logged in after this method, and the caller logs out.
                mandant.Login(loginType);
                doc = (Beleg)mandant.OMandant.NeuBeleg();
                doc.Lesen(_documentNr, mandant.OMandant);
                for (short i = 0; i < doc.AnzBuchungen(); i++)
                {
                    var buch = (Buchung)doc.Buchung(i);
                    if (buch != null)
                    {
                        // A booking matches when its Ursprung equals the login type minus one; for
                        // example, login type 2 accepts Ursprung 1. The returned state carries the
                        // login type as its Type.
                        if (buch.Ursprung == loginType -1)
                        {
                            buch = null;
                            return new PelriroDocumentAccountState { HasErrors = false, Type = (PelriroBuchungType) loginType };
                        }
                        buch = null;
                    }
                }

                return null;
            }
            catch (Exception)
            {
                // Errors pass unchanged to GetDocumentAccountState, which turns them into
                // HasErrors.
                throw;
            }
            finally
            {
                doc = null;
            }
        }

        /// <summary>
        /// Expects a logged-in mandant. It reads the open item by number and adds the biller name,
        /// the first booking and the currency. DocumentNr falls back to this object's voucher
        /// number when no first booking exists. It returns null for an unknown open item.
        /// </summary>
        private Approval GetApprovalFromOpNrIntern(MandantObj mandant, string opNr)
        {
            var op = GetOP(mandant.OMandant, opNr);
            if (op != null)
            {
                var billerName = GetBillerName(mandant.OMandant, op.PkNr);
                var buch = GetBuchungByOpNr(mandant.OMandant, op.OpNr);
                var currency = GetCurrency(mandant.OMandant, buch?.KontoNr);
                var approval = new Approval
                {
                    InvoiceDate = op.Datum,
                    InvoiceNr = op.OpNr,
                    Vendor = billerName,
                    Amount = op.BetragFaktura,
                    FwAmount = op.BetragFakturaFW,
                    Saldo = op.LzBetrag,
                    Currency = currency,
                    DocumentNr = buch?.BelegNr ?? _documentNr,
                    LastUserChanged = buch?.LastUserChanged ?? ""
                };

                buch = null;
                op = null;

                return approval;
            }

            return null;
        }

        /// <summary>
        /// Logs in by itself, so the caller passes a fresh MandantObj and handles the logout. Code
        /// comes from the booking and the other fields come from the open item.
        /// </summary>
        private InvoiceDocumentData Get(MandantObj mandant, short loginType)
        {
            mandant.Login(loginType);
            var buch = GetBuchung(mandant.OMandant, _documentNr);
            if (buch != null)
            {
                var op = GetOP(mandant.OMandant, buch.OpNr);
                if (op != null)
                {
                    var billerName = GetBillerName(mandant.OMandant, op.PkNr);
                    var currency = GetCurrency(mandant.OMandant, buch.KontoNr);
                    var data = new InvoiceDocumentData
                    {
                        DocumentNr = _documentNr,
                        InvoiceDate = op.Datum,
                        InvoiceNr = op.OpNr,
                        Vendor = billerName,
                        Amount = op.BetragFaktura,
                        FwAmount = op.BetragFakturaFW,
                        Code = buch.Code,
                        Currency = currency
                    };

                    buch = null;
                    op = null;
                    return data;
                }

                buch = null;
            }

            return null;
        }

        /// <summary>
        /// Reads the Fibu booking of the voucher directly. The vendor is the fixed FibuVendorText
        /// and the amounts are the booking's Betrag and BetragFW.
        /// </summary>
        private InvoiceDocumentData GetFibu(MandantObj mandant)
        {
            mandant.Login((short)PelriroBuchungType.Fibu);
            if (mandant == null || mandant.LoggedIn == false)
            {
                return null;
            }

            var buch = GetFibuBuchung(mandant.OMandant, _documentNr);
            if (buch != null)
            {
                var currency = GetCurrency(mandant.OMandant, buch.KontoNr);
                var data = new InvoiceDocumentData
                {
                    DocumentNr = _documentNr,
                    InvoiceDate = buch.Datum,
                    InvoiceNr = buch.OpNr,
                    Vendor = FibuVendorText,
                    Amount = buch.Betrag,
                    FwAmount = buch.BetragFW,
                    Code = buch.Code,
                    Currency = currency
                };

                buch = null;
                return data;
            }

            return null;
        }

        /// <summary>
        /// Returns the booking of the open item flagged IstErsteBOP. It returns null when no such
        /// booking is found or when a read throws.
        /// </summary>
        private Buchung GetBuchungByOpNr(OMandant mandant, string opNr)
        {
            try
            {
                var buch = (Buchung)mandant.NeuBuchung();
                buch.OpNr = opNr;
                buch.SetIndex(3);

                // LesenRel(0) reads the first record of this open item and LesenRel(3) the next
                // one; the OpNr test stops the loop once the index moves past this open item.
                for (var rel = buch.LesenRel(0); rel == 0 && buch.OpNr == opNr; rel = buch.LesenRel(3))
                {
                    if (buch.IstErsteBOP)
                    {
                        return buch;
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        #endregion
    }
}
