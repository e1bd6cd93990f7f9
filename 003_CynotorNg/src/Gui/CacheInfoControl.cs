/*
 * Shows one row per cache in a list view and lets the user force selected caches to reload.
 * UpdateView pulls the current statistics from cynotor.ng.dbs.cache. It adds rows for statistics
 * not yet shown and removes rows whose statistics are gone. FillListViewItem then builds or
 * refreshes each row's seven cells. The reload menu and the row Tag both carry the cache's
 * FrameworkReferenceCache, which is the handle ForceReload takes. Reload clicks and the cache's
 * own lock-sensitive calls share cynotor.ng.synchronization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cynotor.Ng.Database.Dbs;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Gui
{
    public class CacheInfoControl : SortableListView<TCacheStats>
    {
        /// <summary>
        /// Width of column 0, which the constructor adds as "Name", so this only works after
        /// construction and depends on that column order.
        /// </summary>
        public int NameWidth
        {
            get
            {
                return Columns[0].Width;
            }
            set
            {
                Columns[0].Width = value;
            }
        }

        /// <summary>
        /// Width of column 1, the "Database" column, by the same column order set up in the
        /// constructor.
        /// </summary>
        public int DatabaseWidth
        {
            get
            {
                return Columns[1].Width;
            }
            set
            {
                Columns[1].Width = value;
            }
        }

        public CacheInfoControl()
            : base(true, 500)
        {
            // The context menu has one item, which reloads every selected row.
            ToolStripMenuItem itemReload = new ToolStripMenuItem();
            itemReload.Name = "ReloadCaches";
            itemReload.Text = "Reload Selected Caches";
            itemReload.Click += ReloadCaches_Click;
            this.ContextMenuStrip = new ContextMenuStrip();
            this.ContextMenuStrip.Items.Add(itemReload);

            View = System.Windows.Forms.View.Details;

            Columns.Add("Name", 100);
            Columns.Add("Database", 100);
            // The count columns are right-aligned so their digits line up.
            Columns.Add("Queries", 65).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Records", 65).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Queries/sec", 80).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Query Threads", 80).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Query Queue", 80).TextAlign = HorizontalAlignment.Right;

            FullRowSelect = true;

            // Needed for the per-row SQL tooltip that FillListViewItem sets from GetCommandText.
            ShowItemToolTips = true;
        }

        private void ReloadCaches_Click(object sender, EventArgs e)
        {
            // The whole reload loop runs under the program-wide synchronization lock, so no other
            // holder of that lock runs between the individual ForceReload calls.
            lock (cynotor.ng.synchronization)
            {

                if (VirtualMode)
                {
                    if (SelectedIndices.Count > 0)
                    {
                        // In virtual mode there are no stored ListViewItems to read. Each selected
                        // index is mapped back through VirtualItems, and ElementAt walks the
                        // sequence for every index.
                        foreach (int nIndex in SelectedIndices)
                        {
                            cynotor.ng.dbs.cache.ForceReload(VirtualItems.ElementAt(nIndex).FrameworkReferenceCache);
                        }
                    }
                }
                else
                {
                    if (SelectedItems != null)
                    {
                        // In non-virtual mode the Tag holds the FrameworkReferenceCache that
                        // FillListViewItem stored, so both branches pass the same kind of handle.
                        foreach (ListViewItem ListViewItem in SelectedItems)
                        {
                            cynotor.ng.dbs.cache.ForceReload(ListViewItem.Tag);
                        }
                    }
                }
            }
        }

        protected override void UpdateView()
        {
            IEnumerable<TCacheStats> Stats;

            Stats = cynotor.ng.dbs.cache.GetStatistics();

            List<TCacheStats> UpdatedStatsList = new List<TCacheStats>();

            // Every current statistic is collected so the stale-row pass below can tell which
            // shown items disappeared; one not already shown is added.
            foreach (TCacheStats Stat in Stats)
            {
                UpdatedStatsList.Add(Stat);

                if (!VirtualItems.Contains(Stat))
                {
                    Add(Stat);
                }
            }

            // Except is evaluated lazily, so its result is copied into a List first; otherwise
            // Remove would change VirtualItems while it is still being enumerated. Example: shown
            // A,B and fetched B,C leads to C being added above and A removed here.
            foreach (TCacheStats OldStat in new List<TCacheStats>(VirtualItems.Except(UpdatedStatsList)))
            {
                Remove(OldStat);
            }
        }

        protected override void FillListViewItem(ref ListViewItem ListViewItem, TCacheStats Tag)
        {
            // A null item means a new row: create it with sub-items in column order. Otherwise
            // update the existing cells in place by index.
            if (ListViewItem == null)
            {
                ListViewItem = new ListViewItem(Tag.Statistics.CacheName);
                // A null database name is shown as an empty cell.
                ListViewItem.SubItems.Add(Tag.Statistics.Database == null ? String.Empty : Tag.Statistics.Database);
                ListViewItem.SubItems.Add(Tag.Statistics.NrOfQueries.ToString());
                ListViewItem.SubItems.Add(Tag.Statistics.NumberOfRecords.ToString());
                ListViewItem.SubItems.Add(Tag.Statistics.QueriesPerSecond.ToString());
                ListViewItem.SubItems.Add(Tag.Statistics.QueryThreads.ToString());
                ListViewItem.SubItems.Add(Tag.Statistics.NumberOfQueriesQueued.ToString());

                // The Tag stores the cache handle, not the statistics object, so the non-virtual
                // reload path can pass it straight to ForceReload.
                ListViewItem.Tag = (Tag.FrameworkReferenceCache);

                String Sql; 
                // A tooltip is set only when the cache reports command text; otherwise the row has
                // none.
                if (cynotor.ng.dbs.cache.GetCommandText(Tag.FrameworkReferenceCache, out Sql))
                {
                    ListViewItem.ToolTipText = Sql;
                }
            }
            else
            {
                // The indices 0 to 6 must match the column order the constructor adds.
                ListViewItem.SubItems[0].Text = Tag.Statistics.CacheName;
                ListViewItem.SubItems[1].Text = Tag.Statistics.Database == null ? String.Empty : Tag.Statistics.Database;
                ListViewItem.SubItems[2].Text = Tag.Statistics.NrOfQueries.ToString();
                ListViewItem.SubItems[3].Text = Tag.Statistics.NumberOfRecords.ToString();
                ListViewItem.SubItems[4].Text = Tag.Statistics.QueriesPerSecond.ToString();
                ListViewItem.SubItems[5].Text = Tag.Statistics.QueryThreads.ToString();
                ListViewItem.SubItems[6].Text = Tag.Statistics.NumberOfQueriesQueued.ToString();
            }
        }
    }
}
