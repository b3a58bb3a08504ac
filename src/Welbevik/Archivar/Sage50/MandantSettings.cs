using System;

namespace Welbevik.Archivar.Sage50
{
    /// <summary>
    /// Archiving settings of one Mandant. They are loaded from COM or SQL and then completed by
    /// MandantObj.
    /// </summary>
    public class MandantSettings
    {
        public string Name { get; set; }
        public string MandantPath { get; set; }
        public string Password { get; set; }
        public string FilingPath { get; set; }
        public string AlternativeFilingPath { get; set; }

        /// <summary>
        /// A non-empty local alternative path always wins. With FilingPath "X" and
        /// AlternativeFilingPath "", the result is "X".
        /// </summary>
        public string EffectiveFilingPath 
        { 
            get
            {
                return string.IsNullOrEmpty(AlternativeFilingPath) ? FilingPath : AlternativeFilingPath;
            }
        }
        
        public bool IsOcrOpeningActive { get; set; }
        public bool IsArchivingActive { get; set; }
        public string Id { get; set; }
        public string OldMandantId { get; set; }
        public bool IsArchived { get; set; }
        public string PreviousYearPath { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Null means no private path. The placeholders "", "0" and "1" are mapped to null on load.
        /// </summary>
        public string PrivateDocumentPath { get; set; }
        public bool IsPdfSignLtvDisabled { get; set; }
        public bool IsMandantApprovalInactive { get; set; }
        public bool IsMandantPreApprovalActive { get; set; }
        public bool IncludeCommentState { get; set; }
        public bool EmailSendOnlyPathToDocument { get; set; }
        public ApprovalSageAccounts ApprovalSageAccounts { get; set; }
        public bool IsSqlMandant { get; set; }
        public string SqlConnectionString { get; set; }
        public string SqlDbName { get; set; }
    }
}
