using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Welbevik.Archivar.DataExtern.UI.Settings.Validation;
using Welbevik.Archivar.Settings.Extern;
using Welbevik.Framework.Collections;
using Welbevik.Framework.UI.MVVM;
using MahApps.Metro.Controls.Dialogs;

#pragma warning disable CS1591

namespace Welbevik.Archivar.DataExtern.UI.Settings
{
    /// <summary> 
    /// ViewModel for Department 
    /// </summary> 
    /// <seealso cref="Welbevik.Framework.UI.MVVM.ValidatableViewModelBaseSlim" /> 
    /// <seealso cref="IDepartmentViewModel" /> 
    public class DepartmentViewModel : ValidatableViewModelBaseSlim, IDepartmentViewModel
    {
        #region private member properties 

        /// <summary>
        /// Null when the one-argument constructor was used. Id and Name then return defaults and
        /// ignore writes.
        /// </summary>
        private readonly IResponsibleUserDepartment _department;
        /// <summary>
        /// The DepartmentValidation attribute on Name names this field as a string, so renaming the
        /// field breaks that link. The field stays null until a collection is supplied.
        /// </summary>
        private ObservableCollectionNotifying<IDepartmentViewModel> _departments;

        #endregion

        #region constructors 

        /// <summary> 
        /// Initializes a new instance of the <see cref="DepartmentViewModel"/> class. 
        /// </summary> 
        /// <param name="department">The department.</param> 
        public DepartmentViewModel(IResponsibleUserDepartment department, ref ObservableCollectionNotifying<IDepartmentViewModel> departments)
        {
            // Stores the caller's collection instance, so this view model sees groups added to or
            // removed from it later.
            _departments = departments;
            _department = department;
        }

        /// <summary> 
        /// Initializes a new instance of the <see cref="DepartmentViewModel"/> class. 
        /// </summary> 
        /// <param name="department">The department.</param> 
        public DepartmentViewModel(IResponsibleUserDepartment department)
        {
            _department = department;
        }

        #endregion constructors 

        #region interface properties and methods 

        /// <summary>
        /// Gets the department.
        /// </summary>
        public IResponsibleUserDepartment Department => _department;

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        public bool IsEmpty => _department == null;

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public int Id
        {
            // 0 when no department is wrapped.
            get => _department?.Id ?? 0;
            set
            {
                if (value == _department?.Id)
                    return;
                // Only a real change on a wrapped department marks the model dirty.
                if (_department != null)
                {
                    _department.Id = value;
                    SetDirtyOnPropertyChanged("Id");
                }
            }
        }

        /// <summary> 
        /// Gets or sets the name. 
        /// </summary> 
        /// <value>The name.</value> 
        [DepartmentValidation("_departments")]
        public string Name
        {
            get => _department?.Name;
            set
            {
                if (value == _department?.Name)
                    return;
                if (_department != null)
                {
                    _department.Name = value;
                    SetDirtyOnPropertyChanged("Name");
                    // TabTitle depends on Name, so its change is raised here as well.
                    OnPropertyChanged(nameof(TabTitle));
                }
            }
        }

        /// <summary>
        /// Gives a newly added group without a name a tab header until one is typed.
        /// </summary>
        public string TabTitle => !string.IsNullOrEmpty(Name) ? Name : "Neue Gruppe";

        /// <summary>
        /// Lets a view model created without the collection join it later for name validation.
        /// Always returns true.
        /// </summary>
        public bool SetDepartmentCollection(ref ObservableCollectionNotifying<IDepartmentViewModel> departments)
        {
            _departments = departments;
            return true;
        }

        /// <summary>
        /// Explicit interface member that forwards to the base class validation.
        /// </summary>
        Task IDepartmentViewModel.ValidateAsync() => ValidateAsync();
        #endregion interface properties and methods 
    }
}
