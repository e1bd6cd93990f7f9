/*
 * Holds an app-wide list of tag names, each with a collection of string values the user can check.
 * CheckableObservableCollection wraps every value in a CheckWrapper and keeps a ListCollectionView
 * filtered to the checked wrappers; setting a wrapper's IsChecked calls back to its owning
 * collection to refresh that view. TagValuesByTag and the wrappers raise PropertyChanged, so bound
 * WPF controls follow replaced collections and changed values.
 */
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;

namespace ZENNETRA
{
    using System.ComponentModel;
    using System.Windows.Data;

    public static class TagValuesFolder
    {
        /// <summary>
        /// Static, so one list is shared by every user of the class; adds and removes raise
        /// CollectionChanged for bound views.
        /// </summary>
        public static ObservableCollection<TagValuesByTag> AllTagValues = new ObservableCollection<TagValuesByTag>();

        
        public class TagValuesByTag : INotifyPropertyChanged
        {
            public TagValuesByTag()
            {
                // Items is never null after construction, while CheckedItems stays null until it
                // is assigned.
                Items = new CheckableObservableCollection<string>();
            }

            public string TagName { get; set; }
            private CheckableObservableCollection<string> items;
            private ObservableCollection<TagValueItem> checkedItems;

            public CheckableObservableCollection<string> Items
            {
                get
                {
                    return this.items;
                }
                set
                {
                    this.items = value;
                    this.OnPropertyChanged("Items");
                }
            }

            public ObservableCollection<TagValueItem> CheckedItems
            {
                get
                {
                    return this.checkedItems;
                }
                set
                {
                    this.checkedItems = value;
                    this.OnPropertyChanged("CheckedItems");
                }
            }

            #region Implementation of INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged(string propertyName)
            {
                // Copying the handler to a local keeps a concurrent unsubscribe from nulling it
                // between the check and the call.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            #endregion
            

            /// <summary>
            /// Pairs a name with a grey value; setting GreyedValue raises PropertyChanged for it.
            /// </summary>
            public class TagValueItem : INotifyPropertyChanged
            {
                public string Name { get; set; }
                private double greyedValue { get; set; }
                public double GreyedValue
                {
                    set
                    {
                        greyedValue = value;
                        OnPropertyChanged("GreyedValue");
                    }
                }

                public event PropertyChangedEventHandler PropertyChanged;
                void OnPropertyChanged(string name)
                {
                    if(PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        public class CheckWrapper<T> : INotifyPropertyChanged
        {
            readonly CheckableObservableCollection<T> _parent;

            /// <summary>
            /// The parent must be non-null, since every IsChecked set calls its Refresh.
            /// </summary>
            public CheckWrapper(CheckableObservableCollection<T> parent)
            {
                this._parent = parent;
            }

            public double GreyedValue
            {
                set
                {
                    this.OnPropertyChanged("GreyedValue");
                }
            }

            private T _value;
            public T Value
            {
                get
                {
                    return this._value;
                }
                set
                {
                    this._value = value;
                    this.OnPropertyChanged("Value");
                }
            }

            private bool _isChecked;
            public bool IsChecked
            {
                get
                {
                    return this._isChecked;
                }
                set
                {
                    // The field is set before refreshing, so the view's filter reads the new
                    // state.
                    this._isChecked = value;
                    this.CheckChanged();
                    this.OnPropertyChanged("IsChecked");
                }
            }

            private void CheckChanged()
            {
                this._parent.Refresh();
            }

            #region Implementation of INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            #endregion

        }

        public class CheckableObservableCollection<T> : ObservableCollection<CheckWrapper<T>>
        {
            readonly ListCollectionView _selected;

            public CheckableObservableCollection()
            {
                // The view tracks this collection itself; its filter casts each item to
                // CheckWrapper<T> and keeps those whose IsChecked is true.
                this._selected = new ListCollectionView(this)
                {
                    Filter = checkObject => ((CheckWrapper<T>)checkObject).IsChecked
                };
            }

            public void Add(T item, bool isChecked)
            {
                // Setting IsChecked in the initializer already refreshes the view once, before the
                // wrapper is added to the collection.
                var check = new CheckWrapper<T>(this) { Value = item, IsChecked = isChecked };
                this.Add(check);
            }

            /// <summary>
            /// Re-applies the filter; a changed IsChecked leaves the collection itself unchanged,
            /// so the view has no collection event to re-filter on.
            /// </summary>
            internal void Refresh()
            {
                this._selected.Refresh();
            }

        }
    }
}
