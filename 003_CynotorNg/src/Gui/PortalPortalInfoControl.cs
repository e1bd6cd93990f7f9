/*
 * Shows one row per portal that the stats service reports, in a virtual list refreshed every 500
 * ms. UpdateView fetches the portal objects under the shared synchronization lock and adds or
 * removes rows until they match. FillListViewItem passes each portal object back to the stats and
 * state queries under that lock, then writes the results into eleven cells. It creates the name
 * cell and tooltip only on the first fill. On refills it updates the other ten cells only through
 * SetListViewItemText, which skips assignments that would not change the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Cynotor.Ng.PortalV2;
using Cynotor.Ng.PortalV2.Stats;

namespace Cynotor.Ng.Gui
{
    /// <summary>
    /// Derives from the non-generic list, whose constructor defaults to non-virtual with no timer.
    /// The explicit arguments below turn on virtual mode and the 500 ms refresh.
    /// </summary>
    public class PortalPortalInfoControl : SortableListView
    {
        public PortalPortalInfoControl()
            : base(true, 500)
        {
            // The eleven columns map to sub-item indices 0 to 10; the refill path writes indices 1
            // to 10.
            View = View.Details;
            Columns.Add("Name", 120);
            Columns.Add("Local", 80);
            Columns.Add("Remote", 80);
            Columns.Add("Dist. Up/Total", 70).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Inst. Up/Total", 70).TextAlign = HorizontalAlignment.Right;
            Columns.Add("In Now/Max", 90).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Out Now/Max", 90).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Total In", 70).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Total Out", 70).TextAlign = HorizontalAlignment.Right;
            Columns.Add("In/Second", 70).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Out/Second", 70).TextAlign = HorizontalAlignment.Right;

            FullRowSelect = true;
            ShowItemToolTips = true;

            SmallImageList = new ImageList();
            SmallImageList.Images.Add(Properties.Resource.box);
            SmallImageList.Images.Add(Properties.Resource.box_in);
            SmallImageList.Images.Add(Properties.Resource.box_out);
            SmallImageList.Images.Add(Properties.Resource.box_inout);
        }

        protected override void UpdateView()
        {
            IEnumerable<object> lstPortals;

            // Only the call to GetPortals is made under the lock; the returned sequence is
            // enumerated after the lock is released.
            lock (cynotor.ng.synchronization)
            {
                lstPortals = cynotor.ng.portalV2.stats.GetPortals();
            }

            // Collects every reported portal, so the Except below can find rows whose portal is no
            // longer reported.
            List<object> lstNewObjects = new List<object>();

            foreach (var pPortal in lstPortals)
            {
                lstNewObjects.Add(pPortal);

                // If that one is not in the ListView, add it!
                if (!VirtualItems.Contains(pPortal))
                {
                    Add(pPortal);
                }
            }

            // The Except result is copied before removal, because Remove modifies the list that
            // Except is reading.
            foreach (var pPortal in new List<object>(VirtualItems.Except(lstNewObjects)))
            {
                Remove(pPortal);
            }
        }

        protected override void FillListViewItem(ref ListViewItem ListViewItem, object Tag)
        {
            TPortalStats pPortalStats;
            TStatsDistributionInfo pDistributionStats;
            bool bLocalUp = false;
            bool bRemoteUp = false;

            // All four queries take the same Tag object and run under one lock acquisition, so
            // they describe the portal at a single moment.
            lock (cynotor.ng.synchronization)
            {
                pPortalStats = cynotor.ng.portalV2.stats.GetPortalStats(Tag);
                pDistributionStats = cynotor.ng.portalV2.GetStats(Tag);
                bLocalUp = cynotor.ng.portalV2.IsAcceptingSessionsLocal(Tag);
                bRemoteUp = cynotor.ng.portalV2.IsAcceptingSessionsRemote(Tag);
            }

            int iImageIndex;

            // Local up alone gives image 1, remote up alone gives 2, both give 3 and neither gives
            // 0.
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

            if (ListViewItem == null)
            {
                // A null portal name becomes an empty item text. The name is set only here, so a
                // later rename is not shown.
                ListViewItem = new ListViewItem(cynotor.ng.portalV2.GetPortalName(Tag) ?? string.Empty);
                // The tooltip shows the portal object's hash code, which is also set only when the
                // row is created.
                ListViewItem.ToolTipText = string.Format("SystemReference: {0}", Tag.GetHashCode());
                ListViewItem.SubItems.Add(bLocalUp ? "Accepting" : "Not Accepting");
                ListViewItem.SubItems.Add(bRemoteUp ? "Accepting" : "Not Accepting");
                // Shows accepting distributions over total distributions, e.g. "2/4".
                ListViewItem.SubItems.Add(string.Format("{0}/{1}", pDistributionStats.uiDistributionsThatAreAcceptingSessions, pDistributionStats.uiTotalDistributions));
                ListViewItem.SubItems.Add(string.Format("{0}/{1}", pDistributionStats.uiInstancesThatAreAcceptingSessions, pDistributionStats.uiTotalInstances));
                ListViewItem.SubItems.Add(string.Format("{0}/{1}", pPortalStats.uiCurrentInboundSessionCount, pPortalStats.uiMaxInboundSessionCount));
                ListViewItem.SubItems.Add(string.Format("{0}/{1}", pPortalStats.uiCurrentOutboundSessionCount, pPortalStats.uiMaxOutboundSessionCount));
                ListViewItem.SubItems.Add(pPortalStats.uiTotalInboundSessionCount.ToString("#,##"));
                ListViewItem.SubItems.Add(pPortalStats.uiTotalOutboundSessionCount.ToString("#,##"));
                // The per-second rates use "#,##" too, so a rate of 0 shows as an empty cell.
                ListViewItem.SubItems.Add(pPortalStats.InboundPerSecond.ToString("#,##"));
                ListViewItem.SubItems.Add(pPortalStats.OutboundPerSecond.ToString("#,##"));
                ListViewItem.ImageIndex = iImageIndex;
            }
            else
            {
                // Cell 0 and the tooltip are not touched on refill. Only the status, count and
                // rate cells are rewritten.
                SetListViewItemText(ListViewItem.SubItems[1], bLocalUp ? "Accepting" : "Not Accepting");
                SetListViewItemText(ListViewItem.SubItems[2], bRemoteUp ? "Accepting" : "Not Accepting");
                // The arguments are formatted inside SetListViewItemText, e.g. 2 and 4 become
                // "2/4".
                SetListViewItemText(ListViewItem.SubItems[3], "{0}/{1}", pDistributionStats.uiDistributionsThatAreAcceptingSessions, pDistributionStats.uiTotalDistributions);
                SetListViewItemText(ListViewItem.SubItems[4], "{0}/{1}", pDistributionStats.uiInstancesThatAreAcceptingSessions, pDistributionStats.uiTotalInstances);
                SetListViewItemText(ListViewItem.SubItems[5], "{0}/{1}", pPortalStats.uiCurrentInboundSessionCount, pPortalStats.uiMaxInboundSessionCount);
                SetListViewItemText(ListViewItem.SubItems[6], "{0}/{1}", pPortalStats.uiCurrentOutboundSessionCount, pPortalStats.uiMaxOutboundSessionCount);
                SetListViewItemText(ListViewItem.SubItems[7], pPortalStats.uiTotalInboundSessionCount.ToString("#,##"));
                SetListViewItemText(ListViewItem.SubItems[8], pPortalStats.uiTotalOutboundSessionCount.ToString("#,##"));
                SetListViewItemText(ListViewItem.SubItems[9], pPortalStats.InboundPerSecond.ToString("#,##"));
                SetListViewItemText(ListViewItem.SubItems[10], pPortalStats.OutboundPerSecond.ToString("#,##"));
                ListViewItem.ImageIndex = iImageIndex;
            }
        }
    }
}
