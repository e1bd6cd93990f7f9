/*
 * Provides an abstract ListView that keeps a list of model objects alongside their ListViewItems,
 * refreshes itself on a timer while visible, and sorts by clicked column. In virtual mode, Add and
 * Remove keep two parallel lists and two dictionaries in step, so index i in VirtualObjectList and
 * VirtualItemList always refers to the same pair. The retrieve and cache handlers answer the
 * control's requests from those lists. Subclasses supply UpdateView, which decides which objects
 * belong in the view, and FillListViewItem, which turns an object into cells. The timer calls
 * UpdateView through PerformUpdateView, and sorting reorders both lists together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.CompilerServices;


namespace Cynotor.Ng.Gui
{

    /// <summary>
    /// A shorthand for object-typed lists. Unlike the generic class, its defaults are non-virtual
    /// with no refresh timer.
    /// </summary>
    public abstract class SortableListView : SortableListView<object>
    {
        protected SortableListView(bool Virtual = false, int UpdateInterval = 0)
            : base(Virtual, UpdateInterval)
        { }
    }

    public abstract class SortableListView<T> : ListView
    {
        /// <summary>
        /// Holds the model objects in display order, kept index-aligned with VirtualItemList.
        /// </summary>
        private readonly List<T> VirtualObjectList;
        private readonly List<ListViewItem> VirtualItemList;
        /// <summary>
        /// The two dictionaries map each row object to its item and back, so VirtualSort can
        /// rebuild the object order from the sorted items.
        /// </summary>
        private readonly Dictionary<ListViewItem, T> ItemObjectDictionary;
        private readonly Dictionary<T, ListViewItem> ObjectItemDictionary;
        /// <summary>
        /// Holds the current sort column and order; ColumnClick and SortColumn change it, and the
        /// built-in Sort and VirtualSort both use it.
        /// </summary>
        private ListViewColumnSorter Sorter { get; set; }
        private Timer Timer { get; set; }

        public IEnumerable<T> VirtualItems { get { return VirtualObjectList; } }
        public int VirtualItemCount { get { return VirtualObjectList.Count; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetVirtualListSize(int value)
        {
            // If we are reducing the size of the list, make sure that the
            // selected index and the top index are not higher than the count.
            // Workaround from http://support.microsoft.com/kb/555892

            if (value < VirtualListSize)
            {
                // Shrinking example: with value 5 and the top row at 8, the index becomes
                // Math.Min(8, 4) = 4, so row 4 becomes the top row before the size drops.
                int iIndex = TopItem == null ? 0 : TopItem.Index;

                iIndex = Math.Min(iIndex, Math.Abs(value - 1));

                if (iIndex > 0)
                {
                    TopItem = Items[iIndex];
                }
            }

            try
            {
                VirtualListSize = value;
            }
            catch { VirtualListSize = value; }
        }

        /// <summary>
        /// The two lists and the two dictionaries exist only in virtual mode.
        /// </summary>
        protected SortableListView(bool Virtual = true, int UpdateInterval = 500)
        {
            // Double buffering with all painting in WM_PAINT reduces flicker during frequent
            // refreshes. EnableNotifyMessage routes window messages to OnNotifyMessage.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.EnableNotifyMessage, true);

            View = View.Details;
            FullRowSelect = true;
            Sorter = new ListViewColumnSorter();
            ListViewItemSorter = Sorter;

            ColumnClick += SortableListView_ColumnClick;

            if (Virtual)
            {
                VirtualMode = true;
                VirtualItemList = new List<ListViewItem>();
                VirtualObjectList = new List<T>();
                ItemObjectDictionary = new Dictionary<ListViewItem, T>();
                ObjectItemDictionary = new Dictionary<T, ListViewItem>();

                RetrieveVirtualItem += SortableListView_RetrieveVirtualItem;
                CacheVirtualItems += SortableListView_CacheVirtualItems;
            }

            // Intervals below 250 ms are raised to 250 ms; 0 or less creates no timer, so only
            // PerformUpdateView calls from outside refresh the list.
            if (UpdateInterval > 0)
            {
                if (UpdateInterval < 250)
                {
                    UpdateInterval = 250;
                }

                Timer = new Timer();
                Timer.Interval = UpdateInterval;
                Timer.Tick += Timer_Tick;

                // The timer is started only from the VisibleChanged handler, so nothing refreshes
                // until the control first becomes visible.
                VisibleChanged += SortableListView_VisibleChanged;
            }
        }

        /// <summary>
        /// BeginUpdate and EndUpdate hold back redrawing while UpdateView adds and removes many
        /// rows. Invalidate makes the refilled cells repaint.
        /// </summary>
        public void PerformUpdateView()
        {
            BeginUpdate();
            UpdateView();
            Invalidate();
            EndUpdate();
        }

        /// <summary>
        /// Makes the view match Items: unknown objects are added, and objects missing from Items
        /// are removed. Each Contains is a linear search over the current rows.
        /// </summary>
        public void HandleNewCollection(IEnumerable<T> Items)
        {
            List<T> lstNewObjects = new List<T>();

            foreach (var NewObject in Items)
            {
                // If that one is not in the ListView, add it!
                if (!VirtualItems.Contains(NewObject))
                {
                    Add(NewObject);
                }

                lstNewObjects.Add(NewObject);
            }

            // The Except result is copied first because Remove changes VirtualObjectList while it
            // is being enumerated.
            foreach (var Object in new List<T>(VirtualItems.Except(lstNewObjects)))
            {
                Remove(Object);
            }
        }

        private void SortableListView_VisibleChanged(object sender, EventArgs e)
        {
            // In the designer the timer is neither started nor stopped.
            if (!DesignMode)
            {
                if (Visible)
                {
                    if (!Timer.Enabled)
                    {
                        Timer.Start();
                    }
                }
                else
                {
                    // Do not update when the control is not visible to avoid waste of resources
                    if (Timer.Enabled)
                    {
                        Timer.Stop();

                        // Clear the items when not visible.
                        if (!VirtualMode)
                        {
                            Items.Clear();
                        }
                    }
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (Visible)
            {
                // lock(this) is re-entrant, so Add and Remove, which lock the same object, can be
                // called from UpdateView on this thread.
                lock (this)
                {
                    PerformUpdateView();
                }
            }
        }

        /// <summary>
        /// A duplicate object makes the dictionary Add throw ArgumentException after it has already
        /// been appended to VirtualObjectList. Passing a null item makes FillListViewItem create a
        /// fresh ListViewItem.
        /// </summary>
        public void Add(T Item)
        {
            lock (this)
            {
                VirtualObjectList.Add(Item);
                ListViewItem lvItem = null;
                FillListViewItem(ref lvItem, Item);
                VirtualItemList.Add(lvItem);
                ItemObjectDictionary.Add(lvItem, Item);
                ObjectItemDictionary.Add(Item, lvItem);
                SetVirtualListSize(VirtualObjectList.Count);
            }
        }

        public void Remove(T Item)
        {
            lock (this)
            {
                // The virtual size shrinks before the entry leaves the lists. An object that was
                // never added makes the dictionary lookup throw KeyNotFoundException.
                SetVirtualListSize(VirtualObjectList.Count - 1);

                var pListViewItem = ObjectItemDictionary[Item];
                ObjectItemDictionary.Remove(Item);
                ItemObjectDictionary.Remove(pListViewItem);
                VirtualItemList.Remove(pListViewItem);
                VirtualObjectList.Remove(Item);
            }
        }

        private void SortableListView_CacheVirtualItems(object sender, CacheVirtualItemsEventArgs e)
        {
            lock (this)
            {
                // Clamps the requested range to existing rows. For a request of 0 to 20 with 5
                // rows, only rows 0 to 4 are refilled.
                int min = Math.Max(0, e.StartIndex);
                int max = Math.Min(VirtualItemCount - 1, e.EndIndex);

                // Ensure that we have all the objects in the cache.
                for (int i = min; i <= max; i++)
                {
                    // The item is already created, so FillListViewItem updates it in place instead
                    // of replacing it. Exceptions from a fill are ignored, and the row keeps its
                    // old text.
                    var pItem = VirtualItemList[i];
                    var pObject = VirtualObjectList[i];
                    try
                    {
                        // Update with the latest data always!
                        FillListViewItem(ref pItem, pObject);
                    }
                    catch { }
                }
            }
        }

        private void SortableListView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            lock (this)
            {
                // For an index outside the list, e.Item stays unset.
                if (e.ItemIndex >= 0 && e.ItemIndex < VirtualItemCount)
                {
                    e.Item = VirtualItemList[e.ItemIndex];
                }
            }
        }

        protected abstract void UpdateView();
        protected abstract void FillListViewItem(ref ListViewItem ListViewItem, T Tag);

        /// <summary>
        /// Message 0x14 is never passed on to the base handler; all other messages are.
        /// </summary>
        protected override void OnNotifyMessage(Message m)
        {
            if (m.Msg != 0x14)
            {
                base.OnNotifyMessage(m);
            }
        }

        private void SortableListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the sorted column toggles between ascending and descending, and clicking
            // another column starts it ascending.
            if (e.Column == Sorter.SortColumn)
            {
                Sorter.Order = Sorter.Order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            }
            else
            {
                Sorter.SortColumn = e.Column;
                Sorter.Order = SortOrder.Ascending;
            }

            ListViewExtensions.SetSortIcon(this, Sorter.SortColumn, Sorter.Order);

            if (VirtualMode)
            {
                VirtualSort();
            }
            else
            {
                Sort();
            }
        }

        /// <summary>
        /// An out-of-range index is ignored. Unlike a column click, this always sorts ascending and
        /// never toggles.
        /// </summary>
        protected void SortColumn(int Index)
        {
            if (Index < 0 || Index >= Columns.Count)
            {
                return;
            }

            if (Index != Sorter.SortColumn)
            {
                Sorter.SortColumn = Index;
            }

            Sorter.Order = SortOrder.Ascending;
            ListViewExtensions.SetSortIcon(this, Sorter.SortColumn, Sorter.Order);

            if (VirtualMode)
            {
                VirtualSort();
                return;
            }

            Sort();
        }

        private void VirtualSort()
        {
            // Selection is tracked by item object, because row indices change during the sort.
            lock (this)
            {
                // Get the selected indices and the selected objects and store them so they can be reselected after the list is sorted
                List<ListViewItem> lstSelected = new List<ListViewItem>(SelectedIndices.Count);

                foreach (int iSelectedIndex in SelectedIndices)
                {
                    lstSelected.Add(VirtualItemList[iSelectedIndex]);
                }

                SelectedIndices.Clear();

                // Make sure that the items contain the latest view
                foreach (var pListViewItem in VirtualItemList)
                {
                    var pItem = pListViewItem;
                    try
                    {
                        // Update with the latest data always!
                        FillListViewItem(ref pItem, ItemObjectDictionary[pListViewItem]);
                    }
                    catch { }
                }

                // Only the items are sorted. VirtualObjectList is then rebuilt from the dictionary
                // in the same order, which keeps the two lists index-aligned.
                VirtualItemList.Sort(Sorter);
                VirtualObjectList.Clear();

                int iIndex = 0;
                List<int> lstIndices = new List<int>();

                foreach (var pListViewItem in VirtualItemList)
                {
                    VirtualObjectList.Add(ItemObjectDictionary[pListViewItem]);

                    // Each selected item's new index is recorded; lstSelected.Contains is a linear
                    // search per row.
                    if (lstSelected.Contains(pListViewItem))
                    {
                        lstIndices.Add(iIndex);
                    }

                    iIndex++;
                }

                foreach (var i in lstIndices)
                {
                    SelectedIndices.Add(i);
                }

                // The view scrolls only when exactly one row is selected, so multi-selections keep
                // the current scroll position.
                if (SelectedIndices.Count == 1)
                {
                    EnsureVisible(SelectedIndices[0]);
                }
            }
        }

        /// <summary>
        /// With no arguments, Format is used literally, so braces in plain text are not parsed.
        /// With arguments, "{0}/{1}" with 3 and 5 gives "3/5". A null Format becomes an empty
        /// string.
        /// </summary>
        public void SetListViewItemText(ListViewItem.ListViewSubItem SubItem, string Format, params object[] Args)
        {
            string sText = Format ?? string.Empty;

            if (Args != null && Args.Length > 0)
            {
                sText = string.Format(sText, Args);
            }

            // The text is assigned only when it changes, which avoids needless redraws of
            // unchanged cells on every refresh.
            if (SubItem.Text != sText)
            {
                SubItem.Text = sText;
            }
        }
    }
}
