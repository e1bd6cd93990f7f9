/*
 * Shows per-destination message queue sender statistics in a details list view that the base class
 * refreshes. On each refresh, UpdateView pulls fresh figures into one reused list under a shared
 * lock. It then adds entries the view lacks and removes those no longer reported. FillListViewItem
 * builds or updates the eight columns of a row from one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Cynotor.Ng.Gui
{
    public class MQStatisticsControl : SortableListView<Connections.MsMQ.Private.MQStatistics>
    {
        /// <summary>
        /// The same list object is handed to GetStats on every refresh rather than a new one each
        /// time.
        /// </summary>
        private Connections.MsMQ.Private.MQStatisticsList MqStatisticsList = new Connections.MsMQ.Private.MQStatisticsList();

        public MQStatisticsControl() :
            base(true, 500)
        {
            View = View.Details;

            Columns.Add("MQ Destination", 110);
            Columns.Add("Loadbal. Group", 110);
            Columns.Add("MQ Path       ", 260);
            Columns.Add("Open", 50);
            Columns.Add("Send success", 90).TextAlign = HorizontalAlignment.Right;
            Columns.Add("InMemory", 90).TextAlign = HorizontalAlignment.Right;
            Columns.Add("MaxInMemory", 90).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Processed", 90).TextAlign = HorizontalAlignment.Right;
        }

        protected override void UpdateView()
        {
            // The lock covers only the stats read; adding and removing rows happens after it is
            // released.
            lock (cynotor.ng.synchronization)
            {
                Connections.MsMQ.MQSender.Instance.GetStats(MqStatisticsList);
            }

            // Collects this round's entries so that rows whose entry was not reported can be
            // removed afterwards.
            List<Connections.MsMQ.Private.MQStatistics> TmpMappers = new List<Connections.MsMQ.Private.MQStatistics>();
            foreach (Connections.MsMQ.Private.MQStatistics var in MqStatisticsList)
            {
                TmpMappers.Add(var);
                if (!VirtualItems.Contains(var))
                    Add(var);
            }

            // The Except result is copied into a new list before removal, so Remove does not
            // change VirtualItems while the lazy Except is still enumerating it.
            foreach (var var in new List<Connections.MsMQ.Private.MQStatistics>(VirtualItems.Except(TmpMappers)))
                Remove(var);
        }

        protected override void FillListViewItem(ref ListViewItem ListViewItem, Connections.MsMQ.Private.MQStatistics Tag)
        {
            if (ListViewItem == null)
            {
                ListViewItem = new ListViewItem(Tag.DestinationName);
                ListViewItem.SubItems.Add(Tag.LoadBalanceGroup);
                ListViewItem.SubItems.Add(Tag.Path);
                ListViewItem.SubItems.Add(Tag.Open.ToString());
                // The "#,##" format groups digits, so 1234567 becomes "1,234,567" with the
                // culture's separator, while zero shows as empty text.
                ListViewItem.SubItems.Add(Tag.MessagesSend.ToString("#,##"));
                ListViewItem.SubItems.Add(Tag.MemQueueInMemory.ToString("#,##"));
                ListViewItem.SubItems.Add(Tag.MemQueueMaxInMemory.ToString("#,##"));
                ListViewItem.SubItems.Add(Tag.MemQueueProcessed.ToString("#,##"));
            }
            else
            {
                // Column 0, the destination name, is set only when the row is created.
                ListViewItem.SubItems[1].Text = Tag.LoadBalanceGroup;
                ListViewItem.SubItems[2].Text = Tag.Path;
                ListViewItem.SubItems[3].Text = Tag.Open.ToString();
                ListViewItem.SubItems[4].Text = Tag.MessagesSend.ToString("#,##");
                ListViewItem.SubItems[5].Text = Tag.MemQueueInMemory.ToString("#,##");
                ListViewItem.SubItems[6].Text = Tag.MemQueueMaxInMemory.ToString("#,##");
                ListViewItem.SubItems[7].Text = Tag.MemQueueProcessed.ToString("#,##");
            }
        }
    }
}
