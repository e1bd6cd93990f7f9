/*
 * Shows TCP connection statistics records as rows of a ten-column details list, each row with a
 * state icon. UpdateView takes a snapshot from the TCP Statistics singleton under the shared
 * synchronization lock. It then adds records not yet in VirtualItems and removes those no longer
 * reported. FillListViewItem either builds a row for a new record or refreshes only the connect
 * time, state icon and byte counters of an existing row. The refresh indices (1 and 5 to 8) depend
 * on the column order set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cynotor.Ng.Connections.Tcp;
using Cynotor.Ng.Connections.Tcp.Private;
using Cynotor.Ng.Properties;

namespace Cynotor.Ng.Gui
{
    /// <summary> A control which shows TCP connection information </summary>
    public class TcpConnectionsInfoControl : SortableListView<StatisticsRecord>
	{
		/// <summary>
		/// Column order fixes the sub-item indices used on refresh: 1 for connect time and 5 to 8
		/// for traffic. Remote IP, remote info, local IP and Hashcode are written only when a row
		/// is built. Icon indices follow the order images are added: 0 configured outbound, 1
		/// inbound, 2 connected outbound, 3 any other state.
		/// </summary>
		public TcpConnectionsInfoControl()
			: base(true, 500)
		{
			View = System.Windows.Forms.View.Details;
            Columns.Add("Name", 140);                     
            Columns.Add("Connect UTC time", 120);         
            Columns.Add("Remote IP", 120);                
            Columns.Add("Remote info", 300);              
            Columns.Add("Local IP", 120);                 
            Columns.Add("Tx bytes", 60).TextAlign = HorizontalAlignment.Right;    
            Columns.Add("Rx bytes", 60).TextAlign = HorizontalAlignment.Right;    
            Columns.Add("Tx/s", 60).TextAlign = HorizontalAlignment.Right;        
            Columns.Add("Rx/s", 60).TextAlign = HorizontalAlignment.Right;        
            Columns.Add("Hashcode", 100);                 

            FullRowSelect = true;
            ShowItemToolTips = true;

			SmallImageList = new ImageList();
            SmallImageList.Images.Add(Resource.nav_up_red); // 0 -> Out in configured
            SmallImageList.Images.Add(Resource.incoming);   // 1 -> Incoming connection
            SmallImageList.Images.Add(Resource.outgoing);   // 2 -> Out connected (from configured) 
            SmallImageList.Images.Add(Resource.delete3);    // 3 -> Disconnected
        }

        /// <summary>
        /// A null item means a new row, built with all ten sub-items in column order. Otherwise
        /// only the time, icon and four traffic cells are updated in place.
        /// </summary>
        protected override void FillListViewItem(ref ListViewItem ListViewItem, StatisticsRecord Tag)
        {
            if (ListViewItem == null)
            {
                ListViewItem = new System.Windows.Forms.ListViewItem(String.IsNullOrEmpty(Tag.DisplayName) ? "---" : Tag.DisplayName);
                ListViewItem.SubItems.Add(Tag.UtcCreateTime.ToString("yyyy-MM-dd HH:mm:ss"));

                try
                {
                    // States other than the three listed get icon 3. An
                    // ArgumentOutOfRangeException from the ImageIndex setter is swallowed, which
                    // leaves the icon unchanged.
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
            
                ListViewItem.SubItems.Add(Tag.TargetEP.ToString());
                // A null RemoteInfo shows as "-". The byte cells below use "#,##", so 0 shows as
                // an empty cell and 1234567 as "1,234,567" with a comma group separator.
                ListViewItem.SubItems.Add(Tag.RemoteInfo ?? "-");
                ListViewItem.SubItems.Add(Tag.SourceEP.ToString());
                ListViewItem.SubItems.Add(Tag.BytesTX.ToString("#,##"));
                ListViewItem.SubItems.Add(Tag.BytesRX.ToString("#,##"));
                ListViewItem.SubItems.Add(Tag.BytesSecTx.ToString("#,##"));
                ListViewItem.SubItems.Add(Tag.BytesSecRx.ToString("#,##"));
                ListViewItem.SubItems.Add(Tag.Hashcode.ToString());
            }
            else
            {
                SetListViewItemText(ListViewItem.SubItems[1], Tag.UtcCreateTime.ToString("yyyy-MM-dd HH:mm:ss"));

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
        /// The snapshot is taken inside the shared lock and reconciled outside it. Records are
        /// matched through Contains and Except, so StatisticsRecord's equality decides what counts
        /// as new or gone.
        /// </summary>
        protected override void UpdateView()
        {
            // Can't be sure that T = IVirtualListItem
            List<StatisticsRecord> RemoteStats;
            lock (cynotor.ng.synchronization)
            {
                RemoteStats = Cynotor.Ng.Connections.Tcp.Private.Statistics.Instance.GetStatistics();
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
                // The Except result is copied into a list before removal because Except enumerates
                // VirtualItems lazily.
                this.Remove(item);
            }
        }
    }
}
