/*
 * Holds the outcome of GetApprovalSelection: flags to start the process or delete a pre-approval,
 * a comment, a subject and the chosen settings.
 */
using Welbevik.Archivar.DataExtern.UI;
namespace Archivar.DataExtern.Webservice
{
    public class ApprovalSelectionResult
    {
        public bool StartProcess { get; set; }
        public bool StartDeletePreApproval { get; set; }
        public bool DeletedPreApprovalMoveFile { get; set; }
        public string Comment { get; set; }
        public string PreApprovalSubject { get; set; }
        public IApprovalSetNameAndDescriptionViewModel SetNameResult { get; set; }
    }
}
