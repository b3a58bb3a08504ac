/*
 * Collects postings whose DocId holds a document number but whose file is not yet stored under the
 * filing paths. The combined overload calls the per-ledger overload for login types 3, 2 and 1 as
 * the export flags allow, concatenates the results and drops duplicate document numbers.
 * AbortProcessing can be set by any caller during a run. It is checked between ledgers and after
 * each record: the combined call then returns null, and a running scan stops. Each per-ledger call
 * opens and closes its own login.
 */
using fibusdk;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Sage50.Auxiliary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Welbevik.Archivar.Sage50
{
    public class KreditorsObj : PelriroObjBase
    {
        private readonly LogWriter _logWriter;
        private readonly SageFilingPath _filingPath;
        /// <summary>
        /// These export flags are fixed at construction. _exportOthers additionally admits postings
        /// with Ursprung 3 into a ledger scan.
        /// </summary>
        private readonly bool _exportKreditors;
        private readonly bool _exportDebitors;
        private readonly bool _exportFibus;
        private readonly bool _exportOthers;


        public KreditorsObj(string mandantPath, string passwd, SageFilingPath filingPath, bool exportKreditors, bool exportDebitors, bool exportFibus, bool exportOthers, LogWriter logWriter) : base(mandantPath, passwd)
        {
            _filingPath = filingPath;
            _exportKreditors = exportKreditors;
            _exportDebitors = exportDebitors;
            _exportFibus = exportFibus;
            _exportOthers = exportOthers;
            _logWriter = logWriter;
            AbortProcessing = false;
        }

        /// <summary>
        /// Only the constructor resets this to false. While it is set, every later call returns
        /// null.
        /// </summary>
        public bool AbortProcessing { get; set; }

        /// <summary>
        /// A ledger is scanned when its own flag or _exportOthers is set. The third argument is
        /// true only when others are on and that ledger's own flag is off, so that scan keeps just
        /// Ursprung 3 postings. Example: with Debitors false and Others true, type 2 is scanned
        /// with onlyExportOthers true.
        /// </summary>
        public List<SageBuchung> GetNotCompletedBuchungenWithoutDocument(bool includePaymentRuns)
        {
            List<SageBuchung> ret = new List<SageBuchung>();
            if (AbortProcessing)
            {
                return null;
            }

            if (_exportKreditors || _exportOthers)
            {
                List<SageBuchung> kreditors = GetNotCompletedBuchungenWithoutDocument(3, includePaymentRuns, _exportOthers && !_exportKreditors);
                ret = ret.Concat(kreditors ?? new List<SageBuchung>()).ToList();
            }
            if (AbortProcessing)
            {
                return null;
            }
            if (_exportDebitors || _exportOthers)
            {
                List<SageBuchung> debitors = GetNotCompletedBuchungenWithoutDocument(2, includePaymentRuns, _exportOthers && !_exportDebitors);
                ret = ret.Concat(debitors ?? new List<SageBuchung>()).ToList();
            }
            if (AbortProcessing)
            {
                return null;
            }
            if (_exportFibus || _exportOthers)
            {
                List<SageBuchung> fibus = GetNotCompletedBuchungenWithoutDocument(1, includePaymentRuns, _exportOthers && !_exportFibus);
                ret = ret.Concat(fibus ?? new List<SageBuchung>()).ToList();
            }
            if (AbortProcessing)
            {
                return null;
            }
            // With others and a ledger type enabled, each such per-type call lists the same
            // voucher with Ursprung 3, so it is kept once.
            return ret.DistinctBy(r => r.DocumentNr).ToList();
        }

        /// <summary>
        /// Walks the ledger's postings through index 5 and keeps one entry per DocId. A posting is
        /// kept when its DocId parses to an integer equal to BelegNr, its Ursprung fits, and no
        /// file for that DocId is stored. Example: loginType 3 keeps Ursprung 2 (and Ursprung 3
        /// when _exportOthers is set), and the entry's Type is Ursprung + 1.
        /// </summary>
        public List<SageBuchung> GetNotCompletedBuchungenWithoutDocument(short loginType, bool includePaymentRuns, bool onlyExportOthers)
        {
            MandantObj mandant = new MandantObj(_mandantPath, _passwd, false);
            List<SageBuchung> kreditors = new List<SageBuchung>();
            Buchung buch = null;
            try
            {
                if (AbortProcessing)
                {
                    return null;
                }
                mandant.Login(loginType);
                buch = (Buchung)mandant.OMandant.NeuBuchung();
                buch.SetIndex(5);
                short? nextResult = buch?.LesenRel(0);
                while (AbortProcessing == false && nextResult == 0)
                {
                    if (!String.IsNullOrEmpty(buch.DocId) && int.TryParse(buch.DocId, out int docId))
                    {
                        if (buch.BelegNr == docId)
                        {
                            // Skips a DocId already collected in this scan. The check is a linear
                            // search over the list.
                            if (!kreditors.Any((r) => r.DocumentNr == buch.DocId))
                            {
                                if ((onlyExportOthers && buch.Ursprung == 3) || (!onlyExportOthers && (buch.Ursprung == (loginType - 1) || _exportOthers && buch.Ursprung == 3)))
                                {
                                    if (!SageFilingHelper.IsFileStored(buch.DocId, _filingPath.MandantFilingPath, _filingPath.PrivateMandantFilingPath))
                                    {
                                        OpSet op = GetOP(mandant.OMandant, buch.OpNr);
                                        int? zahlungslaufNr = (op?.ZahlungslaufNr) > 0 ? op?.ZahlungslaufNr : 0;
                                        // A posting counts as a payment run when its open item has
                                        // a positive ZahlungslaufNr or its text contains
                                        // "zahlungslauf" in any letter case. Without
                                        // includePaymentRuns, such postings are skipped.
                                        bool isZahlungslauf = ((zahlungslaufNr ?? 0) > 0) || !String.IsNullOrEmpty(buch?.Text) && ((buch?.Text.ToLower()?.Contains("zahlungslauf") ?? false));
                                        if (!includePaymentRuns && (isZahlungslauf))
                                        {
                                            nextResult = buch.LesenRel(3);
                                            continue;
                                        }
                                        // The open item's invoice totals are used when positive,
                                        // otherwise the posting's amounts. Amount then takes the
                                        // foreign-currency value when positive, else the local
                                        // one. Example: BetragFaktura 0, Betrag 120 and BetragFW 0
                                        // give Amount 120.
                                        decimal betragFakt = op?.BetragFaktura > 0 ? (op?.BetragFaktura ?? 0) : (buch?.Betrag ?? 0);
                                        decimal betragFaktFW = op?.BetragFakturaFW > 0 ? (op?.BetragFakturaFW ?? 0) : (buch?.BetragFW ?? 0);
                                        // The biller number comes from the open item, else from
                                        // the posting. The posting text replaces the biller name
                                        // when no name is found or for payment-run postings.
                                        int? pkNr = op?.PkNr ?? buch?.PkNr;
                                        op = null;
                                        string billerName = GetBillerName(mandant.OMandant, pkNr ?? 0);
                                        if (string.IsNullOrEmpty(billerName) || isZahlungslauf)
                                        {
                                            billerName = buch?.Text;
                                        }
                                        string currency = GetCurrency(mandant.OMandant, buch?.KontoNr);
                                        SageBuchung kreditor = new SageBuchung()
                                        {
                                            DocumentNr = buch.DocId,
                                            InvoiceNr = buch?.OpNr,
                                            Vendor = billerName,
                                            InvoiceDate = buch?.Datum,
                                            Amount = betragFaktFW > 0 ? betragFaktFW : betragFakt,
                                            Currency = currency,
                                            Type = (SageBuchungType)(buch.Ursprung + 1)
                                        };
                                        kreditors.Add(kreditor);
                                    }
                                }
                            }
                        }
                    }
                    if (AbortProcessing)
                    {
                        nextResult = -1;
                    }
                    else
                    {
                        nextResult = buch.LesenRel(3);
                    }
                }
                return kreditors;
            }
            catch (Exception ex)
            {
                // The original exception is logged only here. The thrown SageException carries
                // just a fixed message.
                _logWriter?.LogException(ex, "KreditorsObj.GetNotCompletedKreditorsWithoutDocument() -> Fehler!");
                throw new SageException("Fehler bei Zugriff auf Infoniqa-Daten!");
            }
            finally
            {
                if (mandant != null && mandant.LoggedIn)
                {
                    mandant.Logout();
                }
                buch = null;
            }
        }
    }
}
