/*
 * Data shapes for the email part of a service reply, and for the result CheckEmailResponse returns
 * with the pre-approval id.
 */
using System.Collections.Generic;

namespace Welbevik.Archivar.DataExtern.Webservice.Response
{
    public class EmailResponses
    {
        public List<EmailResponse> Emails { get; set; }

        /// <summary>
        /// Copied unchanged into SendEmailResult, and null when the reply carries none.
        /// </summary>
        public int? PreApprovalId { get; set; }
    }

    public class EmailResponse
    {
        public int UserId { get; set; }

        public bool IsSent { get; set; }
    }

    public class SendEmailResult
    {
        /// <summary>
        /// Leaves ResponseResult at the enum's default value and PreApprovalId null.
        /// </summary>
        public SendEmailResult()
        {
        }

        public SendEmailResult(EmailResponseResult response, int? preApprovalId = null)
        {
            ResponseResult = response;
            PreApprovalId = preApprovalId;
        }

        public EmailResponseResult ResponseResult { get; set; }

        public int? PreApprovalId { get; set; }
    }
}
