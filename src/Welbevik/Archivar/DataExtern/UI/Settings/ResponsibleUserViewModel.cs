/*
 * Edits one responsible user's name, email and department list for a tabbed settings view, and
 * marks itself dirty on each change. The departments live in a private list that is seeded from
 * the view models passed in. They are written back to the model only when ResponsibleUser is read.
 */
#region Using Directives

using Welbevik.Archivar.Settings.Extern;
using Welbevik.Framework.Collections;
using Welbevik.Framework.UI.MVVM;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

#endregion

namespace Welbevik.Archivar.DataExtern.UI.Settings
{
	public class ResponsibleUserViewModel : ValidatableViewModelBaseSlim, IResponsibleUserViewModel
	{
		#region Variables

		private readonly IResponsibleUser _responsibleUser;
		private List<IDepartmentViewModel> _departments;

		#endregion

		#region Constructors

		public ResponsibleUserViewModel(IResponsibleUser responsibleUser,
										IEnumerable<IDepartmentViewModel> responsibleUserDepartments)
		{
			_responsibleUser = responsibleUser;

			// Keeps the passed departments that are not deleted and that match one of the user's
			// departments by both Name and Id. If the user or the passed list is null, the list
			// starts empty. Example: the user has (1,"A") and the passed list holds (1,"A") and
			// (2,"B"), so only (1,"A") stays.
			_departments = _responsibleUser.Departments != null ? responsibleUserDepartments != null ? responsibleUserDepartments.Where(rud => rud.State != ChangeState.Deleted && _responsibleUser.Departments.Any(d => rud.Name == d.Name && rud.Id == d.Id)).ToList() : null : null;

			if (_departments == null)
				_departments = new List<IDepartmentViewModel>();
		}

		#endregion

		#region Methods

		public void AddDepartment(IDepartmentViewModel department)
		{
			// Null and an entry whose Id and Name pair is already present are ignored, so nothing
			// is flagged dirty for them.
			if (department != null && !_departments.Any(d => d.Id == department.Id && d.Name == department.Name))
			{
				_departments.Add(department);

				SetDirtyOnPropertyChanged(nameof(Departments));
			}
		}

		public void RemoveDepartment(IDepartmentViewModel department)
		{
			if (department != null && _departments.Any(d => d.Id == department.Id && d.Name == department.Name))
			{
				_departments.Remove(department);

				SetDirtyOnPropertyChanged(nameof(Departments));
			}
		}

		Task IResponsibleUserViewModel.ValidateAsync()
			=> base.ValidateAsync();

		#endregion

		#region Properties

		public IResponsibleUser ResponsibleUser
		{
			get
			{
				// Select is deferred, so the model's Departments enumerates _departments whenever
				// it is read, including later adds and removes.
				_responsibleUser.Departments = _departments.Select(d => d.Department);

				return _responsibleUser;
			}
		}

		[Required(ErrorMessage = "Der Name des Zuständigen darf nicht leer sein.")]
		public string Name
		{
			get => _responsibleUser.Name;
			set
			{
				if (value == _responsibleUser.Name) return;

				_responsibleUser.Name = value;
				SetDirtyOnPropertyChanged(nameof(Name));
				OnPropertyChanged(nameof(TabTitle));
			}
		}

		public string TabTitle
		{
			get
			{
				if (!string.IsNullOrEmpty(Name)) return Name;

				return "Neuer Eintrag";
			}
		}

		[Required(ErrorMessage = "Die Email-Adresse des Zuständigen darf nicht leer sein.")]
		public string Email
		{
			get => _responsibleUser.Email;
			set
			{
				if (value == _responsibleUser.Email) return;

				_responsibleUser.Email = value;
				SetDirtyOnPropertyChanged(nameof(Email));
			}
		}

		/// <summary>
		/// A new collection is built from _departments on every read; AddDepartment and
		/// RemoveDepartment raise the change notification for it.
		/// </summary>
		public ObservableCollectionNotifying<IDepartmentViewModel> Departments
			=> new ObservableCollectionNotifying<IDepartmentViewModel>(_departments);

		#endregion
	}
}
