using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Welbevik.Framework.UI.MVVM
{
    /// <summary>
    /// View model that records its pending change (State, IsChanged) and validates the
    /// DataAnnotations attributes of its properties (HasErrors, GetErrors).
    /// </summary>
    public abstract class ValidatableViewModelBaseSlim : ViewModelBase, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();
        private ChangeState _state;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public ChangeState State
        {
            get => _state;
            set
            {
                // Assigning the same state raises nothing.
                if (_state == value)
                    return;
                _state = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        public virtual bool IsChanged => State != ChangeState.None;

        public bool HasErrors => _errors.Count > 0;

        public virtual string DisplayName => GetType().Name;

        /// <summary>
        /// Raises the change of the property and marks the model as modified, unless it is added or deleted.
        /// </summary>
        protected void SetDirtyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Only None turns into Modified; any other state is kept through later edits.
            if (State == ChangeState.None)
                State = ChangeState.Modified;
            OnPropertyChanged(propertyName);
        }

        public void AcceptChanges()
        {
            State = ChangeState.None;
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null or empty name asks for the errors of the whole object, as
            // INotifyDataErrorInfo defines.
            if (string.IsNullOrEmpty(propertyName))
                return _errors.Values.SelectMany(e => e).ToList();
            return _errors.TryGetValue(propertyName, out var errors) ? errors : new List<string>();
        }

        /// <summary>
        /// Validates each property that carries validation attributes.
        /// </summary>
        public Task ValidateAsync()
        {
            // Indexers are skipped, because GetValue would need index arguments for them.
            var properties = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.GetCustomAttributes<ValidationAttribute>(true).Any());
            foreach (var property in properties)
            {
                var results = new List<ValidationResult>();
                Validator.TryValidateProperty(property.GetValue(this), new ValidationContext(this) { MemberName = property.Name }, results);
                // Old errors are dropped first, so a property that now passes loses its entry.
                // ErrorsChanged fires only if the property had errors before or has them now.
                var hadErrors = _errors.Remove(property.Name);
                if (results.Count > 0)
                    _errors[property.Name] = results.Select(r => r.ErrorMessage).ToList();
                if (hadErrors || results.Count > 0)
                    ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(property.Name));
            }
            OnPropertyChanged(nameof(HasErrors));
            // The validation runs synchronously; the Task only suits async callers.
            return Task.CompletedTask;
        }
    }
}
