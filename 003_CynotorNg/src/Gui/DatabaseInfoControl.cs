/*
 * Lists connection-pool statistics from two pool implementations in one sortable table, one row
 * per pool. UpdateView takes both snapshots under the shared synchronization lock and adds rows
 * for pools not yet listed. It then refreshes or wraps the older pool's entries and removes rows
 * whose pool no longer appears. FillListViewItem turns one statistics object into ten column
 * texts, either building a new item or rewriting an existing one, so its sub-item order must match
 * the column order set in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Cynotor.Ng.Database.Dbs;
using Cynotor.Ng.DbsV2.ConnectionPool;

namespace Cynotor.Ng.Gui
{
    using ConnectionPoolStatistics = Cynotor.Ng.DbsV2.ConnectionPool.ConnectionPoolStatistics;
    public class DatabaseInfoControl : SortableListView<ConnectionPoolStatistics>
    {
        public DatabaseInfoControl() : base( true, 500)
        {
            View = View.Details;
            Columns.Add("Database", 100);
            Columns.Add("Type", 65);
            Columns.Add("PoolSize", 55 ).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Connected", 65).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Free", 40).TextAlign = HorizontalAlignment.Right;
            Columns.Add("In Use (Max)", 65).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Queries", 50).TextAlign = HorizontalAlignment.Right;
            Columns.Add("/Second", 55).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Avg Duration", 65).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Last Connect Error", 500);
            FullRowSelect = true;
        }

        /// <summary>
        /// Exposes the Database column width so a caller can read and restore it.
        /// </summary>
        public int DatabaseWidth
        {
            get { return Columns[0].Width; }
            set { Columns[0].Width = value; }
        }

        protected override void UpdateView()
        {
            // Collects every entry seen in this pass; anything in VirtualItems that is not
            // collected here is removed at the end.
            var stats = new List<ConnectionPoolStatistics>();
            IEnumerable<ConnectionPoolStatistics> Statistics;
            IEnumerable<TDbsStats> v1Databases;
            // Both snapshots are read inside one lock so they describe the same moment, and the
            // list itself is changed only after the lock is released.
            lock( cynotor.ng.synchronization)
            {
                Statistics = ConnectionPoolImplementation.Instance.GetStatistics();
                v1Databases = cynotor.ng.dbs.connectionpool.GetStatistics();
            }

            foreach (ConnectionPoolStatistics stat in Statistics)
            {
                stats.Add(stat);
                // Only entries not already listed are added, so an existing entry is never added a
                // second time.
                if (!VirtualItems.Contains(stat))
                    Add(stat);
            }


            foreach( var Dbs in v1Databases)
            {
                // Matches an older-pool entry to an existing row by comparing pool references, so
                // the same pool keeps one row across refreshes.
                var Cps = VirtualItems.Where(d => d.SystemReferenceConnectionPool == Dbs.FrameworkReferenceConnectionPool).FirstOrDefault();
             
                if ( Cps == null)
                {
                    // A pool seen for the first time is wrapped in a new statistics object;
                    // otherwise CopyValues refreshes the existing object in place so the row keeps
                    // the same object.
                    Cps = new ConnectionPoolStatistics( Dbs);
                    Add( Cps);
                }
                else
                {
                    Cps.CopyValues( Dbs);
                }

                stats.Add( Cps);
            }

            // Except uses the default equality of the statistics objects; e.g. with three rows
            // listed and only two collected in this pass, the third row is removed.
            var DeletedStats = new List<ConnectionPoolStatistics>(VirtualItems.Except(stats));

            // remove deleted stats
            foreach (ConnectionPoolStatistics stat in DeletedStats)
                Remove(stat);

        }

        protected override void FillListViewItem(ref ListViewItem ListViewItem, ConnectionPoolStatistics Tag)
        {
            // A null item means the row is new, so all ten sub-items are appended in column order;
            // otherwise the existing sub-items are rewritten by index 0 to 9.
            if (ListViewItem == null)
            {
                ListViewItem = new ListViewItem(Tag.Database);
                ListViewItem.SubItems.Add(Tag.DatabaseType);
                ListViewItem.SubItems.Add(Tag.PoolSize.ToString());
                ListViewItem.SubItems.Add(Tag.Connected.ToString());
                ListViewItem.SubItems.Add(Tag.Free.ToString());
                ListViewItem.SubItems.Add(string.Format("{0} ({1})", Tag.InUse, Tag.InUseMax));
                // The "#,##" format groups digits and prints nothing for zero, e.g. 1234567 shows
                // as 1,234,567 with a comma separator and 0 shows as an empty cell.
                ListViewItem.SubItems.Add(Tag.NrOfQueries.ToString("#,##"));
                ListViewItem.SubItems.Add(Tag.QueriesPerSecond.ToString("#,##"));
                // An average of -1 is shown as N/A instead of being formatted as a duration.
                ListViewItem.SubItems.Add(Tag.AverageDurationMs == -1 ? "N/A" : Tag.AverageDurationMs.ToString("#,##")  + " ms");
                ListViewItem.SubItems.Add(Tag.LastConnectionError);
            }
            else
            {
                SetListViewItemText(ListViewItem.SubItems[0], Tag.Database);
                SetListViewItemText(ListViewItem.SubItems[1], Tag.DatabaseType);
                SetListViewItemText(ListViewItem.SubItems[2], Tag.PoolSize.ToString());
                SetListViewItemText(ListViewItem.SubItems[3], Tag.Connected.ToString());
                SetListViewItemText(ListViewItem.SubItems[4], Tag.Free.ToString());
                SetListViewItemText(ListViewItem.SubItems[5], "{0} ({1})", Tag.InUse, Tag.InUseMax);
                SetListViewItemText(ListViewItem.SubItems[6], Tag.NrOfQueries.ToString("#,##"));
                SetListViewItemText(ListViewItem.SubItems[7], Tag.QueriesPerSecond.ToString("#,##"));
                SetListViewItemText(ListViewItem.SubItems[8], Tag.AverageDurationMs == -1 ? "N/A" : Tag.AverageDurationMs.ToString("#,##") + " ms");
                SetListViewItemText(ListViewItem.SubItems[9], Tag.LastConnectionError);
            }
        }
    }
}
