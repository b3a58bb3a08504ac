using Dapper;
using Welbevik.Archivar.Accounting;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Sage50.InfoniqaDb
{
    /// <summary>
    /// Ledger and invoice data of one voucher of a SQL mandant, as InvoiceDocumentObj reads them
    /// through COM.
    /// </summary>
    public class InvoiceSqlDataExtractor : InfoniqaSqlBase
    {
        public InvoiceSqlDataExtractor(string connectionString, string db) : base(connectionString, db)
        {
        }

        /// <summary>
        /// The ledger of the voucher, looked for in every ledger.
        /// </summary>
        public Task<SageDocumentAccountState> GetDocumentAccountStateAsync(int belegNr)
        {
            return GetAccountStateAsync(belegNr, new ApprovalSageAccountsInfo(true, true, true));
        }

        public async Task<PelriroDocumentAccountState> GetDocumentAccountStateAsync(int belegNr, ApprovalPelriroAccountsInfo approvalPelriroAccountsInfo)
        {
            var state = await GetAccountStateAsync(belegNr, approvalPelriroAccountsInfo);
            return new PelriroDocumentAccountState { HasErrors = state.hasErrors, ErrorMessage = state.ErrorMessage, Type = (PelriroBuchungType)state.Type };
        }

        /// <summary>
        /// As through COM: the creditors', then the debitors', then the general ledger, each only
        /// where the accounts info names it; the first that holds a booking of the voucher wins.
        /// No match gives Type None, an error hasErrors.
        /// </summary>
        private async Task<SageDocumentAccountState> GetAccountStateAsync(int belegNr, ApprovalSageAccountsInfo approvalSageAccountsInfo)
        {
            var ret = new SageDocumentAccountState { Type = SageBuchungType.None };
            try
            {
                using (var con = await GetConnectionAsync())
                {
                    var origins = (await con.Db.QueryAsync<int>("SELECT DISTINCT origin FROM dbo.Buchung WHERE beleg = @belegNr", new { belegNr })).ToList();
                    if (approvalSageAccountsInfo.Kreditors && origins.Contains(2)) ret.Type = SageBuchungType.Kreditoren;
                    else if (approvalSageAccountsInfo.Debitors && origins.Contains(1)) ret.Type = SageBuchungType.Debitoren;
                    else if (approvalSageAccountsInfo.Fibu && origins.Contains(0)) ret.Type = SageBuchungType.Fibu;
                }
            }
            catch (Exception ex)
            {
                ret.hasErrors = true;
                ret.ErrorMessage = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// The general ledger's data come from the voucher's first credit booking; the other
        /// ledgers' from the open item of its first booking that has one. Null when there is none.
        /// </summary>
        public async Task<InvoiceDocumentData> GetInvoiceDocumentDataAsync(int belegNr, PelriroBuchungType buchType)
        {
            using (var con = await GetConnectionAsync())
            {
                InvoiceDocumentData ret;
                if (buchType == PelriroBuchungType.Fibu)
                {
                    ret = await con.Db.QueryFirstOrDefaultAsync<InvoiceDocumentData>(
                        "SELECT b.beleg AS DocumentNr, b.date AS InvoiceDate, b.OpId AS InvoiceNr, b.amount AS Amount, " +
                        "b.fwamount AS FwAmount, b.code AS Code, ko.m_CurId AS Currency " +
                        "FROM dbo.Buchung b " +
                        "LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto " +
                        "WHERE b.beleg = @belegNr AND b.origin = 0 AND b.fhaben = 1 " +
                        "ORDER BY b.[index]", new { belegNr });
                    if (ret != null) ret.Vendor = FibuVendorText;
                }
                else
                {
                    var ledger = buchType == PelriroBuchungType.Debitors ? "Debi" : "Kredi";
                    ret = await con.Db.QueryFirstOrDefaultAsync<InvoiceDocumentData>(
                        "SELECT b.beleg AS DocumentNr, op.m_OpDatum AS InvoiceDate, op.m_OpId AS InvoiceNr, " +
                        "CASE WHEN pk.m_Bezeichnung2 <> '' THEN pk.m_Bezeichnung2 ELSE pk.m_Bezeichnung END AS Vendor, " +
                        "op.m_Betrag AS Amount, op.m_BetragFW AS FwAmount, b.code AS Code, ko.m_CurId AS Currency " +
                        "FROM dbo.Buchung b " +
                        "INNER JOIN dbo.OffenerPosten" + ledger + " op ON op.m_OpId = b.OpId " +
                        "LEFT JOIN dbo.Personenkonto" + ledger + " pk ON pk.m_PkKey = op.m_PkKey " +
                        "LEFT JOIN dbo.Konto ko ON ko.m_KtoId = b.konto " +
                        "WHERE b.beleg = @belegNr AND b.origin = @origin AND b.OpId <> '' " +
                        "ORDER BY b.[index]", new { belegNr, origin = (int)buchType - 1 });
                }
                if (ret != null) ret.Currency = GetCurrency(ret.Currency);
                return ret;
            }
        }
    }
}
