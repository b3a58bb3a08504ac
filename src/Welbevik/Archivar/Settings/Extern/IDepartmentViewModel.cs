using Welbevik.Framework.Collections;
using Welbevik.Framework.UI.MVVM;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Settings.Extern
{
    /// <summary>
    /// View model for one department. Department is the underlying model, and IsEmpty marks an
    /// entry with no values entered. State records the pending change until AcceptChanges resets it
    /// to none. SetDepartmentCollection takes the collection by ref, so an implementation may
    /// replace the caller's reference, and it reports the outcome as a bool.
    /// </summary>
    public interface IDepartmentViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the model of this instance.
        /// </summary>
        IResponsibleUserDepartment Department { get; }
        /// <summary>
        /// Gets a value indicating whether this instance has any entered value.
        /// </summary>
        bool IsEmpty { get; }
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        int Id { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; set; }
        /// <summary>
        /// Gets the title tab.
        /// </summary>
        /// <value>
        /// The title tab.
        /// </value>
        string TabTitle { get; }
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
        /// Sets the department collections.
        /// </summary>
        /// <param name="departments">The departments collection.</param>
        /// <returns></returns>
        bool SetDepartmentCollection(ref ObservableCollectionNotifying<IDepartmentViewModel> departments);
    }
}
