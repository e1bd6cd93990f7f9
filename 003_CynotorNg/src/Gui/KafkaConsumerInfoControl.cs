/*
 * Lists Kafka consumer statistics and offers a right-click Pause or Resume action for each
 * consumer. UpdateView snapshots the statistics under the shared lock, adds new entries and
 * removes those that disappeared. FillListViewItem stores the consumer instance, not the
 * statistics object, in each row's Tag, and the mouse handler reads it to build the menu item.
 * MenuItem_Click then pauses or resumes that consumer under the same lock. One MenuItem instance
 * is reused for every click and keyed by its name so it can be found and removed again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cynotor.Ng.Kafka.Consumer.Private;

namespace Cynotor.Ng.Gui
{
    public class KafkaConsumerInfoControl : SortableListView<ConsumerStatistics>
    {
        /// <summary>
        /// Single reused menu item; its Name is the key used to find and remove it in the hosting
        /// form's menu.
        /// </summary>
        private readonly MenuItem menuItem;
        /// <summary>
        /// Ensures the Collapse handler is attached to the form's menu only once.
        /// </summary>
        private bool contextMenuHooked;

        public KafkaConsumerInfoControl() : base(true, 500)
        {
            View = View.Details;
            Columns.Add("Name", 240);
            Columns.Add("Active", 50);
            Columns.Add("Topic", 180);
            Columns.Add("ConsumerGroup", 200);
            Columns.Add("Messages Read", 90).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Msg/Sec", 90).TextAlign = HorizontalAlignment.Right;
        
            FullRowSelect = true;

            menuItem = new MenuItem { Name = "KafkaConsumerControl" };
            menuItem.Click += MenuItem_Click;
            MouseClick += KafkaConsumerInfoControl_MouseDown;

        }

        private void KafkaConsumerInfoControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Display the shortcut menu.
                var clicked = GetItemAt(e.X, e.Y);

                var hostingForm = this.FindForm();
                // When the form has its own context menu, the consumer item is removed each time
                // that menu collapses, so it appears only after right-clicks on this list.
                if (!contextMenuHooked && hostingForm.ContextMenu != null)
                {
                    hostingForm.ContextMenu.Collapse += (s, args) =>
                    {
                        hostingForm.ContextMenu.MenuItems.RemoveByKey("KafkaConsumerControl");
                    };
                    contextMenuHooked = true;
                }

                

                // The menu is built only when the click lands inside the focused row's bounds.
                if (FocusedItem != null && FocusedItem.Bounds.Contains(e.Location))
                {
                    var consumer = clicked.Tag as IConsumerTopicInstance;

                    // The text follows the current state, e.g. a paused consumer shows "Resume
                    // consumer".
                    menuItem.Text = $"{(consumer.IsPaused ? "Resume" : "Pause")} consumer";
                    menuItem.Tag = consumer;
                    if (hostingForm.ContextMenu != null)
                    {
                        // IndexOfKey returns -1 when the item is absent, which keeps it from being
                        // inserted twice; index 0 places it first in the menu.
                        if (hostingForm.ContextMenu.MenuItems.IndexOfKey("KafkaConsumerControl") == -1)
                            hostingForm.ContextMenu.MenuItems.Add(0, menuItem);
                    }
                    else
                    {
                        // Without a form menu, a temporary menu is shown at the click point and
                        // the property is cleared again afterwards.
                        ContextMenu = new ContextMenu(new[] { menuItem });
                        ContextMenu.Show(this, e.Location);
                        ContextMenu = null;
                    }


                }
            }
        }

        private void MenuItem_Click(object sender, EventArgs e)
        {
            var item = sender as MenuItem;
            if (item != null)
            {
                var consumer = item.Tag as IConsumerTopicInstance;
                if (consumer != null)
                {
                    lock (cynotor.ng.synchronization)
                    {
                        // The state is read again at click time, so the action matches the
                        // consumer's state now rather than when the menu was built.
                        if (consumer.IsPaused)
                            cynotor.ng.kafka.consumer.Resume(consumer);
                        else
                            cynotor.ng.kafka.consumer.Pause(consumer);

                    }
                }
            }
        }

        protected override void FillListViewItem(ref ListViewItem ListViewItem, ConsumerStatistics Tag)
        {
            if (ListViewItem == null)
            {
                ListViewItem = new ListViewItem(Tag.Name);
                // Active shows Y unless the consumer is paused.
                ListViewItem.SubItems.Add(Tag.IsPaused ? "N" : "Y");
                ListViewItem.SubItems.Add(Tag.Topic);
                ListViewItem.SubItems.Add(Tag.ConsumerGroup);

                ListViewItem.SubItems.Add(Tag.MessagesRead.ToString("#,##"));
                ListViewItem.SubItems.Add(Tag.MessagesReadPerSeconds.ToString("#,##"));
                // Tag holds the consumer instance that the right-click menu works on.
                ListViewItem.Tag = Tag.Instance;
            }
            else
            {
                // Updates skip sub-item 0, so a row's name text stays as first built.
                SetListViewItemText(ListViewItem.SubItems[1], Tag.IsPaused ? "N" : "Y");
                SetListViewItemText(ListViewItem.SubItems[2], Tag.Topic);
                SetListViewItemText(ListViewItem.SubItems[3], Tag.ConsumerGroup);

                SetListViewItemText(ListViewItem.SubItems[4], Tag.MessagesRead.ToString("#,##"));
                SetListViewItemText(ListViewItem.SubItems[5], Tag.MessagesReadPerSeconds.ToString("#,##"));
                ListViewItem.Tag = Tag.Instance;
            }
        }

        protected override void UpdateView()
        {
            List<ConsumerStatistics> Statistics;
            lock (cynotor.ng.synchronization)
            {
                Statistics = new List<ConsumerStatistics>(ConsumerImplementation.Instance.GetStatistics());                 
            }

            // add new stats
            var NewItems = new List<ConsumerStatistics>();

            foreach (var Stat in Statistics)
            {
                NewItems.Add(Stat);

                if (!VirtualItems.Contains(Stat))
                    Add(Stat);
                
            }

            // Rows absent from this snapshot are removed.
            var DeletedItems = new List<ConsumerStatistics>(VirtualItems.Except(NewItems));

            // remove deleted stats
            foreach (var Stat in DeletedItems)
                Remove(Stat);

       
        }
    }
}
