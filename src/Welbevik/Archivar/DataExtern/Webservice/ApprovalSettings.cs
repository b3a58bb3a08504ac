/*
 * Holds the responsible users and departments as observable collections, and both start null
 * because the constructor sets neither.
 */
using System.Collections.ObjectModel;

namespace Welbevik.Archivar.DataExtern.Webservice
{
	public class ApprovalSettings
	{
		public ApprovalSettings()
		{

		}

		public ObservableCollection<ResponsibleUser> ResponsibleUsers { get; set; }

		public ObservableCollection<ResponsibleUserDepartment> Departments { get; set; }
	}
}
