/*
 * Turns stored client settings into MandantInfo objects and writes them back, and looks up invoice
 * documents by number for a client. AccountingHelper does the settings-to-info mapping, and both
 * GetMandantInfo overloads in AccountingInfo use it after opening a MandantObj. No state is shared
 * between calls: each method builds its own MandantObj, SQL extractor or document object from the
 * path or connection data it receives. Document lookups first parse the number, then pick a SQL
 * query or a file read depending on IsSqlMandant.
 */
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Sage50;
using Welbevik.Archivar.Sage50.InfoniqaDb;
using InvoiceDocumentObj = Welbevik.Archivar.Pelriro.InvoiceDocumentObj;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Accounting.Pelriro
{
    /// <summary>
    /// Maps stored client settings to MandantInfo. Missing approval accounts become an empty set,
    /// so the info object always has one.
    /// </summary>
    public static class AccountingHelper
    {
        /// <summary>
        /// Reads the stored settings through mandant.Get() and passes them on, so every
        /// MandantObj-based lookup uses the same mapping.
        /// </summary>
        public static MandantInfo GetMandantInfoFromMandant(MandantObj mandant)
        {
            // Throws if mandant is null.
            return GetMandantInfoFromMandantSettings(mandant.Get());
        }

        /// <summary>
        /// Copies each setting under the same name, except PrivateDocumentPath, which becomes
        /// PrivateFilingPath, and the approval accounts, which are wrapped into
        /// ApprovalPelriroAccountsInfo. A null settings argument throws at the first property
        /// access.
        /// </summary>
        public static MandantInfo GetMandantInfoFromMandantSettings(MandantSettings settings)
        {
            ApprovalSageAccounts approvalPelriroAccounts = settings.ApprovalSageAccounts ?? new ApprovalSageAccounts();

            return new MandantInfo
            {
                Name = settings.Name,
                MandantPath = settings.MandantPath,
                Password = settings.Password,
                FilingPath = settings.FilingPath,
                AlternativeFilingPath = settings.AlternativeFilingPath,
                IsOcrOpeningActive = settings.IsOcrOpeningActive,
                IsArchivingActive = settings.IsArchivingActive,
                Id = settings.Id,
                StartDate = settings.StartDate,
                IsArchived = settings.IsArchived,
                OldMandantId = settings.OldMandantId,
                PrivateFilingPath = settings.PrivateDocumentPath,
                IsPdfSignLtvDisabled = settings.IsPdfSignLtvDisabled,
                IsMandantApprovalInactive = settings.IsMandantApprovalInactive,
                IsMandantPreApprovalActive = settings.IsMandantPreApprovalActive,
                IncludeCommentState = settings.IncludeCommentState,
                EmailSendOnlyPathToDocument = settings.EmailSendOnlyPathToDocument,
                ApprovalSageAccountsInfo = new ApprovalPelriroAccountsInfo(approvalPelriroAccounts.Kreditors,
                    approvalPelriroAccounts.Debitors, approvalPelriroAccounts.Fibu),
                IsSqlMandant = settings.IsSqlMandant,
                SqlConnectionString = settings.SqlConnectionString,
                SqlDbName = settings.SqlDbName
            };
        }
    }

    /// <summary>
    /// Holds no state, so its methods can be called in any order and do not depend on each other.
    /// </summary>
    public class AccountingInfo : IAccounting
    {
        public AccountingInfo()
        {
        }

        /// <summary>
        /// A null path throws at ToLower. A path ending in a separator gives an empty id, because
        /// Path.GetFileName returns only the text after the last separator.
        /// </summary>
        public string GetIdFromMandantPath(string mandantPath)
        {
            // Paths that do not contain "pelriro" (case-insensitive) use their last path segment as
            // the id. Only paths containing it get the shortened form.
            if (!mandantPath.ToLower().Contains("pelriro"))
                return Path.GetFileName(mandantPath);

            return PelriroPathEx.PelriroPathShort(mandantPath);
        }

        public void ClearSageMandantId(MandantInfo info)
        {
            // Opens the client with its stored password and the third flag false, the same way the
            // password overload of GetMandantInfo does, before clearing the id held in
            // OldMandantId.
            var mandant = new MandantObj(info.MandantPath, info.Password, false);
            mandant.ClearSageMandantId(info.OldMandantId);
        }

        public MandantInfo GetMandantInfo(string mandantPath, string passwd)
        {
            var mandant = new MandantObj(mandantPath, passwd, false);
            return AccountingHelper.GetMandantInfoFromMandant(mandant);
        }

        public MandantInfo GetMandantInfo(string mandantPath)
        {
            // Opens without a password, with the third flag set to true, unlike the overload that
            // takes a password.
            var mandant = new MandantObj(mandantPath, null, true);
            return AccountingHelper.GetMandantInfoFromMandant(mandant);
        }

        public void SaveMandantInfo(MandantInfo mandantInfo)
        {
            if (mandantInfo == null)
                return;

            // Id, StartDate, IsArchived, OldMandantId and the SQL fields are not copied, so saving
            // does not write them from mandantInfo.
            var settings = new MandantSettings
            {
                Name = mandantInfo.Name,
                MandantPath = mandantInfo.MandantPath,
                Password = mandantInfo.Password,
                FilingPath = mandantInfo.FilingPath,
                AlternativeFilingPath = mandantInfo.AlternativeFilingPath,
                IsOcrOpeningActive = mandantInfo.IsOcrOpeningActive,
                IsArchivingActive = mandantInfo.IsArchivingActive,
                PrivateDocumentPath = mandantInfo.PrivateFilingPath,
                IsPdfSignLtvDisabled = mandantInfo.IsPdfSignLtvDisabled,
                IsMandantApprovalInactive = mandantInfo.IsMandantApprovalInactive,
                IsMandantPreApprovalActive = mandantInfo.IsMandantPreApprovalActive,
                IncludeCommentState = mandantInfo.IncludeCommentState,
                EmailSendOnlyPathToDocument = mandantInfo.EmailSendOnlyPathToDocument,
                ApprovalSageAccounts = new ApprovalSageAccounts(mandantInfo.ApprovalSageAccountsInfo)
            };

            // The path and password inside mandantInfo select the client that Save writes to, so
            // changing them in the object redirects the write.
            var mandant = new MandantObj(mandantInfo.MandantPath, mandantInfo.Password, false);
            // ApprovalSageAccounts is rebuilt from ApprovalSageAccountsInfo, reversing the
            // wrapping done when the info was read.
            mandant.Save(settings);
        }

        public async Task<PelriroDocumentAccountState> GetDocumentAccountStateAsync(MandantInfo mandantInfo, string documentNr,
            ApprovalPelriroAccountsInfo approvalSageAccountsInfo)
        {
            // Document numbers must parse as int. Anything else yields an error state instead of
            // an exception.
            if (int.TryParse(documentNr, out var nr))
            {
                // SQL clients are read through a database query. All others read the client's
                // files on a worker thread.
                if (mandantInfo.IsSqlMandant)
                {
                    // A new extractor is created for each call. The approvalSageAccountsInfo
                    // argument is used rather than the one stored in mandantInfo.
                    var sqlDataExtractor = new InvoiceSqlDataExtractor(mandantInfo.SqlConnectionString, mandantInfo.SqlDbName);
                    return await sqlDataExtractor.GetDocumentAccountStateAsync(nr, approvalSageAccountsInfo);
                }

                // The document is opened with a null password here, whereas
                // CheckAndSetDocIdIfNotExists passes the caller's password.
                InvoiceDocumentObj invoiceDocument = new InvoiceDocumentObj(mandantInfo.MandantPath, nr, null);
                return await Task.Run(() => invoiceDocument.GetDocumentAccountState(approvalSageAccountsInfo))
                    .ConfigureAwait(false);
            }

            // Example: "12a" or an empty string fails int.TryParse and ends up here, while " 42 "
            // and "-5" parse and go on to a lookup.
            return new PelriroDocumentAccountState() { HasErrors = true, ErrorMessage = "Belegnummer wurde nicht erkannt" };
        }

        /// <summary>
        /// A document number that does not parse is silently ignored.
        /// </summary>
        public void CheckAndSetDocIdIfNotExists(string mandantPath, string pwd, string documentNr)
        {
            if (int.TryParse(documentNr, out int nr))
            {
                // There is no SQL branch here. The file-based document object is always used,
                // opened with the given password.
                InvoiceDocumentObj invoiceDocument = new InvoiceDocumentObj(mandantPath, nr, pwd);
                invoiceDocument.CheckAndSetDocIdIfNotExists();
            }
        }

        /// <summary>
        /// Returns null when the number does not parse or when no data is found for it.
        /// </summary>
        public async Task<InvoiceDocumentInformation> GetInvoiceDocumentInformationAsync(MandantInfo mandantInfo, string documentNr,
            PelriroBuchungType buchType)
        {
            // Uses the same number rule as GetDocumentAccountStateAsync, so text such as "A-17"
            // returns null without reading any storage.
            if (int.TryParse(documentNr, out int nr))
            {
                InvoiceDocumentData idd;

                if (mandantInfo.IsSqlMandant)
                {
                    var sqlDataExtractor = new InvoiceSqlDataExtractor(mandantInfo.SqlConnectionString, mandantInfo.SqlDbName);
                    idd = await sqlDataExtractor.GetInvoiceDocumentDataAsync(nr, buchType);
                }
                else
                {
                    InvoiceDocumentObj invoiceDocument = new InvoiceDocumentObj(mandantInfo.MandantPath, nr, null);
                    // The file read runs on a worker thread, as in GetDocumentAccountStateAsync.
                    // Only this branch continues with ConfigureAwait(false).
                    idd = await Task.Run(() => invoiceDocument.Get(buchType)).ConfigureAwait(false);
                }

                // A null result from either source falls through to the final null, so a caller
                // cannot tell a missing document from an unparsable number.
                if (idd != null)
                {
                    // Only these fields are copied. Amount takes DisplayAmount, and DocumentNr is
                    // the parsed int, so "0042" comes back as 42.
                    return new InvoiceDocumentInformation()
                    {
                        DocumentNr = nr,
                        InvoiceDate = idd.InvoiceDate,
                        InvoiceNr = idd.InvoiceNr,
                        Vendor = idd.Vendor,
                        Amount = idd.DisplayAmount,
                        Code = idd.Code,
                        Currency = idd.Currency
                    };
                }
            }

            return null;
        }
    }
}
