/*
 * Reads one voucher, identified by the document number given at construction, from the accounting
 * client opened through MandantObj. It turns the voucher's postings and open items into invoice
 * data or approval records, and it can also write that number into a posting's DocId. Each public
 * method builds its own MandantObj, logs in with a numeric login type, does its lookups through
 * helpers not defined in this class (GetBuchung, GetOP, GetBillerName, GetCurrency) and logs out
 * in a finally block. The private helpers expect a MandantObj that is already logged in, so they
 * may only run between Login and Logout. GetByPaymentRun wraps failures in a SageException, while
 * the other readers return a null, partial or error-flagged result instead of throwing.
 */
using fibusdk;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.Services;
using System;
using System.Collections.Generic;

namespace Welbevik.Archivar.Sage50
{
    public class InvoiceDocumentObj : PelriroObjBase
    {
        /// <summary>
        /// Voucher number (BelegNr) that every lookup uses. CheckAndSetDocIdIfNotExists does
        /// nothing when this is zero or below.
        /// </summary>
        private readonly int _documentNr;

        /// <summary>
        /// Only stores the settings. No login happens until a public method runs.
        /// </summary>
        public InvoiceDocumentObj(string mandantPath, int documentNr, string passwd = null) : base(mandantPath, passwd)
        {
            _documentNr = documentNr;
        }

