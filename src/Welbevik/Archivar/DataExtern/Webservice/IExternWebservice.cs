/*
 * Declares the approval webservice contract together with the state values it exchanges. Each
 * member except IsAccessKeyExpired returns a Task. Reading comes as two overload pairs: by mandant
 * id alone, or with a mandant path and an archived flag. Other calls cover pre-approval upkeep,
 * settings, licensing, e-mail sending and comment state.
 */
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern.UI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.Webservice.Response;

namespace Welbevik.Archivar.DataExtern.Webservice
{
    /// <summary>
    /// NotFound means the service holds no state for the approval. The values are the server's
    /// numbers; Waiting, Rejected and NoApprovalFound are the names the approval views use.
    /// </summary>
    public enum ApprovalStateEnum
    {
        Open,
        Unapproved,
        Approved,
        NotFound,
        /// <summary>
        /// Aliases share their target's number, so Waiting equals Open (0), Rejected equals
        /// Unapproved (1) and NoApprovalFound equals NotFound (3); a stored number cannot tell them
        /// apart.
        /// </summary>
        Waiting = Open,
        Rejected = Unapproved,
        NoApprovalFound = NotFound,
    }

    /// <summary>
    /// SetApprovalStateCommentState takes this value; None is 0, Open 1 and Completed 2.
    /// </summary>
    public enum ApprovalStateCommentEnum
    {
        None,
        Open,
        Completed
    }
    public interface IExternWebservice
    {
        bool IsAccessKeyExpired { get; }
        Task<bool> AllApprovalStatesCompleted(string mandantId);
        Task<bool> CheckPreApprovalStateAsync(int preApprovalId, string mandantId);
        Task<bool> DeletePreApproval(string mandantId, int preApprovalId);
        Task<List<Approval>> GetAllApprovalStates(string mandantId, DateTime? from = null, DateTime? to = null, int type = 0);
        /// <summary>
        /// This overload takes the same optional from, to and type arguments as the one with only
        /// the mandant id, and adds mandantPath and isArchived.
        /// </summary>
        Task<List<Approval>> GetAllApprovalStates(string mandantPath, string mandantId, bool isArchived, DateTime? from = null, DateTime? to = null, int type = 0);
        Task<List<Approval>> GetApprovalStates(List<Approval> approvals, string mandantId);
        Task<List<Approval>> GetApprovalStates(string mandantPath, string mandantId, bool isArchived, List<Approval> approvalStates);
        Task<string> GetCustomerSkey();
        Task<KeyValuePair<bool, string>> GetNewLicense(Func<string, Task> setLicenseFunction);
        Task<ApprovalSettings> LoadApprovalSettings();
        Task<bool> PreApprovalMandantExistsAsync(int preApprovalId, string mandantId);
        Task<int> ResetApprovalStates(MandantInfo mandant, string documentIdentifier, string approvalComment, IApprovalSetNameAndDescriptionViewModel settings, int editResponsibleUserApprovalStateId, bool isPreApproval, int existingPreOrApprovalId, int preApprovalIdToAssociate);
        /// <summary>
        /// Users and departments are passed as pairs, each keyed by an int.
        /// </summary>
        Task SaveApprovalSettings(List<KeyValuePair<int, ResponsibleUser>> responsibleUsers, List<KeyValuePair<int, ResponsibleUserDepartment>> departments);
        /// <summary>
        /// Takes editResponsibleUserApprovalStateId, isPreApproval, existingPreOrApprovalId and
        /// preApprovalIdToAssociate in the same order as ResetApprovalStates.
        /// </summary>
        Task<SendEmailResult> SendEmails(List<ResponsibleUser> responsibleUsers, MandantInfo mandant, string ownSmtpServerJson, string pdfAttachmentBase64String, string pdfFilePath, string documentIdentifier, string approvalComment, int editResponsibleUserApprovalStateId, bool isPreApproval, int existingPreOrApprovalId, int preApprovalIdToAssociate, string settingAttachmentName, string emailSubjectText);
        Task<string> SendTestEmail(string ownSmtpServerJson, string sendTo);
        Task<bool> SetApprovalStateCommentState(int id, ApprovalStateCommentEnum commentState, bool isPreApproval, string mandantId);
        Task<bool> UpdatePreApprovalBelegNr(string mandantId, int preApprovalId, string documentIdentifier);
        Task<bool> UpdatePreApprovalMandantAsync(int preApprovalId, string mandantId);
    }
}
