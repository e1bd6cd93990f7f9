using System;
using System.Collections;
using System.Windows.Data;

namespace ZENNETRA
{
    /// <summary>
    /// The WPF part of TagValuesFolder.CheckableObservableCollection: the filtered view of its checked
    /// items, kept here so the data classes load without WPF.
    /// </summary>
    static class CheckedItemsView
    {
        public static Action Create(IList collection, Predicate<object> filter)
        {
            var view = new ListCollectionView(collection) { Filter = filter };
            return view.Refresh;
        }
    }
}
