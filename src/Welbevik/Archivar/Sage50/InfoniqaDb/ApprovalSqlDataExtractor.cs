/*
 * Reads approval records (document number, invoice number and date, amounts, currency, vendor,
 * last user) from the accounting SQL database through Dapper. Records can be looked up by a list
 * of document numbers, by payment run, by open-item number or by a single document. Creditor and
 * debitor rows come from bookings joined to their open-item and account tables. General-ledger
 * bookings have no open item, so each document is reduced to its lowest-index booking with a fixed
 * vendor text. Every query opens its own connection from the base class, disposes it before
 * returning and lets exceptions propagate unchanged.
 */
using Dapper;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern.Webservice;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Sage50.InfoniqaDb
{
    /// <summary>
    /// Builds on InfoniqaSqlBase for GetConnectionAsync, GetCurrency and FibuVendorText and holds
    /// no instance state of its own, so one instance can serve consecutive lookups.
    /// </summary>
    public class ApprovalSqlDataExtractor : InfoniqaSqlBase
    {
        #region Constants
        /// <summary>
        /// Above this count of distinct ids, the lookup switches from an IN list to a min/max range
        /// query, so that query always has exactly two parameters; 1500 ids still use the IN list,
        /// 1501 use the range.
        /// </summary>
        private const int SQL_MAXIMUM_DOC_IDS_COUNT = 1500;

        /// <summary>
        /// Creditor query. Its text ends in "AND ", so one of the WHERE additions below must be
        /// appended before it runs. The inner join drops bookings whose OpId has no creditor open
        /// item. Vendor is the second name when it is non-empty and otherwise the first name; a
        /// NULL second name makes the comparison unknown, so the first name is used then too.
        /// </summary>
        private const string SQL_QUERY_KREDITORS_FROM_DOCUMENTNR_LIST =
            "SELECT b.beleg as DocumentNr, b.lastuserchanged as LastUserChanged, " +
            "op.m_OpId as InvoiceNr, op.m_OpDatum as InvoiceDate, op.m_Betrag as Amount, " +
            "op.m_BetragFW as FwAmount, ko.m_CurId as Currency, " +
            "CASE WHEN pk.m_Bezeichnung2 <> '' THEN pk.m_Bezeichnung2 ELSE pk.m_Bezeichnung END as Vendor " +
            "FROM dbo.Buchung b " +
            "INNER JOIN dbo.OffenerPostenKredi op ON op.m_OpId = b.OpId " +
            "LEFT JOIN dbo.PersonenkontoKredi pk ON pk.m_PkKey = op.m_PkKey " +
            "LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto " +
            "WHERE b.origin=2 AND " +
            "b.OpId <> '' AND ";

        /// <summary>
        /// Same shape as the creditor query, but it uses the debitor open-item and person-account
        /// tables and filters on origin=1 instead of origin=2.
        /// </summary>
        private const string SQL_QUERY_DEBITORS_FROM_DOCUMENTNR_LIST =
            "SELECT b.beleg as DocumentNr, b.lastuserchanged as LastUserChanged, " +
            "op.m_OpId as InvoiceNr, op.m_OpDatum as InvoiceDate, op.m_Betrag as Amount, " +
            "op.m_BetragFW as FwAmount, ko.m_CurId as Currency, " +
            "CASE WHEN pk.m_Bezeichnung2 <> '' THEN pk.m_Bezeichnung2 ELSE pk.m_Bezeichnung END as Vendor " +
            "FROM dbo.Buchung b " +
            "INNER JOIN dbo.OffenerPostenDebi op ON op.m_OpId = b.OpId " +
            "LEFT JOIN dbo.PersonenkontoDebi pk ON pk.m_PkKey = op.m_PkKey " +
            "LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto " +
            "WHERE b.origin=1 AND " +
            "b.OpId <> '' AND ";

        /// <summary>
        /// General-ledger query with no open-item join, so InvoiceNr is the booking's own OpId and
        /// no Vendor column is read. Index and Typ are selected so that one booking per document
        /// can be chosen later.
        /// </summary>
        private const string SQL_QUERY_FIBU_FROM_DOCUMENTNR_LIST =
            "SELECT b.beleg as DocumentNr, b.lastuserchanged as LastUserChanged, " +
            "b.OpId as InvoiceNr, b.date as InvoiceDate, b.amount as Amount, " +
            "b.fwamount as FwAmount, ko.m_CurId as Currency, b.[index] as [Index], b.buchtype as [Typ] " +
            "FROM dbo.Buchung b " +
            "LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto " +
            "WHERE b.origin=0 AND " +
            "b.fhaben=1 AND ";

        /// <summary>
        /// Exact-match filter, used for up to SQL_MAXIMUM_DOC_IDS_COUNT ids and bound through
        /// QueryWithSafeDocIdsParameter.
        /// </summary>
        private const string SQL_QUERY_NORMAL_WHEREADDITION = "b.beleg IN @docIds";
        /// <summary>
        /// Range filter for larger sets. It returns every document between the smallest and largest
        /// id, so the callers filter the rows back down to the requested ids in memory.
        /// </summary>
        private const string SQL_QUERY_OPTIMIZED_WHEREADDITION = "b.beleg >= @minDocId AND b.beleg <= @maxDocId";

        #endregion

        #region Public Methods
        /// <summary>
        /// Both constructors only forward their arguments to the base class.
        /// </summary>
        public ApprovalSqlDataExtractor(string mandantPath) : base(mandantPath)
        {
        }

        public ApprovalSqlDataExtractor(string connectionString, string db) : base(connectionString, db)
        {

        }

        /// <summary>
        /// Duplicates are removed first, so an id asked for twice is queried once: [7, 7, 12]
        /// becomes [7, 12] and, with 2 ids, takes the IN-list path. An empty array also takes the
        /// IN-list path, never the range path whose Max and Min would throw on it.
        /// </summary>
        public async Task<List<Approval>> GetApprovalsFromDocumentNrListAsync(int[] docIds)
        {
            docIds = docIds.Distinct().ToArray();
            List<Approval> returnValue = new List<Approval>();
            if (docIds.Length > SQL_MAXIMUM_DOC_IDS_COUNT)
            {
                returnValue = await GetApprovalsFromDocumentNrListOptimizedForLargeQueryInternAsync(docIds);
            }
            else
            {
                returnValue = await GetApprovalsFromDocumentNrListInternAsync(docIds);
            }
            // This post-processing covers both paths, including the general-ledger approvals from
            // AddFibuBuchungen, which carry the raw currency and date until here.
            returnValue.ForEach(i =>
            {
                i.InvoiceDate = i.InvoiceDate.ToLocalTime();
                i.Currency = GetCurrency(i.Currency);
            });
            return returnValue;
        }

        /// <summary>
        /// Runs three queries on one connection (creditor, then debitor, then general ledger) and
        /// appends their results. Rows are concatenated without removing overlaps, so a document
        /// that joins to several bookings or open items yields several approvals.
        /// </summary>
        private async Task<List<Approval>> GetApprovalsFromDocumentNrListInternAsync(int[] docIds)
        {
            try
            {
                using (var con = await GetConnectionAsync())
                {
                    var result = await con.QueryWithSafeDocIdsParameter<Approval>(
                    SQL_QUERY_KREDITORS_FROM_DOCUMENTNR_LIST +
                    SQL_QUERY_NORMAL_WHEREADDITION,
                    docIds);
                    List<Approval> returnValue = result.ToList();

                    result = await con.QueryWithSafeDocIdsParameter<Approval>(
                        SQL_QUERY_DEBITORS_FROM_DOCUMENTNR_LIST +
                        SQL_QUERY_NORMAL_WHEREADDITION,
                        docIds);
                    returnValue = returnValue.Concat(result).ToList();

                    var fibu = await con.QueryWithSafeDocIdsParameter<InfoniqaBuchung>(
                        SQL_QUERY_FIBU_FROM_DOCUMENTNR_LIST +
                        SQL_QUERY_NORMAL_WHEREADDITION,
                        docIds);
                    // General-ledger bookings are not added row by row; AddFibuBuchungen turns
                    // each distinct document number into a single approval.
                    AddFibuBuchungen(fibu.Select(b => b.DocumentNr).Distinct(), fibu, returnValue);

                    return returnValue;
                }
            }
            catch (Exception)
            {
                // Rethrows the caught exception with its original stack, so callers see the same
                // failure as without the try block; the other methods do the same.
                throw;
            }
        }

        /// <summary>
        /// Reads every row whose document number lies between the smallest and largest requested
        /// id, then keeps only the requested ids. For example, 1501 ids spanning 100 to 9000 read
        /// all documents in that range and discard any, such as 101, that were not asked for, so a
        /// sparse list can read far more rows than it returns.
        /// </summary>
        private async Task<List<Approval>> GetApprovalsFromDocumentNrListOptimizedForLargeQueryInternAsync(int[] docIds)
        {
            try
            {
                int maxDocId = docIds.Max();
                int minDocId = docIds.Min();
                using (var con = await GetConnectionAsync())
                {
                    var result = await con.Db.QueryAsync<Approval>(
                    SQL_QUERY_KREDITORS_FROM_DOCUMENTNR_LIST +
                    SQL_QUERY_OPTIMIZED_WHEREADDITION,
                    new { minDocId, maxDocId });
                    // Requested ids outside the result are simply absent; no error is raised for a
                    // document number that has no matching rows.
                    List<Approval> returnValue = result.Where(r => docIds.Any(i => i == r.DocumentNr)).ToList();

                    result = await con.Db.QueryAsync<Approval>(
                        SQL_QUERY_DEBITORS_FROM_DOCUMENTNR_LIST +
                        SQL_QUERY_OPTIMIZED_WHEREADDITION,
                        new { minDocId, maxDocId });
                    returnValue = returnValue.Concat(result.Where(r => docIds.Any(i => i == r.DocumentNr))).ToList();

                    var fibu = await con.Db.QueryAsync<InfoniqaBuchung>(
                        SQL_QUERY_FIBU_FROM_DOCUMENTNR_LIST +
                        SQL_QUERY_OPTIMIZED_WHEREADDITION,
                        new { minDocId, maxDocId });
                    // Only the distinct document numbers are filtered back to the requested ids.
                    // AddFibuBuchungen looks up bookings for those numbers alone, so in-range but
                    // unrequested documents never become approvals.
                    AddFibuBuchungen(fibu.Select(b => b.DocumentNr).Distinct().Where(r => docIds.Any(i => i == r)), fibu, returnValue);

                    return returnValue;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// For each document number, takes the bookings with that number, picks the one with the
        /// lowest Index and appends one approval built from it, with Vendor set to FibuVendorText.
        /// A number with no bookings adds nothing. Currency and InvoiceDate are copied as read, so
        /// the caller converts them afterwards. Example: bookings for document 40 with Index 3 and
        /// 1 give one approval from the Index 1 row.
        /// </summary>
        private void AddFibuBuchungen(IEnumerable<int> distinctDocIds, IEnumerable<InfoniqaBuchung> fibuBuchungen, List<Approval> returnValue)
        {
            foreach (int docId in distinctDocIds)
            {
                var docIdFibuBuchungen = fibuBuchungen.Where(b => b.DocumentNr == docId);
                if (docIdFibuBuchungen != null && docIdFibuBuchungen.Any())
                {
                    // OrderBy is stable, so when two bookings share the lowest Index, the one that
                    // came first from the query wins.
                    InfoniqaBuchung firstFibuBuchung = docIdFibuBuchungen.OrderBy(i => i.Index).FirstOrDefault();
                    if (firstFibuBuchung != null)
                    {

                        returnValue.Add(new Approval
                        {
                            DocumentNr = firstFibuBuchung.DocumentNr,
                            InvoiceDate = firstFibuBuchung.InvoiceDate,
                            InvoiceNr = firstFibuBuchung.InvoiceNr,
                            Vendor = FibuVendorText,
                            Amount = firstFibuBuchung.Amount,
                            FwAmount = firstFibuBuchung.FwAmount,
                            Currency = firstFibuBuchung.Currency,
                            LastUserChanged = firstFibuBuchung.LastUserChanged
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Reads the creditor open items of one payment run together with their bookings. Because
        /// Buchung is left-joined from the open-item table, an item with no booking still returns a
        /// row whose booking and account columns are null, and an item with several bookings
        /// returns one row per booking. Saldo is read here but not in the document-number queries.
        /// </summary>
        public async Task<List<Approval>> GetApprovalsFromPaymentRunIdAsync(int paymentrunId)
        {
            try
            {
                using (var con = await GetConnectionAsync())
                {
                    List<Approval> returnValue = (await con.Db.QueryAsync<Approval>(
                        "SELECT b.beleg as DocumentNr, b.lastuserchanged as LastUserChanged, " +
                        "op.m_OpId as InvoiceNr, op.m_OpDatum as InvoiceDate, op.m_Betrag as Amount, " +
                        "op.m_BetragFW as FwAmount, ko.m_CurId as Currency, op.m_LzBetrag as Saldo, " +
                        "CASE WHEN pk.m_Bezeichnung2 <> '' THEN pk.m_Bezeichnung2 ELSE pk.m_Bezeichnung END as Vendor " +
                        "FROM dbo.OffenerPostenKredi op " +
                        "LEFT JOIN dbo.Buchung b ON b.OpId = op.m_OpId " +
                        "LEFT JOIN dbo.PersonenkontoKredi pk ON pk.m_PkKey = op.m_PkKey " +
                        "LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto " +
                        "WHERE op.m_LaufNr = @runId", new { runId = paymentrunId })).ToList();

                    // Applies the same date and currency conversion as the document-list path, so
                    // callers get comparable values from both.
                    returnValue.ForEach(i =>
                    {
                        i.InvoiceDate = i.InvoiceDate.ToLocalTime();
                        i.Currency = GetCurrency(i.Currency);
                    });
                    return returnValue;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same query as the payment-run lookup, but it selects open items by number; Dapper
        /// expands the array into one parameter per element, so the parameter count grows with the
        /// array.
        /// </summary>
        public async Task<List<Approval>> GetApprovalsFromOpNrArrayAsync(string[] opNrs)
        {
            try
            {
                using (var con = await GetConnectionAsync())
                {
                    List<Approval> returnValue = (await con.Db.QueryAsync<Approval>(
                    "SELECT b.beleg as DocumentNr, b.lastuserchanged as LastUserChanged, " +
                    "op.m_OpId as InvoiceNr, op.m_OpDatum as InvoiceDate, op.m_Betrag as Amount, " +
                    "op.m_BetragFW as FwAmount, ko.m_CurId as Currency, op.m_LzBetrag as Saldo, " +
                    "CASE WHEN pk.m_Bezeichnung2 <> '' THEN pk.m_Bezeichnung2 ELSE pk.m_Bezeichnung END as Vendor " +
                    "FROM dbo.OffenerPostenKredi op " +
                    "LEFT JOIN dbo.Buchung b ON b.OpId = op.m_OpId " +
                    "LEFT JOIN dbo.PersonenkontoKredi pk ON pk.m_PkKey = op.m_PkKey " +
                    "LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto " +
                    "WHERE op.m_OpId IN @opNrs", new { opNrs })).ToList();

                    returnValue.ForEach(i =>
                    {
                        i.InvoiceDate = i.InvoiceDate.ToLocalTime();
                        i.Currency = GetCurrency(i.Currency);
                    });
                    return returnValue;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Looks up one open item of the given kind and returns its first row, or null. Only
        /// kreditor and debitor run a query; any other type, such as fibu, opens a connection and
        /// returns null without querying. The query has no ORDER BY, so with several bookings on
        /// one item the order of rows is left to the database.
        /// </summary>
        public async Task<Approval> GetApprovalFromOpNrAsync(string opNr, SageBuchungType buchType)
        {
            try
            {
                using (var con = await GetConnectionAsync())
                {
                    Approval returnValue = null;
                    if (buchType == SageBuchungType.kreditor)
                    {
                        returnValue = await con.Db.QueryFirstOrDefaultAsync<Approval>(
                        "SELECT b.beleg as DocumentNr, b.lastuserchanged as LastUserChanged, " +
                        "op.m_OpId as InvoiceNr, op.m_OpDatum as InvoiceDate, op.m_Betrag as Amount, " +
                        "op.m_BetragFW as FwAmount, ko.m_CurId as Currency, " +
                        "CASE WHEN pk.m_Bezeichnung2 <> '' THEN pk.m_Bezeichnung2 ELSE pk.m_Bezeichnung END as Vendor " +
                        "FROM dbo.OffenerPostenKredi op " +
                        "LEFT JOIN dbo.Buchung b ON b.OpId = op.m_OpId " +
                        "LEFT JOIN dbo.PersonenkontoKredi pk ON pk.m_PkKey = op.m_PkKey " +
                        "LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto " +
                        "WHERE op.m_OpId = @opNr", new { opNr });
                    }
                    else if (buchType == SageBuchungType.debitor)
                    {
                        returnValue = await con.Db.QueryFirstOrDefaultAsync<Approval>(
                        "SELECT b.beleg as DocumentNr, b.lastuserchanged as LastUserChanged, " +
                        "op.m_OpId as InvoiceNr, op.m_OpDatum as InvoiceDate, op.m_Betrag as Amount, " +
                        "op.m_BetragFW as FwAmount, ko.m_CurId as Currency, " +
                        "CASE WHEN pk.m_Bezeichnung2 <> '' THEN pk.m_Bezeichnung2 ELSE pk.m_Bezeichnung END as Vendor " +
                        "FROM dbo.OffenerPostenDebi op " +
                        "LEFT JOIN dbo.Buchung b ON b.OpId = op.m_OpId " +
                        "LEFT JOIN dbo.PersonenkontoDebi pk ON pk.m_PkKey = op.m_PkKey " +
                        "LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto " +
                        "WHERE op.m_OpId = @opNr", new { opNr });
                    }

                    // QueryFirstOrDefaultAsync returns null when nothing matches, and that null is
                    // passed on to the caller unchanged.
                    if (returnValue != null)
                    {
                        returnValue.InvoiceDate = returnValue.InvoiceDate.ToLocalTime();
                        returnValue.Currency = GetCurrency(returnValue.Currency);
                    }

                    return returnValue;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Looks up one document by its number. fibu builds an approval from the lowest-index
        /// general-ledger booking, or falls through to null when there is none. debitor queries the
        /// debitor tables, and every other type, not only kreditor, takes the creditor branch.
        /// </summary>
        public async Task<Approval> GetApprovalFromBelegNrAsync(int docId, SageBuchungType buchType)
        {
            try
            {
                using (var con = await GetConnectionAsync())
                {
                    if (buchType == SageBuchungType.fibu)
                    {
                        var buchungen = await con.Db.QueryAsync<InfoniqaBuchung>(
                            "SELECT b.beleg as DocumentNr, b.lastuserchanged as LastUserChanged, " +
                            "b.OpId as InvoiceNr, b.date as InvoiceDate, b.amount as Amount, " +
                            "b.fwamount as FwAmount, ko.m_CurId as Currency, b.[index] as [Index], b.buchtype as [Typ] " +
                            "FROM dbo.Buchung b " +
                            "LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto " +
                            "WHERE b.beleg = @docId AND " +
                            "b.origin=0 AND " +
                            "b.fhaben=1", new { docId });
                        if (buchungen != null && buchungen.Any())
                        {
                            // Uses the same first-booking rule as AddFibuBuchungen. Here only
                            // Currency goes through GetCurrency, while InvoiceDate is copied as
                            // read, unlike the ToLocalTime conversion in the other branches.
                            var firstBuchung = buchungen.OrderBy(i => i.Index).FirstOrDefault();
                            if (firstBuchung != null)
                            {
                                return new Approval
                                {
                                    DocumentNr = firstBuchung.DocumentNr,
                                    InvoiceDate = firstBuchung.InvoiceDate,
                                    InvoiceNr = firstBuchung.InvoiceNr,
                                    Vendor = FibuVendorText,
                                    Amount = firstBuchung.Amount,
                                    FwAmount = firstBuchung.FwAmount,
                                    Currency = GetCurrency(firstBuchung.Currency),
                                    LastUserChanged = firstBuchung.LastUserChanged
                                };
                            }
                        }
                    }
                    else if (buchType != SageBuchungType.debitor)
                    {
                        // This is the creditor list query narrowed to b.beleg = @docId;
                        // QueryFirstOrDefaultAsync keeps only the first row when the document
                        // joins to several open items.
                        Approval returnValue = await con.Db.QueryFirstOrDefaultAsync<Approval>(
                            "SELECT b.beleg as DocumentNr, b.lastuserchanged as LastUserChanged, " +
                            "op.m_OpId as InvoiceNr, op.m_OpDatum as InvoiceDate, op.m_Betrag as Amount, " +
                            "op.m_BetragFW as FwAmount, ko.m_CurId as Currency, " +
                            "CASE WHEN pk.m_Bezeichnung2 <> '' THEN pk.m_Bezeichnung2 ELSE pk.m_Bezeichnung END as Vendor " +
                            "FROM dbo.Buchung b " +
                            "INNER JOIN dbo.OffenerPostenKredi op ON op.m_OpId = b.OpId " +
                            "LEFT JOIN dbo.PersonenkontoKredi pk ON pk.m_PkKey = op.m_PkKey " +
                            "LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto " +
                            "WHERE b.beleg = @docId AND " +
                            "origin=2 AND " +
                            "b.OpId <> ''", new { docId });
                        if (returnValue != null)
                        {
                            returnValue.InvoiceDate = returnValue.InvoiceDate.ToLocalTime();
                            returnValue.Currency = GetCurrency(returnValue.Currency);
                        }
                        return returnValue;
                    }
                    else if (buchType == SageBuchungType.debitor)
                    {
                        // Mirrors the creditor branch against the debitor open-item and
                        // person-account tables with origin=1.
                        Approval returnValue = await con.Db.QueryFirstOrDefaultAsync<Approval>(
                            "SELECT b.beleg as DocumentNr, b.lastuserchanged as LastUserChanged, " +
                            "op.m_OpId as InvoiceNr, op.m_OpDatum as InvoiceDate, op.m_Betrag as Amount, " +
                            "op.m_BetragFW as FwAmount, ko.m_CurId as Currency, " +
                            "CASE WHEN pk.m_Bezeichnung2 <> '' THEN pk.m_Bezeichnung2 ELSE pk.m_Bezeichnung END as Vendor " +
                            "FROM dbo.Buchung b " +
                            "INNER JOIN dbo.OffenerPostenDebi op ON op.m_OpId = b.OpId " +
                            "LEFT JOIN dbo.PersonenkontoDebi pk ON pk.m_PkKey = op.m_PkKey " +
                            "LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto " +
                            "WHERE b.beleg = @docId AND " +
                            "origin=1 AND " +
                            "b.OpId <> ''", new { docId });
                        if (returnValue != null)
                        {
                            returnValue.InvoiceDate = returnValue.InvoiceDate.ToLocalTime();
                            returnValue.Currency = GetCurrency(returnValue.Currency);
                        }
                        return returnValue;
                    }

                    // The three branch conditions cover every buchType value, so this is reached
                    // only when the fibu branch finds no bookings.
                    return null;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
