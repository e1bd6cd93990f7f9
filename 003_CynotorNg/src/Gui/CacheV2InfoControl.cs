/*
 * Lists the version-2 caches from cynotor.ng.dbsV2.cache with their last reload time, reload
 * interval, row count and collection count. A context menu can force the selected caches to
 * reload. UpdateView syncs the rows with the current statistics, adding new ones and removing
 * missing ones. FillListViewItem creates or refreshes each row, and uses the cache's SQL as the
 * tooltip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cynotor.Ng.DbsV2.Cache;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Gui
{
    public class CacheV2InfoControl : SortableListView<CacheStatistics>
    {
        public CacheV2InfoControl()
            : base(true, 500)
        {
            ToolStripMenuItem itemReload = new ToolStripMenuItem();
            itemReload.Name = "ReloadCaches";
            itemReload.Text = "Reload Selected Caches";
            itemReload.Click += ReloadCaches_Click;
            this.ContextMenuStrip = new ContextMenuStrip();
            this.ContextMenuStrip.Items.Add(itemReload);

            View = System.Windows.Forms.View.Details;

            // Five columns; FillListViewItem writes sub-items in this same order.
            Columns.Add("Name", 150);
            Columns.Add("Last Reload", 120);
            Columns.Add("Reload Interval", 65).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Records", 65).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Collections", 65).TextAlign = HorizontalAlignment.Right;
            
            FullRowSelect = true;

            ShowItemToolTips = true;
        }

        private void ReloadCaches_Click(object sender, EventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                // Only the virtual-mode path issues reloads: each selected index is resolved
                // through VirtualItems to its SystemReferenceCache.
                if (VirtualMode)
                {
                    if (SelectedIndices.Count > 0)
                    {
                        foreach (int nIndex in SelectedIndices)
                        {
                            cynotor.ng.dbsV2.cache.ForceReload(VirtualItems.ElementAt(nIndex).SystemReferenceCache);
                        }
                    }
                }
            }
        }

        protected override void UpdateView()
        {
            IEnumerable<CacheStatistics> Stats;

            // Only the statistics fetch is done under the shared lock; the list is then reconciled
            // against the rows outside it.
            lock (cynotor.ng.synchronization)
            {
                Stats = cynotor.ng.dbsV2.cache.GetStatistics();
            }

            List<CacheStatistics> UpdatedStatsList = new List<CacheStatistics>();

            foreach (CacheStatistics Stat in Stats)
            {
                UpdatedStatsList.Add(Stat);

                if (!VirtualItems.Contains(Stat))
                {
                    Add(Stat);
                }
            }

            // The stale items are copied into a List before removing them, because Except reads
            // VirtualItems lazily and Remove changes it.
            foreach (CacheStatistics OldStat in new List<CacheStatistics>(VirtualItems.Except(UpdatedStatsList)))
            {
                Remove(OldStat);
            }
        }

        protected override void FillListViewItem(ref ListViewItem ListViewItem, CacheStatistics Tag)
        {
            if (ListViewItem == null)
            {
                ListViewItem = new ListViewItem(Tag.CacheName);
                // A fixed, sortable timestamp format, for example 2000-01-31 13:05:09.
                ListViewItem.SubItems.Add(Tag.LastReload.ToString("yyyy-MM-dd HH:mm:ss"));
                ListViewItem.SubItems.Add(Tag.ReloadInterval.ToString());
                // With the custom "#,##" format, 1234567 becomes 1,234,567 under a comma-grouping
                // culture, and zero becomes an empty string.
                ListViewItem.SubItems.Add(Tag.RowCount.ToString("#,##"));
                ListViewItem.SubItems.Add(Tag.CollectionCount.ToString("#,##"));

                ListViewItem.Tag = (Tag.SystemReferenceCache);

                // Unlike the version-1 control, the SQL comes directly from the statistics object
                // and is assigned even if null.
                ListViewItem.ToolTipText = Tag.Sql;
            }
            else
            {

                // Existing rows are refreshed cell by cell through the base helper, with indices
                // matching the constructor's column order.
                SetListViewItemText(ListViewItem.SubItems[0], Tag.CacheName);
                SetListViewItemText(ListViewItem.SubItems[1], Tag.LastReload.ToString("yyyy-MM-dd HH:mm:ss"));
                SetListViewItemText(ListViewItem.SubItems[2], Tag.ReloadInterval.ToString());
                SetListViewItemText(ListViewItem.SubItems[3], Tag.RowCount.ToString("#,##"));
                SetListViewItemText(ListViewItem.SubItems[4], Tag.CollectionCount.ToString("#,##"));
            }
        }
    }
}
