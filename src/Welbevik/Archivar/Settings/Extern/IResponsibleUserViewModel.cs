using Welbevik.Framework.Collections;
using Welbevik.Framework.UI.MVVM;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Settings.Extern
{
    /// <summary>
    /// View model for one responsible user in settings. ResponsibleUser is the underlying model.
    /// Departments is a notifying collection and is read-only; it is changed through AddDepartment
    /// and RemoveDepartment. State records the pending change until AcceptChanges resets it to
    /// none.
    /// </summary>
    public interface IResponsibleUserViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the model of this instance.
        /// </summary>
        IResponsibleUser ResponsibleUser { get; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; set; }
        /// <summary>
        /// Gets the title of the tab holding this instance.
        /// </summary>
        /// <value>
        /// The title of the tab.
        /// </value>
        string TabTitle { get; }
        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>
        /// The email.
        /// </value>
        string Email { get; set; }
        /// <summary>
        /// Gets a value indicating whether this instance is changed.
        /// </summary>
        bool IsChanged { get; }
        /// <summary>
        /// Gets or sets the state of the change.
        /// </summary>
        /// <value>
        /// The state of the change.
        /// </value>
        ChangeState State { get; set; }
        /// <summary>
        /// Accepts the changes and reset the <see cref="State" /> to none.
        /// </summary>
        void AcceptChanges();
        /// <summary>
        /// Gets a value indicating whether this instance has errors.
        /// </summary>
        bool HasErrors { get; }
        /// <summary>
        /// Validates the properties of this instance.
        /// </summary>
        Task ValidateAsync();
        /// <summary>
        /// Gets the departments.
        /// </summary>
        ObservableCollectionNotifying<IDepartmentViewModel> Departments { get; }
        /// <summary>
        /// Adds the department.
        /// </summary>
        /// <param name="department">The department.</param>
        void AddDepartment(IDepartmentViewModel department);
        /// <summary>
        /// Removes the department.
        /// </summary>
        /// <param name="department">The department.</param>
        void RemoveDepartment(IDepartmentViewModel department);
    }
}
