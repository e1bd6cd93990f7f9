/*
 * Shows each dependency with its state text and an icon, driven by dependency events rather than
 * by a refresh pass. While the control is visible it subscribes to the changed and removed events.
 * When hidden it unsubscribes and clears the rows, and Dispose unsubscribes again. Events may
 * arrive on another thread, so each handler re-posts itself to the UI thread with BeginInvoke
 * before touching Items under the shared synchronization lock. Rows are matched to dependencies by
 * the reference stored in each item's Tag.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Cynotor.Ng.Gui
{
    public class DependencyInfoControl : SortableListView
    {
        public DependencyInfoControl() : base(false, 0)
        {

            View = System.Windows.Forms.View.Details;
            Columns.Add("Name", 180);
            Columns.Add("State", 50);
            FullRowSelect = true;


            this.VisibleChanged += new EventHandler(DependencyInfoControl_VisibleChanged);
        
            // Image index 0 is the check icon used for the Up state and index 1 the delete icon
            // used for any other state; both handlers rely on this order.
            SmallImageList = new ImageList();
            SmallImageList.Images.Add(Properties.Resource.check);
            SmallImageList.Images.Add(Properties.Resource.delete3);

            
        }

        void DependencyInfoControl_VisibleChanged(object sender, EventArgs e)
        {
            // The DesignMode check keeps the designer from subscribing to the live dependency
            // events.
            if (!this.DesignMode)
            {
                lock (cynotor.ng.synchronization)
                {
                    if (this.Visible)
                    {
                        cynotor.ng.dependency.OnDependencyChanged += new Cynotor.Ng.Dependency.Dependency.DependencyChanged(DependencyChangedHandler);
                        cynotor.ng.dependency.OnDependencyRemoved += new Cynotor.Ng.Dependency.Dependency.DependencyRemoved(DependencyRemovedHandler);
                    }
                    else
                    {
                        // Removing a newly created delegate works because delegate equality
                        // compares target and method, so this removes the handlers added above.
                        cynotor.ng.dependency.OnDependencyChanged -= new Cynotor.Ng.Dependency.Dependency.DependencyChanged(DependencyChangedHandler);
                        cynotor.ng.dependency.OnDependencyRemoved -= new Cynotor.Ng.Dependency.Dependency.DependencyRemoved(DependencyRemovedHandler);

                        // Because the rows are cleared on hide, after the control is shown again
                        // rows come back only from change events raised after that point.
                        Items.Clear();
                    }
                }
            }
        }

        private void DependencyRemovedHandler(Cynotor.Ng.Dependency.DependencyReference Dependency)
        {
            if (this.InvokeRequired)
            {
                // BeginInvoke queues the call on the UI thread and returns without waiting, so the
                // thread raising the event does not block on the UI.
                this.BeginInvoke(new Cynotor.Ng.Dependency.Dependency.DependencyRemoved(DependencyRemovedHandler), Dependency);
                return;
            }

            lock (cynotor.ng.synchronization)
            {
                if (Items != null)
                {

                    ListViewItem li = null;

                    foreach (ListViewItem item in Items)
                    {
                        // Tag comparison is by reference, so a row is found only for the same
                        // DependencyReference instance that created it.
                        if (item.Tag == Dependency)
                        {
                            li = item;
                            break;
                        }
                    }

                    if (li != null)
                    {
                        Items.Remove(li);
                    }
                }

            }
        }


        private void DependencyChangedHandler(Cynotor.Ng.Dependency.DependencyReference Dependency)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Cynotor.Ng.Dependency.Dependency.DependencyChanged(DependencyChangedHandler), Dependency);
                return;
            }

            lock (cynotor.ng.synchronization)
            {
                if (Items != null)
                {
                    ListViewItem li = null;

                    foreach (ListViewItem item in Items)
                    {
                        if (item.Tag == Dependency)
                        {
                            li = item;
                            break;
                        }
                    }

                    // An unknown dependency gets a new row with name, state text, icon and Tag; a
                    // known one only has its icon and state text updated, and the list is
                    // re-sorted either way.
                    if (li == null)
                    {
                        li = new ListViewItem(Dependency.Name);
                        li.SubItems.Add(Dependency.State.ToString());
                        li.ImageIndex = (Dependency.State == Cynotor.Ng.Dependency.EDependencyState.Up) ? 0 : 1;


                        li.Tag = Dependency;

                        Items.Add(li);
                    }
                    else
                    {
                        li.ImageIndex = (Dependency.State == Cynotor.Ng.Dependency.EDependencyState.Up) ? 0 : 1;
                        li.SubItems[1].Text = Dependency.State.ToString();
                    }
                    Sort();
                }

            }
        }

        /// <summary>
        /// Left empty because rows come only from the event handlers.
        /// </summary>
        protected override void UpdateView()
        {
          
        }

        /// <summary>
        /// Column widths are exposed so a caller can save and restore them.
        /// </summary>
        public int DependencyNameWidth
        {
            get { return Columns[0].Width; }
            set
            {
                Columns[0].Width = value;
            }
        }

        public int DependencyStateWidth
        {

            get { return Columns[1].Width; }
            set
            {
                Columns[1].Width = value;
            }
        }


        /// <summary>
        /// Left empty for the same reason; rows are built directly in DependencyChangedHandler.
        /// </summary>
        protected override void FillListViewItem(ref ListViewItem ListViewItem, object Tag)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Closing the window disposes the control while it may still be subscribed, so the
                // handlers are removed here.
                lock (cynotor.ng.synchronization)
                {
                    cynotor.ng.dependency.OnDependencyChanged -= new Cynotor.Ng.Dependency.Dependency.DependencyChanged(DependencyChangedHandler);
                    cynotor.ng.dependency.OnDependencyRemoved -= new Cynotor.Ng.Dependency.Dependency.DependencyRemoved(DependencyRemovedHandler);
                }
            }
            base.Dispose(disposing);
        }
    }
}
