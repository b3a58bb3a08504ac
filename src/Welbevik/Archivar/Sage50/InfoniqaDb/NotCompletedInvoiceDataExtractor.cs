/*
 * Lists accounting entries from a Sage 50 database whose document number has no file in the filing
 * folders yet. Document numbers are first read from the file names in the effective filing path
 * and the optional private path. One query per selected module then runs concurrently, and each
 * query excludes those numbers. The merged rows are optionally stripped of payment runs and given
 * a vendor text and an amount, and a document number is kept only the first time it appears.
 * Setting AbortProcessing from outside makes the main loop return null, and a failing module query
 * is logged and contributes an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;

using Dapper;

using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Sage50.Auxiliary;

namespace Welbevik.Archivar.Sage50.InfoniqaDb
{
    public class NotCompletedInvoiceDataExtractor : InfoniqaSqlBase
    {
        readonly MandantSettings _mandantSettings;
        readonly LogWriter _logWriter;

        public NotCompletedInvoiceDataExtractor(MandantSettings mandantSettings, LogWriter logWriter)
            : base(mandantSettings.SqlConnectionString, mandantSettings.SqlDbName)
        {
            _mandantSettings = mandantSettings;
            AbortProcessing = false;
            _logWriter = logWriter;
        }

        /// <summary>
        /// Checked before each module query is queued and before and after each result row. Queries
        /// already started still run to completion, because Task.WhenAll waits for them.
        /// </summary>
        public bool AbortProcessing { get; set; }

        /// <summary>
        /// Sucht nach nicht archivierten Buchungssätzen
        /// </summary>
        /// <param name="exportKreditors">Kreditormodul durchsuchen</param>
        /// <param name="exportDebitors">Debitormodul durchsuchen</param>
        /// <param name="exportFibus">Hauptbuch durchsuchen</param>
        /// <returns>Nicht archivierte Belege</returns>
        public async Task<List<SageBuchung>> GetNotCompletedBuchungenWithoutDocumentAsync(bool exportKreditors, bool exportDebitors, bool exportFibus, bool exportOthers, bool includePaymentRuns)
        {
            try
            {
                // Read once and shared by all module queries. An IO error here is not caught
                // locally and reaches the caller.
                var docIds = GetExistingDocumentList();

                var resultList = new List<InfoniqaNotCompletedBuchung>();
                var tasks = new List<Task<List<InfoniqaNotCompletedBuchung>>>();

                // Each call starts its query on its own connection right away, so the selected
                // modules run concurrently. exportOthers maps to the Anlagen module.
                if (exportKreditors && !AbortProcessing) tasks.Add(GetNotCompletedBuchungenWithoutDocumentByTypeAsync(docIds, SageBuchungType.Kreditoren));
                if (exportDebitors && !AbortProcessing) tasks.Add(GetNotCompletedBuchungenWithoutDocumentByTypeAsync(docIds, SageBuchungType.Debitoren));
                if (exportFibus && !AbortProcessing) tasks.Add(GetNotCompletedBuchungenWithoutDocumentByTypeAsync(docIds, SageBuchungType.Fibu));
                if (exportOthers && !AbortProcessing) tasks.Add(GetNotCompletedBuchungenWithoutDocumentByTypeAsync(docIds, SageBuchungType.Anlagen));

                // After WhenAll, reading Result does not block. Rows are merged in queue order
                // (Kreditoren, Debitoren, Fibu, Anlagen), which decides which row wins the
                // duplicate check below.
                await Task.WhenAll(tasks);
                tasks.ForEach(t => resultList.AddRange(t.Result));

                var buchungen = new List<SageBuchung>();

                foreach (var item in resultList)
                {
                    if (AbortProcessing) return null;

                    // A row counts as a payment run if its run number is positive or its text
                    // contains the word case-insensitively. For example, the text "Zahlungslauf
                    // 12" marks a payment run even when the run number is 0.
                    var paymentRun = item.ZahlungslaufNr > 0 || (!string.IsNullOrEmpty(item.BuchungText) && item.BuchungText.ToLower().Contains("zahlungslauf"));

                    if (!includePaymentRuns && paymentRun) continue;

                    var invoiceVendor = item.Vendor;
                    // Falls back to the booking text for payment runs or when no vendor name was
                    // found. The Fibu query never selects Vendor, so Fibu rows always fall back.
                    if (string.IsNullOrEmpty(invoiceVendor) || paymentRun) invoiceVendor = item.BuchungText;

                    // Keyed on the document number as a string, so the first row for a number wins
                    // and later ones are dropped.
                    if (!buchungen.Any(r => r.DocumentNr == item.DocumentNr.ToString()))
                    {
                        // A positive foreign-currency amount is preferred, otherwise the base
                        // amount or 0. For example, FwAmount 120.50 with Amount 110 gives 120.50,
                        // while FwAmount 0 or null gives 110.
                        buchungen.Add(new SageBuchung
                        {
                            DocumentNr = item.DocumentNr.ToString(),
                            InvoiceDate = item.InvoiceDate?.ToLocalTime(),
                            InvoiceNr = item.InvoiceNr,
                            Vendor = invoiceVendor,
                            Amount = item.FwAmount > 0 ? item.FwAmount.Value : item.Amount.GetValueOrDefault(),
                            Currency = GetCurrency(item.Currency),
                            Type = item.Type,
                        });
                    }

                    if (AbortProcessing) return null;
                }
                return buchungen;
            }
            catch (Exception)
            {
                // Rethrows unchanged, keeping the original stack trace.
                throw;
            }
        }

        async Task<List<InfoniqaNotCompletedBuchung>> GetNotCompletedBuchungenWithoutDocumentByTypeAsync(int[] docIdsToIgnore, SageBuchungType buchType)
        {
            var returnValue = new List<InfoniqaNotCompletedBuchung>();
            try
            {
                using (var con = await GetConnectionAsync())
                {
                    if (buchType == SageBuchungType.Fibu)
                    {
                        // Fibu has no open-item join, so the amounts come from the booking row and
                        // no vendor or run number is selected.
                        var resultList = await con.QueryWithSafeDocIdsParameter<InfoniqaNotCompletedBuchung>(
                            @"SELECT b.beleg as DocumentNr, b.OpId as InvoiceNr, b.date as InvoiceDate, b.amount as Amount, b.fwamount FwAmount, ko.m_CurId as Currency, b.text as BuchungText, b.origin as Origin, [index] as [Index], buchtype as [Typ]
                            FROM dbo.Buchung b 
                            LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto 
                            WHERE beleg NOT IN @docIds AND origin=0 AND b.DocId <> '' AND LTRIM(STR(b.beleg,10)) = b.DocId", docIdsToIgnore);

                        //Es kann sein, dass in einem Beleg mehrere Positionen sind (Mehrwertsteuer). Wir nehmen zuerst Positionen bei denen der eingegebene Betrag ist, und dann Positionen bei denen das Konto eingegeben ist
                        foreach (var docId in resultList.Select(b => b.DocumentNr).Distinct())
                        {
                            var items = resultList.Where(b => b.DocumentNr == docId); //Alle Positionen im Beleg holen
                            if (items != null && items.Any())
                            {
                                InfoniqaNotCompletedBuchung valueToAdd = null;
                                // Rows are chosen by priority: Index 1 with Typ 0, then any Typ 0
                                // row, then the first row. For example, rows (Index 2, Typ 0) and
                                // (Index 1, Typ 1) yield the Index 2 row.
                                if (items.Any(i => i.Index == 1 && i.Typ == 0)) valueToAdd = items.FirstOrDefault(i => i.Index == 1 && i.Typ == 0); //wenn Typ = 0 ein Betrag eingegeben wurde
                                else if (items.Any(i => i.Typ == 0)) valueToAdd = items.FirstOrDefault(i => i.Typ == 0);
                                else valueToAdd = items.FirstOrDefault();

                                if(valueToAdd != null) returnValue.Add(valueToAdd);
                            }
                        }
                        return returnValue;
                    }
                    else if (buchType == SageBuchungType.Debitoren)
                    {
                        // Amounts and the run number come from the debtor open item, and the
                        // vendor is the account's second name when it is non-empty, otherwise its
                        // first name.
                        var resultList = await con.QueryWithSafeDocIdsParameter<InfoniqaNotCompletedBuchung>(
                            @"SELECT b.beleg as DocumentNr, b.OpId as InvoiceNr, b.date as InvoiceDate, op.m_Betrag as Amount, op.m_BetragFW as FwAmount, ko.m_CurId as Currency, b.text as BuchungText, op.m_LaufNr as ZahlungslaufNr, b.origin as Origin, CASE WHEN pk.m_Bezeichnung2 <> '' THEN pk.m_Bezeichnung2 ELSE pk.m_Bezeichnung END as Vendor 
                            FROM dbo.Buchung b
                            LEFT JOIN dbo.OffenerPostenDebi op ON op.m_OpId = b.OpId
                            LEFT JOIN dbo.PersonenkontoDebi pk ON pk.m_PkKey = op.m_PkKey
                            LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto
                            WHERE b.beleg NOT IN @docIds AND b.origin=1 AND b.OpId <> '' AND b.DocId <> '' AND LTRIM(STR(b.beleg,10)) = b.DocId", docIdsToIgnore);

                        return resultList.ToList();
                    }
                    else if (buchType == SageBuchungType.Kreditoren)
                    {
                        // Same shape as the debtor query, but uses the creditor open-item and
                        // account tables with origin 2.
                        var resultList = await con.QueryWithSafeDocIdsParameter<InfoniqaNotCompletedBuchung>(
                            @"SELECT b.beleg as DocumentNr, b.OpId as InvoiceNr, b.date as InvoiceDate, op.m_Betrag as Amount, op.m_BetragFW as FwAmount, ko.m_CurId as Currency, b.text as BuchungText, op.m_LaufNr as ZahlungslaufNr, b.origin as Origin, CASE WHEN pk.m_Bezeichnung2 <> '' THEN pk.m_Bezeichnung2 ELSE pk.m_Bezeichnung END as Vendor
                            FROM dbo.Buchung b
                            lEFT JOIN dbo.OffenerPostenKredi op ON op.m_OpId = b.OpId
                            LEFT JOIN dbo.PersonenkontoKredi pk ON pk.m_PkKey = op.m_PkKey
                            LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto
                            WHERE b.beleg NOT IN @docIds AND b.origin = 2 AND b.OpId <> '' AND b.DocId <> '' AND LTRIM(STR(b.beleg,10)) = b.DocId", docIdsToIgnore);

                        return resultList.ToList();
                    }
                    else if (buchType == SageBuchungType.Anlagen)
                    {
                        // Anlagen rows use the creditor open-item and account tables as well,
                        // filtered by origin 3.
                        var resultList = await con.QueryWithSafeDocIdsParameter<InfoniqaNotCompletedBuchung>(
                            @"SELECT b.beleg as DocumentNr, b.OpId as InvoiceNr, b.date as InvoiceDate, op.m_Betrag as Amount, op.m_BetragFW as FwAmount, ko.m_CurId as Currency, b.text as BuchungText, op.m_LaufNr as ZahlungslaufNr, b.origin as Origin, CASE WHEN pk.m_Bezeichnung2 <> '' THEN pk.m_Bezeichnung2 ELSE pk.m_Bezeichnung END as Vendor
                            FROM dbo.Buchung b
                            lEFT JOIN dbo.OffenerPostenKredi op ON op.m_OpId = b.OpId
                            LEFT JOIN dbo.PersonenkontoKredi pk ON pk.m_PkKey = op.m_PkKey
                            LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto
                            WHERE b.beleg NOT IN @docIds AND b.origin = 3 AND b.OpId <> '' AND b.DocId <> '' AND LTRIM(STR(b.beleg,10)) = b.DocId", docIdsToIgnore);

                        // Unlike the other branches, the result is assigned and returned through
                        // the final return.
                        returnValue = resultList.ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so the caller receives whatever
                // returnValue holds, normally an empty list, and the other modules are unaffected.
                _logWriter.LogException(ex, "Fehler bei NotCompletedInvoiceDataExtractor.GetNotCompletedBuchungenWithoutDocumentByTypeAsync()");
            }
            return returnValue;
        }

        #region Hilfsfunktionen
        //Liste der Belegnummern aus existierenden Dateinamen holen
        int[] GetExistingDocumentList()
        {
            // Only top-level files are read, and a missing folder throws.
            var files = Directory.GetFiles(_mandantSettings.EffectiveFilingPath);

            var fileNames = new List<string>();

            if (files.Any()) fileNames.AddRange(files.Select(f => Path.GetFileNameWithoutExtension(f)));

            if (!string.IsNullOrWhiteSpace(_mandantSettings.PrivateDocumentPath))
            {
                files = Directory.GetFiles(_mandantSettings.PrivateDocumentPath);
                // Names already taken from the filing path are skipped. Any remaining duplicates
                // are also removed by Distinct below.
                if (files.Any()) fileNames.AddRange(files.Select(f => Path.GetFileNameWithoutExtension(f)).Where(p => !fileNames.Any(r => r == p)));
            }

            // Only names that parse completely as a positive integer count. For example, "12345"
            // gives 12345, while "12345_a" and "0" are dropped.
            var numberCheckedList = fileNames.Select(i =>
            {
                if (int.TryParse(i, out var docId)) return docId;
                return 0;
            }).Where(i => i > 0).Distinct() ;

            return numberCheckedList.ToArray();
        }
        #endregion
    }
}
