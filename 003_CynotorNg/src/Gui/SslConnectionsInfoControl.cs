/*
 * Shows SSL connection statistics records as rows of a nine-column details list, each row with a
 * state icon. UpdateView takes a snapshot from the SSL Statistics singleton under the shared
 * synchronization lock. It then adds records not yet in VirtualItems and removes those no longer
 * in the snapshot. FillListViewItem either builds a row for a new record or refreshes the parts of
 * an existing row that change. The column order set in the constructor fixes the sub-item indices
 * used on refresh: 2 for connect time and 5 to 8 for the byte counters and rates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cynotor.Ng.Connections.Ssl;
using Cynotor.Ng.Connections.Ssl.Private;
using Cynotor.Ng.Properties;

namespace Cynotor.Ng.Gui
{
    /// <summary> A control which shows SSL connection information </summary>
    public class SslConnectionsInfoControl : SortableListView<StatisticsRecord>
	{
		/// <summary>
		/// Column order here fixes the sub-item indices that FillListViewItem writes on refresh, so
		/// moving a column means changing those indices too. The order of the image list is the
		/// icon index scheme: 0 for configured outbound, 1 for inbound, 2 for connected outbound
		/// and 3 for any other state.
		/// </summary>
		public SslConnectionsInfoControl()
			: base(true, 500)
		{
			View = System.Windows.Forms.View.Details;
            Columns.Add("Name", 140);
            Columns.Add("Certificate\t", 140);
            Columns.Add("Connect UTC time", 120);
            Columns.Add("Local IP", 120);
            Columns.Add("Remote IP", 120);
            Columns.Add("Tx bytes", 60).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Rx bytes", 60).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Tx/s", 60).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Rx/s", 60).TextAlign = HorizontalAlignment.Right;

            FullRowSelect = true;
            ShowItemToolTips = true;

			SmallImageList = new ImageList();
            SmallImageList.Images.Add(Resource.nav_up_red); // 0 -> Out in configured
            SmallImageList.Images.Add(Resource.incoming);   // 1 -> Incoming connection
            SmallImageList.Images.Add(Resource.outgoing);   // 2 -> Out connected (from configured) 
            SmallImageList.Images.Add(Resource.delete3);    // 3 -> Disconnected
        }

        /// <summary>
        /// A null item means a new row, and all nine sub-items are created in column order.
        /// Otherwise only the connect time, the state icon and the four traffic counters are
        /// rewritten. Name, certificate and endpoints keep the values they had when the row was
        /// built.
        /// </summary>
        protected override void FillListViewItem(ref ListViewItem ListViewItem, StatisticsRecord Tag)
        {
            if (ListViewItem == null)
            {
                ListViewItem = new System.Windows.Forms.ListViewItem(String.IsNullOrEmpty(Tag.DisplayName) ? "---" : Tag.DisplayName);
                ListViewItem.SubItems.Add(Tag.CertificateName);

                try
                {
                    // Every state other than the three listed falls to icon 3. An
                    // ArgumentOutOfRangeException from setting ImageIndex is swallowed, which
                    // leaves the icon as it was.
                    switch (Tag.State)
                    {
                        case StatisticsRecord.EState.OutboundConfigured:
                            ListViewItem.ImageIndex = 0; 
                            break;

                        case StatisticsRecord.EState.InboundConnected:
                            ListViewItem.ImageIndex = 1; 
                            break;

                        case StatisticsRecord.EState.OutboundConnected:
                            ListViewItem.ImageIndex = 2; 
                            break;

                        default:
                            ListViewItem.ImageIndex = 3; 
                            break;
                    }
                }
                catch (ArgumentOutOfRangeException) { }
            
                ListViewItem.SubItems.Add(Tag.UtcCreateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                ListViewItem.SubItems.Add(Tag.SourceEP.ToString());
                ListViewItem.SubItems.Add(Tag.TargetEP.ToString());
                
                // The "#,##" format groups digits, so 1234567 becomes "1,234,567" with a comma
                // group separator, and a value of 0 gives an empty cell.
                ListViewItem.SubItems.Add(Tag.BytesTX.ToString("#,##"));
                ListViewItem.SubItems.Add(Tag.BytesRX.ToString("#,##"));
                
                ListViewItem.SubItems.Add(Tag.BytesSecTx.ToString("#,##"));
                ListViewItem.SubItems.Add(Tag.BytesSecRx.ToString("#,##"));
            }
            else
            {
                SetListViewItemText(ListViewItem.SubItems[2], Tag.UtcCreateTime.ToString("yyyy-MM-dd HH:mm:ss"));

                try
                {
                    switch (Tag.State)
                    {
                        case StatisticsRecord.EState.OutboundConfigured:
                            ListViewItem.ImageIndex = 0;
                            break;

                        case StatisticsRecord.EState.InboundConnected:
                            ListViewItem.ImageIndex = 1;
                            break;

                        case StatisticsRecord.EState.OutboundConnected:
                            ListViewItem.ImageIndex = 2;
                            break;

                        default:
                            ListViewItem.ImageIndex = 3;
                            break;
                    }
                }
                catch (ArgumentOutOfRangeException) { }

                SetListViewItemText(ListViewItem.SubItems[5], Tag.BytesTX.ToString("#,##"));
                SetListViewItemText(ListViewItem.SubItems[6], Tag.BytesRX.ToString("#,##"));

                SetListViewItemText(ListViewItem.SubItems[7], Tag.BytesSecTx.ToString("#,##"));
                SetListViewItemText(ListViewItem.SubItems[8], Tag.BytesSecRx.ToString("#,##"));

            }
        }

        /// <summary>
        /// Takes the snapshot inside the shared lock, then reconciles outside it: records new to
        /// VirtualItems are added, and records missing from the snapshot are removed. Matching uses
        /// Contains and Except, so it follows StatisticsRecord's equality.
        /// </summary>
        protected override void UpdateView()
        {
            // Can't be sure that T = IVirtualListItem
            List<StatisticsRecord> RemoteStats;
            lock (cynotor.ng.synchronization)
            {
                RemoteStats = Cynotor.Ng.Connections.Ssl.Private.Statistics.Instance.GetStatistics();
            }

            List<StatisticsRecord> NewVirtualItems = new List<StatisticsRecord>();

            // Update 
            foreach (StatisticsRecord item in RemoteStats)
            {
                NewVirtualItems.Add(item);

                // Add if needed
                if (!VirtualItems.Contains(item))
                {
                    this.Add(item);
                }
            }

            // Remove; can't be sure that T = IVirtualListItem
            foreach (StatisticsRecord item in new List<StatisticsRecord>(VirtualItems.Except(NewVirtualItems)))                                                              
            {
                // Except reads VirtualItems lazily, so its result is copied into a list before any
                // Remove changes that collection during the loop.
                this.Remove(item);
            }
        }
    }
}
