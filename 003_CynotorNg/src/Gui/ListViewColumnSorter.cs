using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Cynotor.Ng.Gui
{
    /// <summary>
    /// This class is an implementation of the 'IComparer' interface.
    /// </summary>
    public class ListViewColumnSorter : IComparer<ListViewItem>, IComparer
    {
        /// <summary>
        /// Stores the column number for which this column sorter is invoked.
        /// </summary>
        private int ColumnToSort;

        /// <summary>
        /// Stores the sort-order for the invoking column.
        /// </summary>
        private SortOrder OrderOfSort;

        /// <summary>
        /// Case insensitive comparer object.
        /// </summary>
        private CaseInsensitiveComparer ObjectCompare;
      
       
        /// <summary>
        /// Initializes a new instance of the ListViewColumnSorter class.
        /// </summary>
        public ListViewColumnSorter()
        {
            // Initialize the column to '0'.
            ColumnToSort = 0;
      
            // Initialize the sort order to 'none'.
            OrderOfSort = SortOrder.None;

            ObjectCompare = new CaseInsensitiveComparer();
        
        }

        #region IComparer Members

        public int Compare(object x, object y)
        {
            return Compare(x as ListViewItem, y as ListViewItem);
        }

        /// <summary>
        /// With no sort order set, every item compares as equal, so the list keeps its insertion
        /// order.
        /// </summary>
        public int Compare(ListViewItem listviewX, ListViewItem listviewY)
        { 
            // Return '0' to indicate they are equal.
            if (OrderOfSort == SortOrder.None) 
            {
                return 0;
            }

            // Null, or an item that is not a ListViewItem in the non-generic overload, compares
            // equal instead of throwing.
            if (listviewX == null || listviewY == null)
            {
                return 0;
            }

            // Compare the two items.
            string x = listviewX.SubItems[ColumnToSort].Text;
            string y = listviewY.SubItems[ColumnToSort].Text;
            // Compares cell text with a natural ordering that ignores case, so text ordering
            // decides numeric columns too. Formatted counts like "1,200" compare as text, and
            // blank zero cells compare as empty strings.
            int compareResult = x.CompareToLogical(y, true);


            // Calculate correct return value based on object comparison
            switch (OrderOfSort)
            {
                case SortOrder.Ascending:
                    return compareResult;
                case SortOrder.Descending:
                    // Descending simply negates the ascending result. Equal items stay equal in
                    // either direction.
                    return -compareResult;
                default:
                    // Return '0' to indicate they are equal.
                    return 0;
            }
        }

        
        #endregion

        /// <summary>
        /// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
        /// </summary>
        public int SortColumn
        {
            set
            {
                ColumnToSort = value;
            }
            get
            {
                return ColumnToSort;
            }
        }

        /// <summary>
        /// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
        /// </summary>
        public SortOrder Order
        {
            set
            {
                OrderOfSort = value;
            }
            get
            {
                return OrderOfSort;
            }
        }
    }
}
