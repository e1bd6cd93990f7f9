/*
 * Shows one row per instance in a virtual, self-refreshing list, scoped to one distribution, to
 * every distribution of one portal, or to all portals. UpdateView copies the chosen instances
 * under the shared synchronization lock, then adds and removes rows in the base list until they
 * match that snapshot. FillListViewItem reads an instance's states, session counters and remote
 * identity under the same lock. It then writes them into ten cells, creating the cells on the
 * first fill and overwriting them on later refills.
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
    public class PortalInstanceInfoControl : SortableListView<object>
    {
        /// <summary>
        /// Scope is chosen by these two fields: a Distribution wins over a Portal, and with both
        /// null every portal is shown.
        /// </summary>
        private readonly Portal Portal = null;
        private readonly Distribution Distribution = null;

        /// <summary>
        /// Runs in virtual mode with a 500 ms refresh timer. The ten columns here match sub-item
        /// indices 0 to 9 in FillListViewItem.
        /// </summary>
        public PortalInstanceInfoControl()
            : base(true, 500)
        {
            View = View.Details;
            Columns.Add("Name", 140);
            Columns.Add("Local", 80);
            Columns.Add("Remote", 80);
            Columns.Add("In Now/Max", 90).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Out Now/Max", 90).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Total In", 90).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Total Out", 90).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Remote Computer Name", 120);
            Columns.Add("Remote Application", 120);
            Columns.Add("Remote Version", 90);

            FullRowSelect = true;
            ShowItemToolTips = true;

            // Image order matches iImageIndex: 0 neither up, 1 local only, 2 remote only, 3 both.
            SmallImageList = new ImageList();
            SmallImageList.Images.Add(Properties.Resource.box);
            SmallImageList.Images.Add(Properties.Resource.box_in);
            SmallImageList.Images.Add(Properties.Resource.box_out);
            SmallImageList.Images.Add(Properties.Resource.box_inout);
        }

        /// <summary>
        /// Both casts throw InvalidCastException for arguments of another type. Distribution may be
        /// left null to show the whole portal.
        /// </summary>
        public PortalInstanceInfoControl(object Portal, object Distribution = null)
            : this()
        {
            this.Portal = (Portal)Portal;
            this.Distribution = (Distribution)Distribution;
        }

        protected override void UpdateView()
        {
            List<Instance> lstInstances = null;

            // The instance lists are copied while holding the shared lock, so the add and remove
            // passes below work on a fixed snapshot.
            lock (cynotor.ng.synchronization)
            {
                if (Distribution != null)
                {
                    lstInstances = new List<Instance>(Distribution.m_lstSortedInstances);
                }
                else if (Portal != null)
                {
                    lstInstances = new List<Instance>();
                    // Instances are gathered distribution by distribution in the dictionary's
                    // enumeration order. Row order on screen comes from the base list's add order
                    // or from the last sort.
                    foreach (var pDistribution in Portal.m_dicDistributions.Values)
                    {
                        lstInstances.AddRange(pDistribution.m_lstSortedInstances);
                    }
                }
                else
                {
                    lstInstances = new List<Instance>();
                    foreach (Portal pPortal in cynotor.ng.portalV2.stats.GetPortals())
                    {
                        foreach (var pDistribution in pPortal.m_dicDistributions.Values)
                        {
                            lstInstances.AddRange(pDistribution.m_lstSortedInstances);
                        }
                    }
                }
            }

            // Each new instance gets a row. Existing rows keep their place and are refreshed when
            // the view asks for them.
            foreach (var pNewInstance in lstInstances)
            {
                // If that one is not in the ListView, add it!
                if (!VirtualItems.Contains(pNewInstance))
                {
                    Add(pNewInstance);
                }
            }

            // The lazy Except result is copied first, because Remove modifies the list that Except
            // is still reading.
            foreach (var pInstance in new List<object>(VirtualItems.Except(lstInstances)))
            {
                Remove(pInstance);
            }
        }

        protected override void FillListViewItem(ref ListViewItem ListViewItem, object Tag)
        {
            // UpdateView only adds Instance objects, so this cast holds for every row.
            var pInstance = (Instance)Tag;

            int iCurrentIn, iMaximumIn, iTotalIn;
            int iCurrentOut, iMaximumOut, iTotalOut;
            bool bLocalUp;
            bool bRemoteUp;

            string sPortalDistibution = null;
            string sRemoteComputerName = null;
            string sRemoteApplication_Instance = null;
            string sRemoteVersion = null;

            lock (cynotor.ng.synchronization)
            {
                bLocalUp = pInstance.LocalState == EState.eUp;
                bRemoteUp = pInstance.RemoteState == EState.eUp;

                // The "now" counts are the sizes of the live session lists, while the maximum and
                // total values come from the instance's counters.
                iCurrentIn = pInstance.m_lstSessionsReceived.Count;
                iMaximumIn = pInstance.MaxSessionsReceived;
                iTotalIn = pInstance.SessionsReceived;

                iCurrentOut = pInstance.m_lstSessionsStarted.Count;
                iMaximumOut = pInstance.MaxSessionsStarted;
                iTotalOut = pInstance.SessionsStarted;

                // The Name cell holds the owning distribution's label, e.g. "Unknown[1/3]", so
                // every instance of one distribution shows the same name.
                sPortalDistibution = string.Format("{0}[{1}/{2}]", pInstance.m_Distribution.m_Portal.m_sConfiguredConnectionName ?? "Unknown", pInstance.m_Distribution.m_iDistributionNumber, pInstance.m_Distribution.m_Portal.m_iActualConfiguredRemoteDistributionSize);
                sRemoteComputerName = pInstance.RemoteComputerName;
                // Gives the remote application name with the remote instance in brackets, e.g.
                // "App[2]".
                sRemoteApplication_Instance = string.Format("{0}[{1}]", pInstance.RemoteApplicationName, pInstance.RemoteInstance);
                sRemoteVersion = pInstance.RemoteVersion;
            }

            int iImageIndex;

            // The four cases map the two states to images 0 to 3. Remote up with local down gives
            // 2.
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
                ListViewItem = new System.Windows.Forms.ListViewItem(sPortalDistibution);
                ListViewItem.SubItems.Add(bLocalUp ? "Accepting" : "Not Accepting");
                ListViewItem.SubItems.Add(bRemoteUp ? "Accepting" : "Not Accepting");
                // Shows current over maximum, e.g. "3/10" for three live received sessions against
                // a maximum of ten.
                ListViewItem.SubItems.Add(string.Format("{0}/{1}", iCurrentIn, iMaximumIn));
                ListViewItem.SubItems.Add(string.Format("{0}/{1}", iCurrentOut, iMaximumOut));
                // With "#,##", a total of 1500 shows as "1,500" and a total of 0 shows as an empty
                // cell.
                ListViewItem.SubItems.Add(iTotalIn.ToString("#,##"));
                ListViewItem.SubItems.Add(iTotalOut.ToString("#,##"));
                ListViewItem.SubItems.Add(sRemoteComputerName);
                ListViewItem.SubItems.Add(sRemoteApplication_Instance);
                ListViewItem.SubItems.Add(sRemoteVersion);
                ListViewItem.ImageIndex = iImageIndex;
            }
            else
            {
                // Refills overwrite all ten cells in place. The row keeps its position until the
                // next sort.
                ListViewItem.SubItems[0].Text = sPortalDistibution;
                ListViewItem.SubItems[1].Text = bLocalUp ? "Accepting" : "Not Accepting";
                ListViewItem.SubItems[2].Text = bRemoteUp ? "Accepting" : "Not Accepting";
                ListViewItem.SubItems[3].Text = string.Format("{0}/{1}", iCurrentIn, iMaximumIn);
                ListViewItem.SubItems[4].Text = string.Format("{0}/{1}", iCurrentOut, iMaximumOut);
                ListViewItem.SubItems[5].Text = iTotalIn.ToString("#,##");
                ListViewItem.SubItems[6].Text = iTotalOut.ToString("#,##");
                ListViewItem.SubItems[7].Text = sRemoteComputerName;
                ListViewItem.SubItems[8].Text = sRemoteApplication_Instance;
                ListViewItem.SubItems[9].Text = sRemoteVersion;
                ListViewItem.ImageIndex = iImageIndex;
            }
        }
    }
}
