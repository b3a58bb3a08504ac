/*
 * Represents a responsible user with departments and exposes them to IResponsibleUser through an
 * explicit interface property backed by the same list.
 */
using Welbevik.Archivar.Settings.Extern;
using System.Collections.Generic;
using System.Linq;

namespace Welbevik.Archivar.DataExtern.Webservice
{
	public class ResponsibleUser : IResponsibleUser
	{
		public bool IsFilteredOut { get; set; }

		public bool SendEmail { get; set; }

		public string DepartmentsString
		{
			get
			{
				// A null or empty department list gives null; otherwise the names are joined with
				// a comma and a space, as in "Sales, Finance".
				return (Departments != null && Departments.Any() ? string.Join(", ", Departments.Select(d => d.Name)) : null);
			}
		}

		public ResponsibleUser()
		{
			Departments = new List<ResponsibleUserDepartment>();
		}

		public int Id { get; set; }

		public string Name { get; set; }

		public string Email { get; set; }

		public List<ResponsibleUserDepartment> Departments { get; set; }

		IEnumerable<IResponsibleUserDepartment> IResponsibleUser.Departments
		{
			get
			{
				return Departments;
			}
			set
			{
				// Each item is cast to ResponsibleUserDepartment, so any other implementation
				// throws InvalidCastException, and a null value sets the list to null.
				Departments = value != null ? value.Select(d => (ResponsibleUserDepartment)d).ToList() : null;
			}
		}
	}
}
