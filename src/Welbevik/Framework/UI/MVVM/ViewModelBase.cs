using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Welbevik.Framework.UI.MVVM
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged and carries the busy flag.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private bool _isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Setting the same value raises nothing.
                if (_isBusy == value)
                    return;
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Without an argument the caller's member name is used, so property setters can call this
        /// bare.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
