/*
 * Shows one row per distribution in a virtual, self-refreshing list, either for a single portal or
 * for every portal that the stats service reports. UpdateView takes a snapshot of the
 * distributions while holding the shared synchronization lock, then adds rows for new
 * distributions and removes rows for vanished ones through the base class. FillListViewItem reads
 * each distribution's states and instance counters under the same lock. It then writes the values
 * into the row's cells, building the cells on the first fill and overwriting them on later
 * refills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Cynotor.Ng.PortalV2;
using Cynotor.Ng.PortalV2.Private;

namespace Cynotor.Ng.Gui
{
    using Portal = Cynotor.Ng.PortalV2.Private.Portal;
    public class PortalDistributionInfoControl : SortableListView<object>
    {
        /// <summary>
        /// When this stays null, UpdateView gathers distributions from every portal instead of just
        /// one.
        /// </summary>
        private readonly Portal Portal = null;

        /// <summary>
        /// Runs in virtual mode with a 500 ms refresh timer. The column order here fixes the
        /// sub-item indices that FillListViewItem writes to.
        /// </summary>
        public PortalDistributionInfoControl()
            : base(true, 500)
        {
            View = View.Details;
            Columns.Add("Name", 140);
            Columns.Add("Local", 80);
            Columns.Add("Remote", 80);
            Columns.Add("Inst. Up/Total", 70).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Now In", 90).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Now Out", 90).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Total In", 90).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Total Out", 90).TextAlign = HorizontalAlignment.Right;

            FullRowSelect = true;
            ShowItemToolTips = true;

            // The image order sets the meaning of iImageIndex in FillListViewItem: 0 for neither
            // side up, 1 for local only, 2 for remote only, 3 for both.
            SmallImageList = new ImageList();
            SmallImageList.Images.Add(Properties.Resource.box);
            SmallImageList.Images.Add(Properties.Resource.box_in);
            SmallImageList.Images.Add(Properties.Resource.box_out);
            SmallImageList.Images.Add(Properties.Resource.box_inout);
        }

        public PortalDistributionInfoControl(object Portal)
            : this()
        {
            // The cast throws InvalidCastException if the argument is not a Portal, so the error
            // appears at construction rather than on the first refresh.
            this.Portal = (Portal)Portal;
        }

        protected override void UpdateView()
        {
            List<Distribution> lstDistributions = null;

            // The distribution dictionaries are copied into a list under the shared lock, so the
            // diff below runs on a stable snapshot after the lock is released.
            lock (cynotor.ng.synchronization)
            {
                if (Portal == null)
                {
                    lstDistributions = new List<Distribution>();
                    foreach (Portal pPortal in cynotor.ng.portalV2.stats.GetPortals())
                    {
                        lstDistributions.AddRange(pPortal.m_dicDistributions.Values);
                    }
                }
                else
                {
                    lstDistributions = new List<Distribution>(Portal.m_dicDistributions.Values);
                }
            }

            // VirtualItems.Contains is a linear search, so this pass costs rows times
            // distributions on every tick.
            foreach (var pNewDistribution in lstDistributions)
            {
                // If that one is not in the ListView, add it!
                if (!VirtualItems.Contains(pNewDistribution))
                {
                    Add(pNewDistribution);
                }
            }

            // Except is evaluated lazily over VirtualItems, and Remove changes that list, so the
            // result is copied into a new list before anything is removed.
            foreach (var pDistribution in new List<object>(VirtualItems.Except(lstDistributions)))
            {
                Remove(pDistribution);
            }
        }

        protected override void FillListViewItem(ref ListViewItem ListViewItem, object Tag)
        {
            // Only Distribution objects are ever added by UpdateView, so the cast holds for every
            // row.
            var pDistribution = (Distribution)Tag;

            int iUp, iTotal, iInstantaneousIn, iInstantaneousOut, iInTotal, iOutTotal;
            bool bLocalUp = false;
            bool bRemoteUp = false;

            string sConnectionName = null;

            lock (cynotor.ng.synchronization)
            {
                bLocalUp = pDistribution.m_Portal.m_eLocalState == EState.eUp;
                bRemoteUp = pDistribution.m_eRemoteState == EState.eUp;

                // An instance counts as up only when its RemoteState is eUp; iTotal counts every
                // instance in m_lstSortedInstances.
                iUp = pDistribution.m_lstSortedInstances.Where(i => i.RemoteState == EState.eUp).Count();
                iTotal = pDistribution.m_lstSortedInstances.Count;
                iInstantaneousIn = pDistribution.m_lstSortedInstances.Select(i => i.m_lstSessionsReceived.Count).Sum();
                iInstantaneousOut = pDistribution.m_lstSortedInstances.Select(i => i.m_lstSessionsStarted.Count).Sum();
                iInTotal = pDistribution.m_lstSortedInstances.Select(i => i.SessionsReceived).Sum();
                iOutTotal = pDistribution.m_lstSortedInstances.Select(i => i.SessionsStarted).Sum();

                // Produces the connection name followed by the distribution number and the
                // configured remote distribution size, e.g. "Unknown[2/4]" when no connection name
                // is set.
                sConnectionName = string.Format("{0}[{1}/{2}]", pDistribution.m_Portal.m_sConfiguredConnectionName ?? "Unknown", pDistribution.m_iDistributionNumber, pDistribution.m_Portal.m_iActualConfiguredRemoteDistributionSize);
            }

            int iImageIndex;

            // With local up and remote down the result is 1; with both up it is 3, the in-and-out
            // image.
            if (!bLocalUp && !bRemoteUp)
            {
                iImageIndex = 0;
            }
            else if (bLocalUp && !bRemoteUp)
            {
                iImageIndex = 1;
            }
            else if (bRemoteUp && !bLocalUp)
            {
                iImageIndex = 2;
            }
            else
            {
                iImageIndex = 3;
            }

            // A new item gets the same counts as a refill of an existing item.
            if (ListViewItem == null)
            {
                ListViewItem = new System.Windows.Forms.ListViewItem(sConnectionName);
                ListViewItem.SubItems.Add(bLocalUp ? "Accepting" : "Not Accepting");
                ListViewItem.SubItems.Add(bRemoteUp ? "Accepting" : "Not Accepting");
                ListViewItem.SubItems.Add(string.Format("{0}/{1}", iUp, iTotal));
                // The "#,##" format groups thousands, so 12345 shows as "12,345", while 0 shows as
                // an empty cell.
                ListViewItem.SubItems.Add(iInstantaneousIn.ToString("#,##"));
                ListViewItem.SubItems.Add(iInstantaneousOut.ToString("#,##"));
                ListViewItem.SubItems.Add(iInTotal.ToString("#,##"));
                ListViewItem.SubItems.Add(iOutTotal.ToString("#,##"));
                ListViewItem.ImageIndex = iImageIndex;
            }
            else
            {
                // SubItems[0] holds the item's own text, so assigning it renames the row.
                ListViewItem.SubItems[0].Text = sConnectionName;
                ListViewItem.SubItems[1].Text = bLocalUp ? "Accepting" : "Not Accepting";
                ListViewItem.SubItems[2].Text = bRemoteUp ? "Accepting" : "Not Accepting";
                ListViewItem.SubItems[3].Text = string.Format("{0}/{1}", iUp, iTotal);
                ListViewItem.SubItems[4].Text = iInstantaneousIn.ToString("#,##");
                ListViewItem.SubItems[5].Text = iInstantaneousOut.ToString("#,##");
                ListViewItem.SubItems[6].Text = iInTotal.ToString("#,##");
                ListViewItem.SubItems[7].Text = iOutTotal.ToString("#,##");
                ListViewItem.ImageIndex = iImageIndex;
            }
        }
    }
}