        /// <summary>
        /// Fibu goes to GetFibu, which reads the posting alone. Any other type logs in with the
        /// enum's numeric value and reads the posting plus its open item. The result is null when
        /// nothing is found or when any step throws.
        /// </summary>
        public InvoiceDocumentData Get(SageBuchungType buchType)
        {
            MandantObj mandant = new MandantObj(_mandantPath, _passwd, true);
            try
            {
                if (buchType == SageBuchungType.Fibu)
                {
                    return GetFibu(mandant);
                }
                return Get(mandant, (short)buchType);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Logout runs only after a login that took effect, so a failed Login leaves
                // nothing to close.
                if (mandant != null && mandant.LoggedIn)
                {
                    mandant.Logout();
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the ledger that holds the voucher by trying login types 3, 2 and 1 in that order,
        /// each only when its flag (Kreditors, Debitors, Fibu) is set, and returns the first hit.
        /// Example: with Kreditors and Fibu set, a voucher whose postings have Ursprung 0 fails the
        /// type 3 test, which needs Ursprung 2. It is then found under type 1 and returned with
        /// Type cast from 1.
        /// </summary>
        public SageDocumentAccountState GetDocumentAccountState(ApprovalSageAccountsInfo approvalSageAccountsInfo)
        {
            MandantObj mandant = new MandantObj(_mandantPath, _passwd, true);
            SageDocumentAccountState ret = new SageDocumentAccountState();
            try
            {
                SageDocumentAccountState tmpState = null;
                if (approvalSageAccountsInfo.Kreditors)
                {
                    tmpState = SearchDocumentAccountFromLogin(mandant, 3);
                    if (tmpState != null)
                    {
                        return tmpState;
                    }
                }
                if (approvalSageAccountsInfo.Debitors)
                {
                    tmpState = SearchDocumentAccountFromLogin(mandant, 2);
                    if (tmpState != null)
                    {
                        return tmpState;
                    }
                }
                if (approvalSageAccountsInfo.Fibu)
                {
                    tmpState = SearchDocumentAccountFromLogin(mandant, 1);
                    if (tmpState != null)
                    {
                        return tmpState;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the search. The error is reported through the returned state,
                // whose Type is still set to None below.
                ret.hasErrors = true;
                ret.ErrorMessage = ex.Message;
            }
            finally
            {
                if (mandant != null && mandant.LoggedIn)
                {
                    mandant.Logout();
                }
            }
            // Reached when no enabled ledger has a matching posting, or after an error.
            ret.Type = SageBuchungType.None;
            return ret;
        }

        /// <summary>
        /// Tries login types 3, 2 and 1 in turn and writes the document number into the DocId of
        /// the first qualifying posting, then saves the voucher with Ersetzen. A posting qualifies
        /// when it is marked IstErsteBOP (under type 1 any posting counts) and its DocId differs
        /// from the number. The method returns right after the first save, so at most one posting
        /// is changed.
        /// </summary>
        public void CheckAndSetDocIdIfNotExists()
        {
            if (_documentNr <= 0)
            {
                return;
            }

            MandantObj mandant = new MandantObj(_mandantPath, _passwd, true);
            try
            {
                // The inner finally logs out after each attempt so that the next type starts with
                // a fresh Login. An exception under one type is swallowed and the loop moves on to
                // the next type.
                for (short bopType = 3; bopType > 0; bopType--)
                {
                    try
                    {
                        mandant.Login(bopType);
                        Beleg doc = (Beleg)mandant.OMandant.NeuBeleg();
                        doc.Lesen(_documentNr, mandant.OMandant);
                        if (doc == null)
                        {
                            continue;
                        }
                        for (short docIndex = 0; docIndex < doc.AnzBuchungen(); docIndex++)
                        {
                            Buchung posting = (Buchung)doc.Buchung(docIndex);
                            if (posting != null && (posting.IstErsteBOP || bopType == 1))
                            {
                                // Example: with document number 4711 and DocId "4710", DocId
                                // becomes "4711". A DocId that is already "4711" is left alone and
                                // the scan continues.
                                if (String.IsNullOrEmpty(posting.DocId) || posting.DocId != _documentNr.ToString())
                                {
                                    posting.DocId = _documentNr.ToString();
                                    // Stores the current OS user name as the last changer before
                                    // the voucher is written back.
                                    doc.LastUserChanged = Environment.UserName;
                                    doc.Ersetzen(mandant.OMandant);
                                    posting = null;
                                    doc = null;
                                    return;
                                }
                            }
                            posting = null;
                        }
                        doc = null;
                    }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {
                        if (mandant != null && mandant.LoggedIn)
                        {
                            mandant.Logout();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (mandant != null && mandant.LoggedIn)
                {
                    mandant.Logout();
                }
            }
        }

        /// <summary>
        /// Lists the open items of one payment run under login type 3. The method walks the
        /// open-item index forward and turns each record whose ZahlungslaufNr equals the run number
        /// into an Approval. Records of other runs are skipped, but the walk goes on until LesenRel
        /// returns something other than 0.
        /// </summary>
        public List<Approval> GetByPaymentRun(short paymentRunId)
        {
            MandantObj mandant = new MandantObj(_mandantPath, _passwd, true);
            try
            {
                List<Approval> ret = new List<Approval>();
                mandant.Login(3);
                OpSet set = (OpSet)mandant.OMandant.NeuOP();
                set.ZahlungslaufNr = paymentRunId;
                set.SetIndex(0);
                short? nextResult = set?.LesenRel(0);
                while (nextResult == 0)
                {
                    if (set != null && set.ZahlungslaufNr == paymentRunId)
                    {
                        string billerName = GetBillerName(mandant.OMandant, set.PkNr);
                        // Each item needs three lookups: the biller by PkNr, the first posting by
                        // OpNr, and the currency from that posting's account. DocumentNr becomes 0
                        // when no first posting exists.
                        Buchung buch = GetBuchungByOpNr(mandant.OMandant, set.OpNr);
                        string currency = GetCurrency(mandant.OMandant, buch?.KontoNr);
                        Approval approval = new Approval()
                        {
                            InvoiceDate = set.Datum,
                            InvoiceNr = set.OpNr,
                            Vendor = billerName,
                            Amount = set.BetragFaktura,
                            FwAmount = set.BetragFakturaFW,
                            Saldo = set.LzBetrag,
                            Currency = currency,
                            DocumentNr = buch?.BelegNr ?? 0,
                            LastUserChanged = buch?.LastUserChanged ?? ""
                        };
                        ret.Add(approval);
                        buch = null;
                    }
                    nextResult = set.LesenRel(3);
                }
                set = null;
                return ret;
            }
            catch (Exception exc)
            {
                // Any failure, including one from the per-item lookups, is rethrown with the
                // original as inner exception. The finally still logs out.
                throw new SageException("Es ist ein Fehler beim Laden der offenen Posten aufgetreten", exc);
            }
            finally
            {
                if (mandant != null && mandant.LoggedIn)
                {
                    mandant.Logout();
                }
            }
        }

        /// <summary>
        /// Refreshes each approval by its InvoiceNr under a single type 3 login. An approval whose
        /// open item is not found is kept as given, so on success the output keeps the input's
        /// order and count. An exception stops the loop and returns only the approvals handled so
        /// far, and a null list gives an empty result.
        /// </summary>
        public List<Approval> GetApprovalFromApprovalsOpNr(List<Approval> approvals)
        {
            MandantObj mandant = new MandantObj(_mandantPath, _passwd, true);
            List<Approval> ret = new List<Approval>();
            try
            {
                mandant.Login(3);
                foreach (Approval approval in approvals)
                {
                    Approval newApproval = GetApprovalFromOpNrIntern(mandant, approval.InvoiceNr);
                    if (newApproval != null)
                    {
                        ret.Add(newApproval);
                    }
                    else
                    {
                        ret.Add(approval);
                    }
                }

            }
            catch (Exception ex)
            {

            }
            finally
            {
                if (mandant != null && mandant.LoggedIn)
                {
                    mandant.Logout();
                }
            }
            return ret;
        }

        /// <summary>
        /// For Fibu, the approval is built from the posting alone. Otherwise it comes from the
        /// posting and the open item its OpNr names, with the vendor taken from the open item's
        /// PkNr and the currency from the posting's account. Unlike the open-item readers, this
        /// path leaves Saldo unset. The result is null when either record is missing or any step
        /// throws.
        /// </summary>
        public Approval GetApprovalFromBelegNr(SageBuchungType buchType)
        {
            MandantObj mandant = new MandantObj(_mandantPath, _passwd, true);
            try
            {
                mandant.Login((short)buchType);
                if (buchType == SageBuchungType.Fibu)
                {
                    return GetApprovalFromBelegNrForFibu(mandant.OMandant, _documentNr);
                }
                else
                {
                    Buchung buch = GetBuchung(mandant.OMandant, _documentNr);
                    if (buch != null)
                    {
                        OpSet set = GetOP(mandant.OMandant, buch.OpNr);
                        if (set != null)
                        {
                            string billerName = GetBillerName(mandant.OMandant, set.PkNr);
                            string currency = GetCurrency(mandant.OMandant, buch.KontoNr);
                            Approval ret = new Approval()
                            {
                                DocumentNr = _documentNr,
                                InvoiceDate = set.Datum,
                                InvoiceNr = set.OpNr,
                                Vendor = billerName,
                                Amount = set.BetragFaktura,
                                FwAmount = set.BetragFakturaFW,
                                Currency = currency,
                                LastUserChanged = buch?.LastUserChanged ?? ""
                            };
                            buch = null;
                            set = null;
                            return ret;
                        }
                        buch = null;
                    }
                }
            }
            catch (Exception ex)
            {

            }
            finally
            {
                if (mandant != null && mandant.LoggedIn)
                {
                    mandant.Logout();
                }
            }
            return null;
        }

        /// <summary>
        /// Does the same per-item step as GetApprovalFromApprovalsOpNr, but for one open item
        /// number and a caller-chosen login type. The result is null on a miss or an error.
        /// </summary>
        public Approval GetApprovalFromOpNr(string opNr, SageBuchungType buchType)
        {
            MandantObj mandant = new MandantObj(_mandantPath, _passwd, true);
            try
            {
                mandant.Login((short)buchType);
                return GetApprovalFromOpNrIntern(mandant, opNr);
            }
            catch (Exception ex)
            {

            }
            finally
            {
                if (mandant != null && mandant.LoggedIn)
                {
                    mandant.Logout();
                }
            }
            return null;
        }

        /// <summary>
        /// Logs in with loginType, reads the voucher and returns a state typed as loginType when
        /// any posting has Ursprung equal to loginType minus one (3→2, 2→1, 1→0). It returns null
        /// when no posting matches. Exceptions propagate to GetDocumentAccountState, which records
        /// them, and the login stays open for the caller's finally to close.
        /// </summary>
        private SageDocumentAccountState SearchDocumentAccountFromLogin(MandantObj mandant, short loginType)
        {
            Beleg doc = null;
            try
            {
                mandant.Login(loginType);
                doc = (Beleg)mandant.OMandant.NeuBeleg();
                doc.Lesen(_documentNr, mandant.OMandant);
                for (short i = 0; i < doc.AnzBuchungen(); i++)
                {
                    Buchung buch = (Buchung)doc.Buchung(i);
                    if (buch != null)
                    {
                        if (buch.Ursprung == (loginType - 1))
                        {
                            buch = null;
                            return new SageDocumentAccountState() { hasErrors = false, Type = (SageBuchungType)loginType };
                        }
                        buch = null;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                doc = null;
            }
        }

        /// <summary>
        /// Needs a logged-in mandant. Dates, amounts and LzBetrag (as Saldo) come from the open
        /// item, while currency, document number and last changer come from the item's first
        /// posting. With no such posting, the currency lookup gets a null account and DocumentNr
        /// falls back to _documentNr.
        /// </summary>
        private Approval GetApprovalFromOpNrIntern(MandantObj mandant, string opNr)
        {
            OpSet set = GetOP(mandant.OMandant, opNr);
            if (set != null)
            {
                string billerName = GetBillerName(mandant.OMandant, set.PkNr);
                Buchung buch = GetBuchungByOpNr(mandant.OMandant, set.OpNr);
                string currency = GetCurrency(mandant.OMandant, buch?.KontoNr);
                Approval ret = new Approval()
                {
                    InvoiceDate = set.Datum,
                    InvoiceNr = set.OpNr,
                    Vendor = billerName,
                    Amount = set.BetragFaktura,
                    FwAmount = set.BetragFakturaFW,
                    Saldo = set.LzBetrag,
                    Currency = currency,
                    DocumentNr = buch?.BelegNr ?? this._documentNr,
                    LastUserChanged = buch?.LastUserChanged ?? ""
                };
                buch = null;
                set = null;
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Looks up the posting by document number, then its open item through OpNr. The result is
        /// null unless both exist, and Code is taken from the posting.
        /// </summary>
        private InvoiceDocumentData Get(MandantObj mandant, short loginType)
        {
            mandant.Login(loginType);
            Buchung buch = GetBuchung(mandant.OMandant, _documentNr);
            if (buch != null)
            {
                OpSet set = GetOP(mandant.OMandant, buch.OpNr);
                if (set != null)
                {
                    string billerName = GetBillerName(mandant.OMandant, set.PkNr);
                    string currency = GetCurrency(mandant.OMandant, buch.KontoNr);
                    InvoiceDocumentData ret = new InvoiceDocumentData();
                    ret.DocumentNr = _documentNr;
                    ret.InvoiceDate = set.Datum;
                    ret.InvoiceNr = set.OpNr;
                    ret.Vendor = billerName;
                    ret.Amount = set.BetragFaktura;
                    ret.FwAmount = set.BetragFakturaFW;
                    ret.Code = buch.Code;
                    ret.Currency = currency;
                    buch = null;
                    set = null;
                    return ret;
                }
                buch = null;
                set = null;
            }
            return null;
        }

        /// <summary>
        /// No open item is read here: date, OpNr, amounts and Code all come from the posting, and
        /// Vendor is the fixed FibuVendorText.
        /// </summary>
        private InvoiceDocumentData GetFibu(MandantObj mandant)
        {
            mandant.Login(1);
            // Returns null when the login did not take effect.
            if (mandant == null || !mandant.LoggedIn)
            {
                return null;
            }
            Buchung buch = GetFibuBuchung(mandant.OMandant, _documentNr);
            if (buch != null)
            {
                string currency = GetCurrency(mandant.OMandant, buch.KontoNr);
                InvoiceDocumentData ret = new InvoiceDocumentData();
                ret.DocumentNr = _documentNr;
                ret.InvoiceDate = buch.Datum;
                ret.InvoiceNr = buch.OpNr;
                ret.Vendor = FibuVendorText;
                ret.Amount = buch.Betrag;
                ret.FwAmount = buch.BetragFW;
                ret.Code = buch.Code;
                ret.Currency = currency;
                buch = null;
                return ret;
            }
            return null;
        }


        /// <summary>
        /// Returns the posting of this open item that is flagged IstErsteBOP. The result is null
        /// when no posting has the flag or when the read throws.
        /// </summary>
        private Buchung GetBuchungByOpNr(OMandant mandant, string opNr)
        {
            try
            {
                Buchung buch = (Buchung)mandant.NeuBuchung();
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
            catch (Exception ex)
            {
            }
            return null;
        }
    }
}
