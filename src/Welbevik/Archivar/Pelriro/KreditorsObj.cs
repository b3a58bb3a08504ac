/*
 * Lists bookings whose voucher has no stored document yet, across the ledgers chosen by the
 * constructor flags. The overload that takes only includePaymentRuns calls the per-ledger overload
 * for Kreditors, Debitors and Fibu in turn, joins the lists and keeps one entry per DocumentNr.
 * The per-ledger overload logs in, walks booking index 5 record by record and builds a
 * PelriroBuchung for each match, reading the open item, biller and currency along the way.
 * AbortProcessing is checked between ledgers and before each record read, so a caller can stop the
 * scan.
 */
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Sage50;
using Welbevik.Archivar.Sage50.Auxiliary;
using fibusdk;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welbevik.Archivar.Pelriro
{
    public class KreditorsObj : PelriroObjBase
    {
        /// <summary>
        /// Each export flag below enables one ledger. _exportOthers also admits bookings with
        /// Ursprung 3.
        /// </summary>
        private readonly LogWriter _logWriter;
        private readonly PelriroFilingPath _filingPath;
        private readonly bool _exportKreditors;
        private readonly bool _exportDebitors;
        private readonly bool _exportFibus;
        private readonly bool _exportOthers;

        public KreditorsObj(string mandantPath, string passwd, PelriroFilingPath filingPath, 
            bool exportKreditors, bool exportDebitors, bool exportFibus, bool exportOthers, LogWriter logWriter) : base(mandantPath, passwd)
        {
            _filingPath = filingPath;
            _exportKreditors = exportKreditors;
            _exportDebitors = exportDebitors;
            _exportFibus = exportFibus;
            _exportOthers = exportOthers;
            _logWriter = logWriter;

            AbortProcessing = false;
        }



        #region public functions

        /// <summary>
        /// Set from outside to stop a scan. The combined overload then returns null, while a
        /// per-ledger scan that is already running stops reading and returns what it has collected
        /// so far.
        /// </summary>
        public bool AbortProcessing { get; set; }

        public List<PelriroBuchung> GetNotCompletedBuchungenWithoutDocument(bool includePaymentRuns)
        {
            var result = new List<PelriroBuchung>();
            if (AbortProcessing)            {  return null;  }

            if (_exportKreditors || _exportOthers)
            {
                var kreditorResult = 
                    GetNotCompletedBuchungenWithoutDocument((short)PelriroBuchungType.Kreditors, includePaymentRuns, _exportOthers && !_exportKreditors);
                // A null list from an aborted call is treated as empty.
                result = result.Concat(kreditorResult ?? new List<PelriroBuchung>()).ToList();
            }
            if (AbortProcessing) { return null; }
            if (_exportDebitors || _exportOthers)
            {
                var debitorResult = 
                    GetNotCompletedBuchungenWithoutDocument((short)PelriroBuchungType.Debitors, includePaymentRuns, _exportOthers && !_exportDebitors);
                result = result.Concat(debitorResult ?? new List<PelriroBuchung>()).ToList();
            }
            if (AbortProcessing) { return null; }
            if (_exportFibus || _exportOthers)
            {
                var fibuResult = 
                    GetNotCompletedBuchungenWithoutDocument((short) PelriroBuchungType.Fibu, includePaymentRuns, _exportOthers && !_exportFibus);
                result = result.Concat(fibuResult ?? new List<PelriroBuchung>()).ToList();
            }
            if (AbortProcessing) { return null; }

            // With others and a ledger type enabled, each such per-type call lists the same
            // voucher with Ursprung 3, so it is kept once.
            return result.DistinctBy(r => r.DocumentNr).ToList();
        }

        public List<PelriroBuchung> GetNotCompletedBuchungenWithoutDocument(short loginType, bool includePaymentRuns, bool onlyExportOthers)
        {
            var mandant = new MandantObj(_mandantPath, _passwd, false);
            var result = new List<PelriroBuchung>();
            Buchung buch = null;
            try
            {
                if (AbortProcessing)
                {
                    return null;
                }
                mandant.Login(loginType);

                // index #5 -> "KON>0; MER=' '; ART>0 ;AUFL<>'A';AN_name" EXCEPT ART==6
                buch = (Buchung)mandant.OMandant.NeuBuchung();
                buch.SetIndex(5);

                // Setting rel to -1 on abort ends the loop in the same way as a non-zero read
                // result.
                short? rel = AbortProcessing ? (short)-1 : buch?.LesenRel(0);
                while (rel == 0)
                {
                    
                    // Only bookings whose DocId parses to the same integer as BelegNr are
                    // considered, for example DocId "1234" on voucher 1234.
                    if (buch != null && !string.IsNullOrEmpty(buch.DocId) && int.TryParse(buch.DocId, out var intDocId) && intDocId == buch.BelegNr)
                    {
                        // Several bookings can share one voucher, and only the first one read is
                        // listed.
                        if (!result.Any(r => r.DocumentNr == buch.DocId))
                        {
                            // Ledger match: login type n accepts Ursprung n-1 (for example, 2
                            // accepts 1), plus Ursprung 3 when others are exported. With
                            // onlyExportOthers set, only Ursprung 3 passes.
                            if ((onlyExportOthers && buch.Ursprung == 3)
                            ||  (!onlyExportOthers && (buch.Ursprung == (loginType - 1) || (_exportOthers && buch.Ursprung == 3))))
                            {
                                if (!PelriroFilingHelper.IsFileStored(buch.DocId, _filingPath.MandantFilingPath, _filingPath.PrivateMandantFilingPath))
                                {
                                    // Zahlungslauf
                                    var op = GetOP(mandant.OMandant, buch.OpNr);
                                    var zahlungslaufNr = op?.ZahlungslaufNr;
                                    // A booking counts as a payment run when its open item has a
                                    // run number above 0, or when the booking text contains
                                    // "zahlungslauf" in any letter case.
                                    var isZahlungslauf = (zahlungslaufNr > 0)
                                        || (!string.IsNullOrEmpty(buch.Text) && (buch.Text.ToLower().Contains("zahlungslauf")));
                                    // The next record must be read before continue, because
                                    // continue skips the read at the end of the loop and the same
                                    // record would be processed again.
                                    if (!includePaymentRuns & isZahlungslauf)
                                    {
                                        rel = buch.LesenRel(3);
                                        continue;
                                    }

                                    // Sage betrag prüfen (individuell so wie bei SAGE)
                                    var betrag = (op != null && op.BetragFaktura != 0) ? op.BetragFaktura : buch.Betrag;
                                    // Sage betragFW prüfen (individuell so wie bei SAGE)
                                    var betragFw = (op != null && op.BetragFakturaFW != 0) ? op.BetragFakturaFW : buch.BetragFW;
                                    // The partner number comes from the open item when there is
                                    // one, and otherwise from the booking.
                                    var pk = (op == null) ? (buch.PkNr) : op.PkNr;
                                    op = null;
                                    var name = GetBillerName(mandant.OMandant, pk);
                                    // For payment runs, or when no biller name is found, the
                                    // booking text is shown as the vendor.
                                    if (string.IsNullOrEmpty(name) | isZahlungslauf)
                                    {
                                        name = buch.Text;
                                    }

                                    var invoiceCurrency = GetCurrency(mandant.OMandant, buch.KontoNr);
                                    // Amount uses the foreign-currency value when it is non-zero
                                    // and otherwise the base amount. Type reverses the ledger
                                    // mapping as Ursprung plus one.
                                    var res = new PelriroBuchung
                                    {
                                        DocumentNr = buch.DocId,
                                        InvoiceDate = buch?.Datum,
                                        InvoiceNr = buch?.OpNr,
                                        Vendor = name,
                                        Amount = betragFw != decimal.Zero ? betragFw : betrag,
                                        Currency = invoiceCurrency,
                                        Type = (PelriroBuchungType)(buch.Ursprung + 1)
                                    };
                                    result.Add(res);
                                }
                            }
                        }
                    }
                    rel = AbortProcessing ? (short)-1 : buch.LesenRel(3);
                };

            }
            catch (Exception ex)
            {
                // Logs the original exception, then throws a PelriroException with a fixed message
                // and no inner exception.
                _logWriter?.LogException(ex, "KreditorsObj.GetNotCompletedKreditorsWithoutDocument() -> Fehler!");
                throw new PelriroException("Fehler bei Zugriff auf Infoniqa-Daten!");
            }
            finally
            {
                if (mandant is { LoggedIn: true })
                {
                    mandant.Logout();
                }
                buch = null;
            }

            return result;
        }
       
        #endregion
    }
}
