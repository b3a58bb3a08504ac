/*
 * Wraps a remote approval, e-mail and license webservice. Each public method builds a multipart
 * form that names a Command and its parameters. It posts the form through the retry helper
 * inherited from HttpRetryBase and turns the returned code and content into a result. Every remote
 * call is skipped when the base class reports no API key, and the method then returns a neutral or
 * fixed result instead. Approval-state reads merge flat state rows from the server into Approval
 * objects with their ResponsibleUserStates; for archived mandants, those rows are read from
 * locally archived JSON through the JSON file service. Most methods log exceptions and rethrow
 * them, but SendEmails and GetNewLicense turn them into result values.
 */
using Archivar.DataExtern;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.DataExtern.UI;
using Welbevik.Archivar.DataExtern.Webservice.Auxiliary;
using Welbevik.Archivar.DataExtern.Webservice.Response;
using Welbevik.Archivar.License;
using Welbevik.Archivar.UIServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Welbevik.Archivar.DataExtern.Webservice
{
    /// <summary>
    /// HasApiKey, PostAsyncWithRetry, _dialogService and _exceptionUtility all come from
    /// HttpRetryBase, so the services handed to the constructor reach the base before any method
    /// here uses them.
    /// </summary>
    public class Webservice : HttpRetryBase, IExternWebservice
    {
        /// <summary>
        /// Used only for archived mandants, to build or fill approvals from archived JSON; when it
        /// is null, local reads yield a new empty list.
        /// </summary>
        private readonly IJsonFileService _jsonFileService;
        /// <summary>
        /// May be null or blank; WebserviceAddress then falls back to the built-in address.
        /// </summary>
        private readonly string _webserviceAddress;
        /// <summary>
        /// Read once at construction and sent as the ArchivarVersion field by the commands that
        /// include it.
        /// </summary>
        private string _version;

        /// <summary>
        /// webserviceAddress is the address the program was given; without one the fixed address is used.
        /// </summary>
        public Webservice(ILicenseService licenseService, IResponseParser responseParser, IDialogService dialogService,
            IExceptionUtility exceptionUtility, IJsonFileService jsonFileService, string webserviceAddress = null)
            : base(licenseService, responseParser, dialogService, exceptionUtility)
        {
            // The version is captured here, so every request from this instance reports the same
            // value.
            _version = ArchivarVersionHelper.GetVersion();
            _jsonFileService = jsonFileService;
            _webserviceAddress = webserviceAddress;
        }

        /// <summary>
        /// Null, empty and whitespace-only values all select the built-in default address; any
        /// other value is used exactly as given.
        /// </summary>
        protected override string WebserviceAddress { get { return string.IsNullOrWhiteSpace(_webserviceAddress) ? "https://api.docservice.example/" : _webserviceAddress; } }

        /// <summary>
        /// Fetches a key string from the server; yields null without an API key and throws when the
        /// server answers with any code other than success.
        /// </summary>
        public async Task<string> GetCustomerSkey()
        {
            if (HasApiKey)
            {
                // Task.Run with an async lambda unwraps to the inner Task, so awaiting it yields
                // the CommandResponse itself.
                var response = await Task.Run(() => PostAsyncWithRetry<string>(() => new MultipartFormDataContent
                {
                    {new StringContent("GetCustomerSkey"), "Command"},
                    {new StringContent(_version), "ArchivarVersion"}
                }, false)).ConfigureAwait(false);

                // Only RequestSucceeded returns the content; every other code becomes an
                // ApplicationException, so callers can tell "no API key" (null) apart from "server
                // refused" (exception).
                if (response.Code == ResponseCodes.RequestSucceeded)
                    return response.Content;
                else
                    throw new ApplicationException("Der Key für die Verschlüsselung wurde nicht gefunden");
            }
            return null;
        }

        /// <summary>
        /// Sends approval e-mails for one document and reports what the caller should do next as a
        /// SendEmailResult; this method never lets an exception escape.
        /// </summary>
        public async Task<SendEmailResult> SendEmails(List<ResponsibleUser> responsibleUsers, MandantInfo mandant, 
            string ownSmtpServerJson, string pdfAttachmentBase64String, string pdfFilePath, string documentIdentifier, 
            string approvalComment, int editResponsibleUserApprovalStateId, bool isPreApproval, 
            int existingPreOrApprovalId, int preApprovalIdToAssociate, string settingAttachmentName, string emailSubjectText)
        {
            // Any exception, including the WebserviceException thrown below for a bad code, is
            // caught and turned into ApplicationAbortProcess.
            try
            {
                if (HasApiKey)
                {
                    // The form is passed as a factory, so its content is created only when
                    // PostAsyncWithRetry invokes it.
                    var response = await Task.Run(() => PostAsyncWithRetry<EmailResponses>(() =>
                    {
                        var form = new MultipartFormDataContent();
                        // A base64 PDF takes precedence; the file path and its placeholder are
                        // sent only when no base64 data is given, and with neither, no PDF field
                        // is sent.
                        if (!string.IsNullOrWhiteSpace(pdfAttachmentBase64String))
                            form.Add(new StringContent(pdfAttachmentBase64String), "PdfData");
                        else if (!string.IsNullOrWhiteSpace(pdfFilePath))
                        {
                            form.Add(new StringContent(pdfFilePath), "PdfFilePath");
                            // The literal text {PreApprovalId} is sent as the placeholder value,
                            // not a real id.
                            form.Add(new StringContent("{PreApprovalId}"), "PreApprovalFilenamePlaceholder");
                        }
                        // Only users whose SendEmail flag is set are listed, joined with commas:
                        // users 3 (flag set), 5 (not set) and 8 (flag set) give "3,8"; with none
                        // selected, an empty string is sent.
                        form.Add(new StringContent(string.Join(",", responsibleUsers.Where(ru => ru.SendEmail).Select(ru => ru.Id.ToString()))), "UserIds");
                        // Null document identifiers and comments are sent as empty strings, so
                        // these fields are always present.
                        form.Add(new StringContent(documentIdentifier ?? ""), "BelegNr");
                        form.Add(new StringContent(approvalComment ?? ""), "ApprovalComment");
                        form.Add(new StringContent(mandant.Id), "Mandant");
                        form.Add(new StringContent("SendApprovalEmails"), "Command");
                        form.Add(new StringContent(_version), "ArchivarVersion");
                        form.Add(new StringContent(existingPreOrApprovalId.ToString()), "ExistingPreOrApprovalId");
                        // The attachment name applies only to full approvals and is dropped for
                        // pre-approvals.
                        if (!isPreApproval && !string.IsNullOrWhiteSpace(settingAttachmentName))
                            form.Add(new StringContent(settingAttachmentName), "InvoiceAttachmentName");
                        if (!string.IsNullOrWhiteSpace(emailSubjectText))
                            form.Add(new StringContent(emailSubjectText), "EmailSubjectText");
                        if (!string.IsNullOrWhiteSpace(mandant.OldMandantId))
                            form.Add(new StringContent(mandant.OldMandantId), "OldMandant");
                        // Zero or negative ids mean "none", and then the field is left out
                        // entirely.
                        if (editResponsibleUserApprovalStateId > 0)
                            form.Add(new StringContent(editResponsibleUserApprovalStateId.ToString()), "EditResponsibleUserApprovalStateId");
                        // When present, the flag carries bool.ToString(), i.e. "True"; its absence
                        // stands for false.
                        if (isPreApproval)
                            form.Add(new StringContent(isPreApproval.ToString()), "IsPreApproval");
                        // Associating with an existing pre-approval is only meaningful for a full
                        // approval, so the id is ignored when isPreApproval is set.
                        if (!isPreApproval && preApprovalIdToAssociate > 0)
                            form.Add(new StringContent(preApprovalIdToAssociate.ToString()), "PreApprovalIdToAssociate");
                        // The comment state is always sent as Open, and only when the
                        // mandant includes comment states. Otherwise the field is left out.
                        if (mandant.IncludeCommentState)
                            form.Add(new StringContent(((int)ApprovalStateCommentEnum.Open).ToString()), "CommentState");
                        // Custom SMTP settings are forwarded as the raw JSON string; without them
                        // the field is omitted.
                        if (!string.IsNullOrWhiteSpace(ownSmtpServerJson))
                            form.Add(new StringContent(ownSmtpServerJson), "OwnSMTP");
                        return form;
                    }, true)).ConfigureAwait(false);

                    // A request that still failed after its retries sent no mail.
                    if (response.Code != ResponseCodes.RequestSucceeded && response.Code != ResponseCodes.EmailingResponse)
                        throw new WebserviceException("Die Emails konnten nicht versendet werden (" + response.Code + ")");
                    // EmailingResponse as well as RequestSucceeded reach this point; the
                    // response's own check, which gets the users and the dialog service, decides
                    // the final SendEmailResult.
                    return await response.CheckEmailResponse(responsibleUsers, _dialogService);
                }
                else
                    return new SendEmailResult(EmailResponseResult.ContinueProcess);
            }
            catch (Exception ex)
            {
                // The exception is logged with the current Windows user name, and the caller
                // receives ApplicationAbortProcess instead of the exception.
                _exceptionUtility?.LogException(ex, Environment.UserName);
                return new SendEmailResult(EmailResponseResult.ApplicationAbortProcess);
            }
        }

        /// <summary>
        /// Sends one test mail to sendTo, optionally through custom SMTP settings, and returns the
        /// server's text on success.
        /// </summary>
        public async Task<string> SendTestEmail(string ownSmtpServerJson, string sendTo)
        {
            if (HasApiKey)
            {
                var response = await Task.Run(() => PostAsyncWithRetry<string>(() =>
                {
                    var form = new MultipartFormDataContent();
                    form.Add(new StringContent("SendTestEmail"), "Command");
                    form.Add(new StringContent(_version), "ArchivarVersion");
                    form.Add(new StringContent(sendTo), "SendTo");
                    if (!string.IsNullOrWhiteSpace(ownSmtpServerJson))
                        form.Add(new StringContent(ownSmtpServerJson), "OwnSMTP");
                    return form;
                }, false)).ConfigureAwait(false);

                // On failure, the server's content becomes the exception message.
                if (response.Code == ResponseCodes.RequestSucceeded)
                    return response.Content;
                else
                    throw new ApplicationException(response.Content);
            }
            else
                return "Kein Api Key vorhanden.";
        }

        /// <summary>
        /// Asks the server to delete a pre-approval of the given mandant; false means no API key, a
        /// null response, or a non-success code, while exceptions are logged and rethrown.
        /// </summary>
        public async Task<bool> DeletePreApproval(string mandantId, int preApprovalId)
        {
            try
            {
                if (HasApiKey)
                {
                    Func<MultipartFormDataContent> createForm = () => new MultipartFormDataContent {
                            {new StringContent(mandantId), "Mandant"},
                            {new StringContent(preApprovalId.ToString()), "PreApprovalId"},
                            {new StringContent("DeletePreApproval"), "Command"}
                        };

                    // Awaited directly, without Task.Run, unlike the e-mail commands above.
                    CommandResponse<bool> response = await PostAsyncWithRetry<bool>(createForm, true);

                    // On success, the server's boolean is returned as is, so a successful call can
                    // still yield false.
                    if ((response != null) && (response.Code == ResponseCodes.RequestSucceeded)) {
                        return response.Content;
                    }
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, Environment.UserName);
                throw ex;
            }
            return false;
        }

        /// <summary>
        /// Stores a new document number (BelegNr) on a pre-approval and follows the same
        /// false/log-and-rethrow rules as DeletePreApproval.
        /// </summary>
        public async Task<bool> UpdatePreApprovalBelegNr(string mandantId, int preApprovalId, string documentIdentifier)
        {
            try
            {
                if (HasApiKey)
                {
                    Func<MultipartFormDataContent> createForm = () => new MultipartFormDataContent {
                            {new StringContent(mandantId), "Mandant"},
                            {new StringContent(preApprovalId.ToString()), "PreApprovalId"},
                            {new StringContent(documentIdentifier), "BelegNr"},
                            {new StringContent("UpdatePreApprovalBelegNr"), "Command"}
                        };

                    CommandResponse<bool> response = await PostAsyncWithRetry<bool>(createForm, true);

                    if ((response != null) && (response.Code == ResponseCodes.RequestSucceeded)) {
                        return response.Content;
                    }
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, Environment.UserName);
                throw ex;
            }
            return false;
        }

        /// <summary>
        /// Asks the server whether the pre-approval can still be processed; no API key or an
        /// unsuccessful answer yields false, which callers see the same as a server "no".
        /// </summary>
        public async Task<bool> CheckPreApprovalStateAsync(int preApprovalId, string mandantId)
        {
            try
            {
                if (HasApiKey)
                {
                    Func<MultipartFormDataContent> createForm = () => new MultipartFormDataContent {
                            {new StringContent(mandantId), "Mandant"},
                            {new StringContent(preApprovalId.ToString()), "PreApprovalId"},
                            {new StringContent("CheckCanProcessPreApproval"), "Command"}
                        };

                    CommandResponse<bool> response = await PostAsyncWithRetry<bool>(createForm, true);

                    if ((response != null) && (response.Code == ResponseCodes.RequestSucceeded))
                        return response.Content;
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, Environment.UserName);
                throw ex;
            }
            return false;
        }

        /// <summary>
        /// Asks whether the pre-approval belongs to the given mandant, with the same false defaults
        /// as the other boolean commands.
        /// </summary>
        public async Task<bool> PreApprovalMandantExistsAsync(int preApprovalId, string mandantId)
        {
            try
            {
                if (HasApiKey)
                {
                    Func<MultipartFormDataContent> createForm = () => new MultipartFormDataContent {
                            {new StringContent(mandantId), "Mandant"},
                            {new StringContent(preApprovalId.ToString()), "PreApprovalId"},
                            {new StringContent("PreApprovalMandantExists"), "Command"}
                        };

                    CommandResponse<bool> response = await PostAsyncWithRetry<bool>(createForm, true);

                    if ((response != null) && (response.Code == ResponseCodes.RequestSucceeded))
                        return response.Content;
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, Environment.UserName);
                throw ex;
            }
            return false;
        }

        /// <summary>
        /// Moves or assigns the pre-approval to the given mandant on the server; the returned bool
        /// is the server's own answer on success.
        /// </summary>
        public async Task<bool> UpdatePreApprovalMandantAsync(int preApprovalId, string mandantId)
        {
            try
            {
                if (HasApiKey)
                {
                    Func<MultipartFormDataContent> createForm = () => new MultipartFormDataContent {
                            {new StringContent(mandantId), "Mandant"},
                            {new StringContent(preApprovalId.ToString()), "PreApprovalId"},
                            {new StringContent("UpdatePreApprovalMandant"), "Command"}
                        };

                    CommandResponse<bool> response = await PostAsyncWithRetry<bool>(createForm, true);

                    if ((response != null) && (response.Code == ResponseCodes.RequestSucceeded))
                        return response.Content;
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, Environment.UserName);
                throw ex;
            }
            return false;
        }

        /// <summary>
        /// Resets the approval states of a document on the server and returns the id the server
        /// sends back; 0 covers no API key, a null or unsuccessful response, and a success without
        /// a value.
        /// </summary>
        public async Task<int> ResetApprovalStates(MandantInfo mandant, string documentIdentifier,
            string approvalComment, IApprovalSetNameAndDescriptionViewModel settings,
            int editResponsibleUserApprovalStateId, bool isPreApproval, int existingPreOrApprovalId,
            int preApprovalIdToAssociate)
        {
            try
            {
                if (HasApiKey)
                {
                    // Held in a variable rather than built inline, so PostAsyncWithRetry can
                    // create the form when it needs it.
                    Func<MultipartFormDataContent> createForm = () =>
                    {
                        var form = new MultipartFormDataContent();
                        form.Add(new StringContent(documentIdentifier ?? ""), "BelegNr");
                        form.Add(new StringContent(approvalComment ?? ""), "ApprovalComment");
                        form.Add(new StringContent(mandant.Id), "Mandant");
                        // A null settings object sends all three naming fields as empty strings.
                        form.Add(new StringContent(settings?.WindowsUsername ?? ""), "WindowsUsername");
                        form.Add(new StringContent(settings?.AdditionalName ?? ""), "AdditionalName");
                        form.Add(new StringContent(settings?.Description ?? ""), "Description");
                        form.Add(new StringContent("ResetApprovalStates"), "Command");
                        form.Add(new StringContent(_version), "ArchivarVersion");
                        form.Add(new StringContent(existingPreOrApprovalId.ToString()), "ExistingPreOrApprovalId");
                        // The old mandant id is forwarded only when present.
                        if (!string.IsNullOrEmpty(mandant?.OldMandantId))
                            form.Add(new StringContent(mandant.OldMandantId), "OldMandant");
                        if (editResponsibleUserApprovalStateId > 0)
                            form.Add(new StringContent(editResponsibleUserApprovalStateId.ToString()), "EditResponsibleUserApprovalStateId");
                        if (!isPreApproval && preApprovalIdToAssociate > 0)
                            form.Add(new StringContent(preApprovalIdToAssociate.ToString()), "PreApprovalIdToAssociate");
                        if (isPreApproval)
                            form.Add(new StringContent(isPreApproval.ToString()), "IsPreApproval");
                        // As in SendEmails, the comment state is sent as Open only for mandants
                        // that include comment states.
                        if (mandant.IncludeCommentState)
                            form.Add(new StringContent(((int)ApprovalStateCommentEnum.Open).ToString()), "CommentState");
                        return form;
                    };

                    CommandResponse<int?> response = await PostAsyncWithRetry<int?>(createForm, true);

                    if ((response != null) && (response.Code == ResponseCodes.RequestSucceeded))
                    {
                        // A successful response with a null content falls through and yields 0.
                        if (response.Content.HasValue)
                            return response.Content.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, Environment.UserName);
                throw ex;
            }
            return 0;
        }

        /// <summary>
        /// Fills the approvals passed in with their server-side states, matched by document number,
        /// and returns the same list instance. Approvals the server knows nothing about stay
        /// unchanged.
        /// </summary>
        public async Task<List<Approval>> GetApprovalStates(List<Approval> approvals, string mandantId)
        {
            try
            {
                if (HasApiKey)
                {
                    // Every approval's DocumentNr is sent, joined by commas, with ApprovalType
                    // fixed at 0.
                    Func<MultipartFormDataContent> createForm = () => new MultipartFormDataContent {
                            {new StringContent(string.Join(",", approvals.Select(ins => ins.DocumentNr.ToString()))), "DocumentNrList"},
                            {new StringContent(mandantId), "Mandant"},
                            {new StringContent("GetApprovalStates"), "Command"},
                            {new StringContent(_version), "ArchivarVersion"},
                            {new StringContent("0"), "ApprovalType"}
                        };
                    CommandResponse<ApprovalStatesRawResult> response = await PostAsyncWithRetry<ApprovalStatesRawResult>(createForm, true);

                    if (response != null && response.Code == ResponseCodes.RequestSucceeded)
                    {
                        if (response.Content?.ApprovalStates != null)
                        {
                            // Rows of real approvals (ApprovalId and BelegNr both above 0) are
                            // grouped by document number; ToList fixes these groups before the
                            // pre-approval rows are changed below.
                            var approvalStates = response.Content.ApprovalStates.Where(a => a.ApprovalId > 0 && a.BelegNr > 0)
                                .GroupBy(a => a.BelegNr).ToList();

                            // Deferred query over the same row objects, so the BelegNr changes
                            // made in the loop below are seen when it is grouped again later.
                            var preApprovals = response.Content.ApprovalStates.Where(a => a.PreApprovalId > 0);
                            foreach (var item in preApprovals)
                            {
                                //Workaround weil noch nicht alle alten Datan einen BelegNr haben
                                if (item.ApprovalId > 0)
                                {
                                    // A pre-approval row that points to an approval takes that
                                    // approval's document number from the group containing a row
                                    // with the same ApprovalId; with no such group, its BelegNr
                                    // becomes null.
                                    item.BelegNr = approvalStates.FirstOrDefault(a => a.Any(b => b.ApprovalId == item.ApprovalId))?.Key;
                                }
                            }

                            //Genehmiger -> belegnr
                            foreach (var group in approvalStates.Concat(preApprovals.GroupBy(a => a.BelegNr)))
                            {
                                // SingleOrDefault throws if two input approvals share the same
                                // positive DocumentNr. A group with a null key matches no
                                // approval, so its rows are skipped.
                                var approval = approvals.SingleOrDefault(ap => ap.DocumentNr > 0 && ap.DocumentNr == group.Key);
                                // Ordering by IsPreApproval puts false before true, so a
                                // full-approval row, when one exists, is the first one seen for
                                // the approval.
                                foreach (var item in group.OrderBy(ny => ny.IsPreApproval).ToList())
                                {
                                    // Groups without a matching input approval are read but not
                                    // added anywhere.
                                    if (approval != null)
                                    {
                                        // Identity fields are taken only from the first row, when
                                        // the approval has no id yet; later rows and later groups
                                        // with the same key never overwrite them.
                                        if (approval.Id <= 0)
                                        {
                                            // EffectiveApprovalId is computed by the row type;
                                            // here it supplies the approval's id.
                                            approval.Id = item.EffectiveApprovalId;
                                            approval.IsPreApproval = item.IsPreApproval;
                                            approval.ApprovalComment = item.ApprovalComment;
                                        }
                                        // The first non-empty pre-approval comment wins; later
                                        // ones are ignored.
                                        if (string.IsNullOrEmpty(approval.PreApprovalComment)
                                            && !string.IsNullOrEmpty(item.PreApprovalComment))
                                            approval.PreApprovalComment = item.PreApprovalComment;
                                        // True only for a pre-approval row attached to a full
                                        // approval, which marks that user state's comment for
                                        // special treatment.
                                        var overrideComment = item.IsPreApproval && !approval.IsPreApproval;
                                        // Every row of a matched group, the first one included, is
                                        // appended as a user state; an approval matched by both a
                                        // full-approval group and a pre-approval group collects
                                        // the rows of both.
                                        approval.ResponsibleUserStates.Add(new ResponsibleUserState(item.IsPreApproval, item.Id, item.ResponsibleUserId, item.Name,
                                            item.Email, item.State, item.Comment, item.CommentState, item.CreatedTime, item.ModifiedTime, overrideComment));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, Environment.UserName);
                throw ex;
            }
            return approvals;
        }

        /// <summary>
        /// Loads every approval of a mandant, optionally limited by date range and type, and builds
        /// new Approval objects from the rows. Without an API key, or for non-success codes other
        /// than RequestFailed, the list is empty.
        /// </summary>
        public async Task<List<Approval>> GetAllApprovalStates(string mandantId, DateTime? from = null, DateTime? to = null, int type = 0)
        {
            var returnValue = new List<Approval>();
            try
            {
                if (HasApiKey)
                {
                    Func<MultipartFormDataContent> createForm = () =>
                    {
                        var form = new MultipartFormDataContent();
                        // An empty DocumentNrList with this command requests all states rather
                        // than states for specific documents.
                        form.Add(new StringContent(""), "DocumentNrList");
                        form.Add(new StringContent(mandantId), "Mandant");
                        form.Add(new StringContent("GetApprovalStates"), "Command");
                        form.Add(new StringContent(_version), "ArchivarVersion");
                        form.Add(new StringContent(type.ToString()), "ApprovalType");
                        // Only the date part is kept, and the time is always sent as a literal
                        // midnight, so a value taken in the afternoon still sends that day at
                        // 00:00:00.
                        if (from != null)
                            form.Add(new StringContent(from.Value.ToString("yyyy-MM-dd 00:00:00")), "FromDate");
                        if (to != null)
                            form.Add(new StringContent(to.Value.ToString("yyyy-MM-dd 00:00:00")), "ToDate");
                        return form;
                    };

                    CommandResponse<ApprovalStatesRawResult> response = await PostAsyncWithRetry<ApprovalStatesRawResult>(createForm, true);

                    if (response != null && response.Code == ResponseCodes.RequestSucceeded)
                    {
                        if (response.Content?.ApprovalStates != null)
                        {
                            // Rows belonging to a real approval are grouped per ApprovalId.
                            var approvalStates = response.Content.ApprovalStates.Where(a => a.ApprovalId > 0)
                                .GroupBy(a => a.ApprovalId).ToList();

                            // Pre-approval rows are grouped on their own only when they have no
                            // approval id; pre-approval rows with an approval id stay within the
                            // approval groups above.
                            var preApprovals = response.Content.ApprovalStates.Where(a => a.PreApprovalId > 0 && (a.ApprovalId == null || a.ApprovalId.Value <= 0))
                                .GroupBy(a => a.PreApprovalId).ToList();

                            foreach (var group in approvalStates.Concat(preApprovals))
                            {
                                Approval approval = null;
                                // The second ordering becomes the main key: rows come newest first
                                // by CreatedTime, and IsPreApproval order only breaks ties between
                                // equal times.
                                foreach (var item in group.OrderBy(a => a.IsPreApproval).OrderByDescending(a => a.CreatedTime).ToList())
                                {
                                    // Rows without a name are skipped, so a group made only of
                                    // unnamed rows yields no Approval.
                                    if (!string.IsNullOrEmpty(item.Name))
                                    {
                                        // The newest named row creates the Approval; a missing
                                        // BelegNr becomes 0.
                                        if (approval == null)
                                        {
                                            approval = new Approval(item.IsPreApproval, item.EffectiveApprovalId, item.Id, item.ResponsibleUserId,
                                                item.ApprovalComment, item.PreApprovalComment, item.BelegNr.HasValue ? item.BelegNr.Value : 0,
                                                item.Name, item.Email, item.State, item.Comment, item.CommentState, item.CreatedTime, item.ModifiedTime);
                                            returnValue.Add(approval);
                                        }
                                        else
                                        {
                                            // Later rows add only a missing pre-approval comment
                                            // and their own user state; the identity taken from
                                            // the first row is kept.
                                            if (string.IsNullOrEmpty(approval.PreApprovalComment)
                                            && !string.IsNullOrEmpty(item.PreApprovalComment))
                                                approval.PreApprovalComment = item.PreApprovalComment;
                                            // Same rule as in GetApprovalStates: flagged when a
                                            // pre-approval row sits under a full approval.
                                            var overrideComment = item.IsPreApproval && !approval.IsPreApproval;
                                            approval.ResponsibleUserStates.Add(new ResponsibleUserState(item.IsPreApproval, item.Id, item.ResponsibleUserId, item.Name,
                                            item.Email, item.State, item.Comment, item.CommentState, item.CreatedTime, item.ModifiedTime, overrideComment));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (response != null && response.Code == ResponseCodes.RequestFailed)
                        throw new WebserviceException("Interner Serverfehler");
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, Environment.UserName);
                throw ex;
            }
            return returnValue;
        }

        /// <summary>
        /// Chooses the source for filling existing approvals: archived mandants read the local
        /// archive on a worker thread, all others ask the webservice.
        /// </summary>
        public async Task<List<Approval>> GetApprovalStates(string mandantPath, string mandantId, bool isArchived, List<Approval> approvalStates)
        {
            try
            {
                if (isArchived)
                    return await Task.Run(() => GetLocalApprovalStates(mandantPath, mandantId, approvalStates: approvalStates));

                return await GetApprovalStates(approvalStates, mandantId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same choice for loading all approvals; the date and type filters pass through to
        /// whichever source is used.
        /// </summary>
        public async Task<List<Approval>> GetAllApprovalStates(string mandantPath, string mandantId,
            bool isArchived, DateTime? from = null, DateTime? to = null, int type = 0)
        {
            try
            {
                if (isArchived)
                    return await Task.Run(() => GetLocalApprovalStates(mandantPath, mandantId, from, to, type));

                return await GetAllApprovalStates(mandantId, from, to, type);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads a mandant's archived data as a string and turns it into approvals. Without an
        /// input list, it creates approvals filtered by date and type; with one, it fills that
        /// list.
        /// </summary>
        private List<Approval> GetLocalApprovalStates(string mandantPath, string mandantId, DateTime? from = null, 
            DateTime? to = null, int type = 0, List<Approval> approvalStates = null)
        {
            // A new archiving service is created for each call.
            var service = new MandantArchivingService();
            var archivedData = service.GetArchivedDataString(mandantPath, mandantId);

            // When the JSON file service is null, both branches return a new empty list; in the
            // fill case, that is a different list from the one passed in.
            if (approvalStates == null)
                return _jsonFileService?.CreateApprovalStatesFromJsonString(archivedData, from, to, type) ?? new List<Approval>();
            else
                return _jsonFileService?.FillApprovalStatesFromJsonString(approvalStates, archivedData) ?? new List<Approval>();
        }

        /// <summary>
        /// Asks the server whether every approval state of the mandant is completed; false also
        /// covers no API key and unsuccessful responses.
        /// </summary>
        public async Task<bool> AllApprovalStatesCompleted(string mandantId)
        {
            try
            {
                if (HasApiKey)
                {
                    Func<MultipartFormDataContent> createForm = () => new MultipartFormDataContent {
                            {new StringContent(mandantId), "Mandant"},
                            {new StringContent("GetAllApprovalStatesCompleted"), "Command"}
                        };

                    CommandResponse<bool> response = await PostAsyncWithRetry<bool>(createForm, true);

                    if ((response != null) && (response.Code == ResponseCodes.RequestSucceeded))
                        return response.Content;
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, Environment.UserName);
                throw ex;
            }
            return false;
        }

        /// <summary>
        /// Sets the comment state of one approval-state row; the enum travels as its integer value.
        /// </summary>
        public async Task<bool> SetApprovalStateCommentState(int id, ApprovalStateCommentEnum commentState, bool isPreApproval, string mandantId)
        {
            try
            {
                if (HasApiKey)
                {
                    Func<MultipartFormDataContent> createForm = () =>
                    {
                        var form = new MultipartFormDataContent();
                        form.Add(new StringContent(mandantId), "Mandant");
                        form.Add(new StringContent(id.ToString()), "ApprovalStateId");
                        form.Add(new StringContent(((int)commentState).ToString()), "CommentState");
                        form.Add(new StringContent("SetApprovalStateCommentState"), "Command");
                        // Only a pre-approval row gets the IsPreApproval field, with the value
                        // "True".
                        if (isPreApproval)
                            form.Add(new StringContent(isPreApproval.ToString()), "IsPreApproval");
                        return form;
                    };

                    CommandResponse<bool> response = await PostAsyncWithRetry<bool>(createForm, true);

                    if ((response != null) && (response.Code == ResponseCodes.RequestSucceeded))
                        return response.Content;
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, Environment.UserName);
                throw ex;
            }
            return false;
        }

        /// <summary>
        /// Uploads responsible users and departments, each paired with a local key, as two JSON
        /// arrays.
        /// </summary>
        public async Task SaveApprovalSettings(List<KeyValuePair<int, ResponsibleUser>> responsibleUsers, List<KeyValuePair<int, ResponsibleUserDepartment>> departments)
        {
            try
            {
                if (HasApiKey)
                {
                    Func<MultipartFormDataContent> createForm = () =>
                    {
                        var form = new MultipartFormDataContent();
                        form.Add(new StringContent("SaveApprovalSettings"), "Command");
                        form.Add(new StringContent(_version), "ArchivarVersion");

                        // Null or empty collections leave out their field entirely.
                        if (departments != null && departments.Any())
                        {
                            // Items are sent in descending order of local key, and each carries
                            // its local key as LocalId next to the server-side Id and Name.
                            var departmentSerialized = JsonHelper.SerializeJson(departments.OrderByDescending(d => d.Key).Select(d => new
                            {
                                LocalId = d.Key,
                                d.Value.Id,
                                d.Value.Name
                            }));
                            form.Add(new StringContent(departmentSerialized), "Departments");
                        }
                        if (responsibleUsers != null && responsibleUsers.Any())
                        {
                            // Users are serialized the same way and also carry their e-mail and
                            // department list.
                            var responsibleUserSerialized = JsonHelper.SerializeJson(responsibleUsers.OrderByDescending(d => d.Key).Select(d => new
                            {
                                LocalId = d.Key,
                                d.Value.Id,
                                d.Value.Name,
                                d.Value.Email,
                                d.Value.Departments
                            }));
                            form.Add(new StringContent(responsibleUserSerialized), "ResponsibleUsers");
                        }
                        return form;
                    };

                    CommandResponse<string> response = await PostAsyncWithRetry<string>(createForm, true);

                    // Codes other than SaveFailed and TooMuchResponsibleUsers, including a null
                    // response, count as success, since the method returns nothing.
                    if (response != null)
                    {
                        if (response.Code == ResponseCodes.SaveFailed)
                            throw new WebserviceException("Es ist ein Fehler während dem Speichern der Genehmigungseinstellungen aufgetreten" +
                                Environment.NewLine + response.Content);
                        else if (response.Code == ResponseCodes.TooMuchResponsibleUsers)
                        {
                            // Content "0" means no users are allowed at all, reported as the
                            // approval module not being active; any other content is the allowed
                            // maximum, so "5" produces a message saying at most 5 may be recorded.
                            if (response.Content == "0")
                                throw new WebserviceException("Die neuen Zuständigen wurden nicht gespeichert da das Genehmigungsmodul nicht aktiviert ist");
                            else
                                throw new ResponsibleUserException("Die neuen Zuständigen wurden nicht gespeichert da die maximale Anzahl überschritten wurde" +
                                Environment.NewLine + "Sie können maximal " + response.Content + " Zuständige(n) erfassen");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exceptions thrown above for the response codes are logged here as well
                // before they propagate.
                _exceptionUtility?.LogException(ex, Environment.UserName);
                throw ex;
            }
        }

        /// <summary>
        /// Loads the approval settings from the server; null means no API key, a null response, or
        /// a code other than success or RequestFailed, which throws.
        /// </summary>
        public async Task<ApprovalSettings> LoadApprovalSettings()
        {
            try
            {
                if (HasApiKey)
                {
                    Func<MultipartFormDataContent> createForm = () => new MultipartFormDataContent {
                            {new StringContent("LoadApprovalSettings"), "Command"},
                            {new StringContent(_version), "ArchivarVersion"}
                                                                                        };
                    CommandResponse<ApprovalSettings> response = await PostAsyncWithRetry<ApprovalSettings>(createForm, true);

                    if (response != null)
                    {
                        if (response.Code == ResponseCodes.RequestSucceeded)
                            return response.Content;
                        else if (response.Code == ResponseCodes.RequestFailed)
                            throw new WebserviceException("Abfrage fehlgeschlagen. Interner Serverfehler");
                    }
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, Environment.UserName);
                throw ex;
            }
            return null;
        }

        /// <summary>
        /// Downloads a new license and hands it to the caller's callback as a file path. The pair
        /// reports success and a German message, and no exception reaches the caller.
        /// </summary>
        public async Task<KeyValuePair<bool, string>> GetNewLicense(Func<string, Task> setLicenseFunction)
        {
            try
            {
                if (HasApiKey)
                {
                    Func<MultipartFormDataContent> createForm = () => new MultipartFormDataContent
                    {
                        {new StringContent("GetNewLicense"), "Command"}
                    };
                    // The license text comes back as the string content of the response.
                    CommandResponse<string> response = await PostAsyncWithRetry<string>(createForm, true);
                    if (response != null)
                    {
                        if (response.Code == ResponseCodes.RequestSucceeded)
                        {
                            // A successful response with empty content installs nothing and falls
                            // through to the generic error message.
                            if (!string.IsNullOrEmpty(response.Content))
                            {
                                // The content is written to a temporary file because the callback
                                // expects a path; the file is deleted only after the callback's
                                // task completes.
                                var tempLicensePath = TempFileHelper.GetFile();
                                System.IO.File.WriteAllText(tempLicensePath, response.Content);
                                await setLicenseFunction.Invoke(tempLicensePath);
                                System.IO.File.Delete(tempLicensePath);
                                return new KeyValuePair<bool, string>(true, "Die Lizenz wurde erfolgreich aktualisiert");
                            }
                        }
                        else if (response.Code == ResponseCodes.NoDataFound)
                            return new KeyValuePair<bool, string>(false, "Es wurde keine neue Lizenz gefunden");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and then reported through the generic failure message below.
                _exceptionUtility?.LogException(ex, Environment.UserName);
            }
            // Shared fallback for no API key, a null response, an unexpected code, empty content
            // and any exception.
            return new KeyValuePair<bool, string>(false, "Während der Abfrage ist ein Fehler aufgetreten");
        }
    }
}
