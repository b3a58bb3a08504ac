using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Welbevik.Framework.Collections
{
    /// <summary>
    /// ObservableCollection that also relays the PropertyChanged of its items (sender = the item).
    /// </summary>
    public class ObservableCollectionNotifying<T> : ObservableCollection<T>
    {
        public event PropertyChangedEventHandler ItemPropertyChanged;

        public ObservableCollectionNotifying()
        {
        }

        /// <summary>
        /// A null sequence gives an empty collection. Items passed in are attached here, because
        /// the base constructor raises no CollectionChanged for them.
        /// </summary>
        public ObservableCollectionNotifying(IEnumerable<T> items) : base(items ?? new List<T>())
        {
            foreach (var item in this)
                Attach(item);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Move lists the same item in OldItems and NewItems, so it is detached and reattached
            // and stays hooked once.
            if (e.OldItems != null)
                foreach (T item in e.OldItems)
                    Detach(item);
            if (e.NewItems != null)
                foreach (T item in e.NewItems)
                    Attach(item);
            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Clear raises Reset without OldItems, so items are detached here, before the base removes
        /// them.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (var item in this)
                Detach(item);
            base.ClearItems();
        }

        private void Attach(T item)
        {
            // Items without PropertyChanged are kept but not relayed.
            if (item is INotifyPropertyChanged notifying)
                notifying.PropertyChanged += OnItemPropertyChanged;
        }

        private void Detach(T item)
        {
            if (item is INotifyPropertyChanged notifying)
                notifying.PropertyChanged -= OnItemPropertyChanged;
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke(sender, e);
        }
    }
}
