/*
 * Lists Kafka producer statistics, one row per entry, with produced, failed and per-second counts.
 * UpdateView snapshots the statistics under the shared lock, adds new entries and removes listed
 * ones missing from the snapshot. FillListViewItem builds or updates the row texts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cynotor.Ng.Kafka.Producer.Private;

namespace Cynotor.Ng.Gui
{
    public class KafkaProducerInfoControl : SortableListView<ProducerStatistics>
    {
        public KafkaProducerInfoControl() : base(true, 500)
        {
            View = View.Details;
            Columns.Add("Name", 130);
            Columns.Add("Messages Produced", 90).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Messages Failed", 90).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Msg/Sec", 90).TextAlign = HorizontalAlignment.Right;
           
            FullRowSelect = true;
        }

        protected override void FillListViewItem(ref ListViewItem ListViewItem, ProducerStatistics Tag)
        {
            if (ListViewItem == null)
            {
                // The Name column holds the topic; counts use "#,##", so 2500 shows as 2,500 with
                // a comma separator and 0 shows as a blank cell.
                ListViewItem = new ListViewItem(Tag.Topic);
                ListViewItem.SubItems.Add(Tag.MessagesProduced.ToString("#,##"));
                ListViewItem.SubItems.Add(Tag.MessagesFailed.ToString("#,##"));
                ListViewItem.SubItems.Add(Tag.MessagesProducedPerSecond.ToString("#,##"));
            }
            else
            {
                // Updates rewrite only the three count columns, so the topic text from the first
                // build stays.
                SetListViewItemText(ListViewItem.SubItems[1], Tag.MessagesProduced.ToString("#,##"));
                SetListViewItemText(ListViewItem.SubItems[2], Tag.MessagesFailed.ToString("#,##"));
                SetListViewItemText(ListViewItem.SubItems[3], Tag.MessagesProducedPerSecond.ToString("#,##") );
            }
        }

        protected override void UpdateView()
        {
            List<ProducerStatistics> Statistics;
            lock (cynotor.ng.synchronization)
            {
                // The statistics are copied under the lock so the loops below run on a fixed
                // snapshot.
                Statistics = new List<ProducerStatistics>(ProducerImplementation.Instance.GetStatistics());                 
            }

            // add new stats
            var NewItems = new List<ProducerStatistics>();

            foreach (var Stat in Statistics)
            {
                NewItems.Add(Stat);

                if (!VirtualItems.Contains(Stat))
                    Add(Stat);
                
            }

            // Anything listed but absent from this pass is removed.
            var DeletedItems = new List<ProducerStatistics>(VirtualItems.Except(NewItems));

            // remove deleted stats
            foreach (var Stat in DeletedItems)
                Remove(Stat);

           
        }
    }
    }
