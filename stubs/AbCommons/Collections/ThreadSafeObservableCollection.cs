// Stand-in for the maker's AbCommons.Collections.ThreadSafeObservableCollection: an
// ObservableCollection that any thread may change (changes are made under a lock and reported on
// the GUI thread) and that XmlSerializer can write.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using AbCommons.Helper;

namespace AbCommons.Collections
{
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly object _lock = new object();

        protected override void InsertItem(int index, T item)
        {
            lock (_lock) base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            lock (_lock) base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            lock (_lock) base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            lock (_lock) base.ClearItems();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            ViewHelper.ExecuteOnGuiThread(() => base.OnCollectionChanged(e));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            ViewHelper.ExecuteOnGuiThread(() => base.OnPropertyChanged(e));
        }
    }
}
