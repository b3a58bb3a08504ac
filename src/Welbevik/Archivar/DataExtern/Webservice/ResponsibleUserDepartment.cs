/*
 * Id and name of a department, implementing IResponsibleUserDepartment so that ResponsibleUser can
 * expose it through that interface.
 */
using Welbevik.Archivar.Settings.Extern;

namespace Welbevik.Archivar.DataExtern.Webservice
{
	public class ResponsibleUserDepartment : IResponsibleUserDepartment
	{
		public ResponsibleUserDepartment()
		{

		}

		public int Id { get; set; }

		public string Name { get; set; }
	}
}
