/*
 * Shows one column whose header text points users to the tcp/ssl controls; both overrides below
 * are empty, so this class never puts rows into the list.
 */
namespace Cynotor.Ng.Gui
{
    using System.Windows.Forms;

    public class ConnectionInfoControl : SortableListView<ConnectionListViewObject>
    {
        public ConnectionInfoControl() : base(true, 500)
        {

            View = View.Details;
            Columns.Add( "Deleted and obsolete control use tcp/ssl controls instead" , 280);
           
        }

        protected override void FillListViewItem(ref ListViewItem ListViewItem, ConnectionListViewObject Tag)
        {
           
        }

        protected override void UpdateView()
        {
          
        }

    }

    /// <summary>
    /// Row type for ConnectionInfoControl; no code shown reads or writes Dummy.
    /// </summary>
    public class ConnectionListViewObject
    {
        public string Dummy;

        public ConnectionListViewObject()
        { }
    }
}
