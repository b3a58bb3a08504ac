/*
 * Holds a parsed service reply as a payload of type T plus a result code. CheckEmailResponse reads
 * the payload as EmailResponses. If any email was not sent, it builds a German summary of the
 * failures and asks the user whether to continue, mapping the answer to a SendEmailResult;
 * otherwise it returns Success. Each of the three outcomes carries the reply's PreApprovalId.
 */
using Welbevik.Archivar.UIServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welbevik.Archivar.DataExtern.Webservice.Response
{
    public class CommandResponse<T>
    {
        public CommandResponse()
        {
        }

        public T Content { get; set; }

        public ResponseCodes Code { get; set; }

        public async Task<SendEmailResult> CheckEmailResponse(List<ResponsibleUser> responsibleUsers, IDialogService dialogService)
        {
            // When T is not EmailResponses the cast yields null, and the method returns Success
            // with a null PreApprovalId.
            var emailResponse = Content as EmailResponses;

            if (emailResponse?.Emails != null && emailResponse.Emails.Any() && emailResponse.Emails.Any(er => !er.IsSent))
            {
                // Example: three emails with one sent give "1 von 3 Email(s) versand." followed by
                // a newline.
                var message = emailResponse.Emails.Count(er => er.IsSent) + " von " + emailResponse.Emails.Count + " Email(s) versand." + System.Environment.NewLine;

                if (responsibleUsers != null)
                {
                    // Only users whose Id matches the UserId of an unsent email are named; unsent
                    // emails with no matching user are counted in the summary but not listed.
                    var responsibleFailedUsers = responsibleUsers.Where(ru => emailResponse.Emails.Any(er => !er.IsSent && er.UserId == ru.Id));
                    foreach (var user in responsibleFailedUsers)
                    {
                        message += "An " + user.Name + " (" + user.Email + ") konnte keine Mail verschickt werden." + System.Environment.NewLine;
                    }
                }
                else
                {
                    // Without a user list, each failed email is reported by its raw UserId.
                    var responsibleFailedUsers = emailResponse.Emails.Where(er => !er.IsSent);
                    foreach (var user in responsibleFailedUsers)
                    {
                        message += "An Benutzer mit der ID " + user.UserId + " konnte keine Mail verschickt werden." + System.Environment.NewLine;
                    }
                }

                if (await dialogService.ShowConfirmation(
                            "Fehler bei Emailversand",
                            message + "Möchten Sie trotzdem mit dem Prozess fortfahren?"))
                {
                    return new SendEmailResult(EmailResponseResult.FailedButContinueProcess, emailResponse.PreApprovalId);
                }
                else
                {
                    return new SendEmailResult(EmailResponseResult.UserAbortProcess, emailResponse.PreApprovalId);
                }
            }
            return new SendEmailResult(EmailResponseResult.Success, emailResponse?.PreApprovalId);
        }
    }
}
