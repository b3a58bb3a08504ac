/*
 * Shapes the server's raw approval-state records, one per responsible user, and
 * ApprovalStatesRawResult wraps their list. EffectiveApprovalId picks the identifier that a record
 * belongs to.
 */
using Welbevik.Archivar.Settings.Extern;
using System;
using System.Collections.Generic;

namespace Welbevik.Archivar.DataExtern.Webservice
{
	[Serializable]
	public class ApprovalStateRawResult
	{
		public int Id { get; set; }

		public int ResponsibleUserId { get; set; }

		public string ApprovalComment { get; set; }

		public string PreApprovalComment { get; set; }

		public int? BelegNr { get; set; }

		public ApprovalStateEnum State { get; set; }

		public string Comment { get; set; }

		public ApprovalStateCommentEnum CommentState { get; set; }

		public string Name { get; set; }

		public string Email { get; set; }

		public string CreatedTime { get; set; }

		public string ModifiedTime { get; set; }

		public int? ApprovalId { get; set; }

		public int? PreApprovalId { get; set; }

		public bool IsPreApproval { get; set; }

		public int EffectiveApprovalId
		{
			get
			{
				// For pre-approvals, PreApprovalId must be set, because reading Value on a null
				// int? throws InvalidOperationException. Otherwise a missing ApprovalId yields 0.
				if (IsPreApproval)
				{
					return PreApprovalId.Value;
				}
				return (ApprovalId != null ? ApprovalId.Value : 0);
			}
		}
	}

	public class ApprovalStatesRawResult
	{
		public List<ApprovalStateRawResult> ApprovalStates { get; set; }
	}
}
