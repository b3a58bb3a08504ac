/*
 * Holds one responsible user's state within an approval, with flags and display strings derived
 * from State, CommentState, Comment and the two timestamps. The constructor turns the created and
 * modified strings into DateTime values through TryParseDate.
 */
using Welbevik.Archivar.Settings.Extern;
using System;
using System.Globalization;

namespace Welbevik.Archivar.DataExtern.Webservice
{
	public class ResponsibleUserState
	{
		public bool IsFilteredOut { get; set; }

		public bool HideRestartApproval { get; set; }

		public bool ShowCommentStateCompleted
		{
			get
			{
				// Completed and Reset both need a non-empty comment on an approved state and
				// differ only in CommentState, so at most one of them is true at a time.
				return !string.IsNullOrEmpty(Comment) && this.State == ApprovalStateEnum.Approved && this.CommentState == ApprovalStateCommentEnum.Open;
			}
		}

		public bool ShowCommentStateReset
		{
			get
			{
				return !string.IsNullOrEmpty(Comment) && this.State == ApprovalStateEnum.Approved && this.CommentState == ApprovalStateCommentEnum.Completed;
			}
		}

		public string DisplayComment
		{
			get
			{
				// Never null: a missing comment gives an empty string, and surrounding whitespace
				// is dropped.
				return Comment?.Trim() ?? "";
			}
		}

		public ResponsibleUserState(bool isPreApproval, int stateId, int responsibleUserId, string name, string email, ApprovalStateEnum state, string comment, ApprovalStateCommentEnum commentState, string created, string modified, bool hideRestartApproval = false)
		{
			IsPreApproval = isPreApproval;
			Id = stateId;
			ResponsibleUserId = responsibleUserId;
			Name = name;
			Email = email;
			State = state;
			Comment = comment;
			CommentState = commentState;
			HideRestartApproval = hideRestartApproval;

			DateTime createdTime;
			// Unparsable or null timestamps become DateTime.MinValue, which the display properties
			// show as empty. The server's and the files' formats are read in any culture, others
			// with the current culture.
			if (TryParseDate(created, out createdTime))
				Created = createdTime;
			else
				Created = DateTime.MinValue;

			DateTime modifiedTime;
			if (TryParseDate(modified, out modifiedTime))
				Modified = modifiedTime;
			else
				Modified = DateTime.MinValue;
		}

		/// <summary>
		/// The server sends "yyyy-MM-dd HH:mm:ss"; exported files hold DisplayCreated/DisplayModified.
		/// </summary>
		private static bool TryParseDate(string value, out DateTime date)
		{
			// The exact formats are tried first. The "dd.MM.yy HH:mm" form matches the Display*
			// output, which drops seconds, so a time read back from it has lost them.
			return DateTime.TryParseExact(value, new[] { "yyyy-MM-dd HH:mm:ss", "dd.MM.yy HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
				|| DateTime.TryParse(value, out date);
		}

		public bool IsApproved
		{
			get
			{
				return State == ApprovalStateEnum.Approved;
			}
		}

		public bool IsPreApproval { get; set; }

		public int ResponsibleUserId { get; set; }

		public int Id { get; set; }

		public string Name { get; set; }

		public string Email { get; set; }

		public string DisplayEmail
		{
			get
			{
				// An empty address becomes null, like the other display values.
				if (!string.IsNullOrEmpty(Email))
				{
					return Email;
				}
				return null;
			}
		}

		public ApprovalStateEnum State { get; set; }

		public ApprovalStateCommentEnum CommentState { get; set; }

		public string Comment { get; set; }

		public DateTime Created { get; set; }

		public string DisplayCreated
		{
			get
			{				
				// Besides MinValue, one fixed instant is also shown as empty.
				return (Created == DateTime.MinValue || Created == new DateTime(2020, 6, 11, 11, 47, 20)) ? "" : Created.ToString("dd.MM.yy HH:mm");
			}
		}

		public DateTime Modified { get; set; }

		public string DisplayModified
		{
			get
			{				
				// Hidden when unset, at one fixed instant, or when equal to Created on a state
				// that is not approved. An approved state shows Modified even when it equals
				// Created.
				return (((Modified == Created && State != ApprovalStateEnum.Approved)) || Modified == DateTime.MinValue || Modified == new DateTime(2020, 6, 11, 11, 46, 44)) ? "" : Modified.ToString("dd.MM.yy HH:mm");
			}
		}
	}
}
