/*
 * Models one approval or pre-approval row for display: invoice data plus a list of per-user
 * states, whose combined result is derived in State. Both constructors set ShouldDisplay to false
 * and start with an empty state list, and the full constructor adds one ResponsibleUserState only
 * when a user name is supplied. The Display* properties turn raw values into strings, where null
 * or empty means nothing to show. SetFilePath must run before ShowProcessDocumentLink can return
 * true, because it fills FilePath through GetEffectiveFilePath.
 */
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Settings.Extern;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welbevik.Archivar.DataExtern.Webservice
{
	public class Approval
	{
		public Approval()
		{
			ResponsibleUserStates = new List<ResponsibleUserState>();
			ShouldDisplay = false;
		}

		public Approval(
			bool isPreApproval,
			int id,
			int stateId,
			int responsibleUserId,
			string approvalComment,
			string preApprovalComment,
			int documentNr,
			string name,
			string email,
			ApprovalStateEnum state,
			string comment,
			ApprovalStateCommentEnum commentState,
			string created,
			string modified)
		{
			Id = id;
			ApprovalComment = approvalComment;
			PreApprovalComment = preApprovalComment;
			DocumentNr = documentNr;
			IsPreApproval = isPreApproval;

			ResponsibleUserStates = new List<ResponsibleUserState>();
			// Rows without a user name give an approval with no states, which State reports as
			// NotFound.
			if (!string.IsNullOrEmpty(name))
			{
				ResponsibleUserStates.Add(new ResponsibleUserState(isPreApproval, stateId, responsibleUserId, name, email, state, comment, commentState, created, modified));
			}
			ShouldDisplay = false;
		}

		public List<ResponsibleUserState> ResponsibleUserStates { get; set; }

		public int Id { get; set; }

		public bool IsPreApproval { get; set; }

		public string ApprovalComment { get; set; }

		public string PreApprovalComment { get; set; }

		public int DocumentNr { get; set; }

		public string Vendor { get; set; }

		public DateTime InvoiceDate { get; set;}

		public string InvoiceNr { get; set; }

		public decimal? Amount { get; set; }

		public decimal? FwAmount { get; set; }

		public decimal? Saldo { get; set; }

		public string Currency { get; set; }

		public string LastUserChanged { get; set; }

		public bool ShouldDisplay { get; set; }

		public ApprovalStateEnum State
		{
			get
			{
				// Precedence: no states or any NotFound gives NotFound, then all Approved gives
				// Approved, then any Open gives Open, and anything else is Unapproved. For
				// example, [Approved, Open] is Open and [Approved, Unapproved] is Unapproved.
				if (ResponsibleUserStates == null || ResponsibleUserStates.Count == 0 || ResponsibleUserStates.Any(r => r.State == ApprovalStateEnum.NotFound))
				{
					return ApprovalStateEnum.NotFound;
				}

				if (ResponsibleUserStates.All(rus => rus.State == ApprovalStateEnum.Approved))
				{
					return ApprovalStateEnum.Approved;
				}
				else if (ResponsibleUserStates.Any(r => r.State == ApprovalStateEnum.Open))
				{
					return ApprovalStateEnum.Open;
				}

				return ApprovalStateEnum.Unapproved;
			}
		}

		public bool IsApproved
		{
			get
			{
				return State == ApprovalStateEnum.Approved;
			}
		}

		public bool IsFilteredOut { get; set; }

		public string FilePath { get; set; }

		public string DisplayInvoiceDate
		{
			get
			{
				// An unset InvoiceDate stays at DateTime.MinValue and shows as empty.
				return InvoiceDate == DateTime.MinValue ? "" : InvoiceDate.ToString("dd.MM.yyyy");
			}
		}

		public decimal? DisplayAmount
		{
			get
			{
				// The foreign amount wins only when it is non-null and non-zero, so FwAmount 0
				// with Amount 120.5 gives 120.5.
				return (FwAmount.GetValueOrDefault() != 0 ? FwAmount : Amount);
			}
		}

		public string AmountCurrency
		{
			get
			{
				if (!DisplayAmount.HasValue)
				{
					return null;
				}

				// N2 uses the current culture with two decimals, so currency EUR and 1234.5 give
				// "EUR 1,234.50" under an English culture.
				return !string.IsNullOrWhiteSpace(Currency) ? (Currency + " " + DisplayAmount.Value.ToString("N2")) : DisplayAmount.Value.ToString("N2");
			}
		}

		public string DisplayDocumentNr
		{
			get
			{
				return DocumentNr > 0 ? DocumentNr.ToString() : null;
			}
		}

		public bool ShowProcessDocumentLink
		{
			get
			{
				return IsPreApproval && !string.IsNullOrEmpty(FilePath) && DocumentNr <= 0;
			}
		}

		public string DisplayAllComments
		{
			get
			{
				// The two parts are joined without a separator. C# treats null operands as empty
				// text, so two missing comments give an empty string rather than null.
				return DisplayApprovalComment + DisplayPreApprovalComment;
			}
		}

		public string DisplayApprovalComment
		{
			get
			{
				// Only the platform's Environment.NewLine sequence is replaced by a space.
				return !string.IsNullOrEmpty(ApprovalComment) ? ApprovalComment.Replace(Environment.NewLine, " ") : null;
			}
		}

		public string DisplayPreApprovalComment
		{
			get
			{
				return !string.IsNullOrEmpty(PreApprovalComment) ? PreApprovalComment.Replace(Environment.NewLine, " ") : null;
			}
		}

		public void SetFilePath(DateTime currentMandantStartDate, string currentMandantFilingPath, string currentMandantPrivateFilingPath, string previousMandantFilingPath, string previousMandantPrivateFilingPath)
		{
			FilePath = GetEffectiveFilePath(currentMandantStartDate, currentMandantFilingPath, currentMandantPrivateFilingPath, previousMandantFilingPath, previousMandantPrivateFilingPath);
		}

		public string GetEffectiveFilePath(DateTime currentMandantStartDate, string currentMandantFilingPath, string currentMandantPrivateFilingPath, string previousMandantFilingPath, string previousMandantPrivateFilingPath)
		{
			// Pre-approvals without a document number are filed under their Id, and everything
			// else under the document number together with a private path.
			if (IsPreApproval && DocumentNr <= 0)
			{
				// The previous mandant's path is used when the invoice predates the current start
				// date and that path is set. An unset InvoiceDate is MinValue, so it goes to the
				// previous path whenever one exists.
				return (InvoiceDate < currentMandantStartDate && !string.IsNullOrEmpty(previousMandantFilingPath)
					? PelriroFilingHelper.GetEffectivePreApprovalFilePath(Id, previousMandantFilingPath)
					: PelriroFilingHelper.GetEffectivePreApprovalFilePath(Id, currentMandantFilingPath));
			}
			else
			{
				return (InvoiceDate < currentMandantStartDate && !string.IsNullOrEmpty(previousMandantFilingPath)
					? PelriroFilingHelper.GetEffectiveFilePath(DocumentNr.ToString(), previousMandantFilingPath, previousMandantPrivateFilingPath)
					: PelriroFilingHelper.GetEffectiveFilePath(DocumentNr.ToString(), currentMandantFilingPath, currentMandantPrivateFilingPath));
			}
		}
	}
}
