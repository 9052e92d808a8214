// Stand-in for the maker's AbCommons.Collections.ThreadSafeObservableCollection: an
// ObservableCollection that any thread may change (each change is made on the GUI thread, under a
// lock, so bound views see it there) and that XmlSerializer can write.
using System.Collections.ObjectModel;
using AbCommons.Helper;

namespace AbCommons.Collections
{
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly object _lock = new object();

        protected override void InsertItem(int index, T item) => Change(() => base.InsertItem(index, item));

        protected override void RemoveItem(int index) => Change(() => base.RemoveItem(index));

        protected override void SetItem(int index, T item) => Change(() => base.SetItem(index, item));

        protected override void ClearItems() => Change(() => base.ClearItems());

        private void Change(System.Action change)
        {
            ViewHelper.ExecuteOnGuiThread(() =>
            {
                lock (_lock)
                    change();
            });
        }
    }
}
