using System;

namespace Welbevik.Archivar.Accounting
{
    /// <summary>
    /// Archiving settings of one mandant as the archive uses them.
    /// </summary>
    public class MandantInfo
    {
        public string Name { get; set; }
        public string MandantPath { get; set; }
        public string Password { get; set; }
        public string FilingPath { get; set; }
        /// <summary>
        /// Overrides FilingPath in EffectiveFilingPath whenever it is not null or empty.
        /// </summary>
        public string AlternativeFilingPath { get; set; }

        /// <summary>
        /// The local alternative path wins when it is set.
        /// </summary>
        public string EffectiveFilingPath => string.IsNullOrEmpty(AlternativeFilingPath) ? FilingPath : AlternativeFilingPath;

        public string PrivateFilingPath { get; set; }
        public string Id { get; set; }
        public string OldMandantId { get; set; }
        public DateTime StartDate { get; set; }
        public bool IsOcrOpeningActive { get; set; }
        public bool IsArchivingActive { get; set; }
        public bool IsArchived { get; set; }
        public bool IsPdfSignLtvDisabled { get; set; }
        public bool IsMandantApprovalInactive { get; set; }
        public bool IsMandantPreApprovalActive { get; set; }
        public bool IncludeCommentState { get; set; }
        public bool EmailSendOnlyPathToDocument { get; set; }
        public ApprovalPelriroAccountsInfo ApprovalSageAccountsInfo { get; set; }
        public bool IsSqlMandant { get; set; }
        public string SqlConnectionString { get; set; }
        public string SqlDbName { get; set; }
    }
}
