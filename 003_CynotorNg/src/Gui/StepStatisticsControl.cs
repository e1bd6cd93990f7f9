/*
 * Shows step-control statistics rows in a nine-column details list. UpdateView reads the current
 * rows from StepControlStatistics under the shared synchronization lock. It then adds rows not
 * already in VirtualItems and removes those that are gone. FillListViewItem builds a row the first
 * time and rewrites every column except SystemRef on later passes. The column order in the
 * constructor sets the sub-item indices 1 to 8 that the refresh branch writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cynotor.Ng.DbsV2.StepControl.Private;

namespace Cynotor.Ng.Gui
{
	public class StepStatisticsControl : SortableListView<StepStatisticsRow>
	{
        /// <summary>
        /// Nine columns, whose order fixes the sub-item indices used when a row is refreshed.
        /// </summary>
        public StepStatisticsControl()
			: base(true, 500)
		{
			View = System.Windows.Forms.View.Details;
			Columns.Add("SystemRef", 75);
            Columns.Add("Type", 55);
            Columns.Add("StepSetId", 220);
			Columns.Add("Step", 220);
            Columns.Add("In Progress", 80).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Per/Seconds", 80).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Total", 80).TextAlign = HorizontalAlignment.Right;
            Columns.Add("Delayed (D.H:M:S)", 120);
			Columns.Add("Schema", 180);
		}

		/// <summary>
		/// Reads GetStats inside the shared lock, then adds rows missing from VirtualItems and
		/// removes rows absent from the new list. Matching uses the row type's equality through
		/// Contains and Except.
		/// </summary>
		protected override void UpdateView()
		{
            // Can't be sure that T = IVirtualListItem
            List<StepStatisticsRow> RemoteStats;
            lock (cynotor.ng.synchronization)
            {
                RemoteStats = StepControlStatistics.Instance.GetStats;
            }

            List<StepStatisticsRow> NewVirtualItems = new List<StepStatisticsRow>();

            // Update
			foreach (StepStatisticsRow item in RemoteStats)
			{
                NewVirtualItems.Add(item);
           
                // Add if needed
                if (!VirtualItems.Contains(item))
                {
                    this.Add(item);
                }
			}

            // Remove; can't be sure that T = IVirtualListItem
            foreach (StepStatisticsRow item in new List<StepStatisticsRow>(VirtualItems.Except(NewVirtualItems)))
			{
				// The Except result is copied into a list first because the query reads
				// VirtualItems lazily while Remove changes it.
				this.Remove(item);
			}
		}

		/// <summary>
		/// Unlike the connection lists, the refresh branch rewrites every column after SystemRef,
		/// so a change in type, step set, schema or delay shows up on the next pass.
		/// </summary>
		protected override void FillListViewItem(ref ListViewItem ListViewItem, StepStatisticsRow Tag)
		{
            if (ListViewItem == null)
            {
                ListViewItem = new ListViewItem(Tag.SystemRef);
                if (Tag.IsSubStep)

                {
                    ListViewItem.SubItems.Add("SubStep");
                }
                else
                {
                    ListViewItem.SubItems.Add("Step");
                }
                if (Tag.UsesMachineExclusiveStepIds)
                {
                    // Machine-exclusive step set ids get the local machine name appended; for
                    // example, id S1 on host NODE7 shows as "S1[NODE7]".
                    ListViewItem.SubItems.Add(Tag.StepsetId + "[" + Environment.MachineName + "]");
                }
                else
                {
                    ListViewItem.SubItems.Add(Tag.StepsetId);
                }
                ListViewItem.SubItems.Add(Tag.Step);
                // An inactive step shows "<DOWN>" in place of its in-progress count.
                if (Tag.IsActive)
                {
                    ListViewItem.SubItems.Add(Tag.InProgress.ToString());
                }
                else
                {
                    ListViewItem.SubItems.Add("<DOWN>");
                }
                ListViewItem.SubItems.Add(Tag.StepsPerSecond.ToString());
                ListViewItem.SubItems.Add(Tag.TotalSteps.ToString());
                ListViewItem.SubItems.Add(Tag.TimeSpan);
                ListViewItem.SubItems.Add(Tag.TableSchema);
            }
            else
            {
                if (Tag.IsSubStep)
                {
                    ListViewItem.SubItems[1].Text = "SubStep";
                }
                else
                {
                    ListViewItem.SubItems[1].Text = "Step";
                }
                if (Tag.UsesMachineExclusiveStepIds)
                {
                    ListViewItem.SubItems[2].Text = Tag.StepsetId + "[" + Environment.MachineName + "]";
                }
                else
                {
                    ListViewItem.SubItems[2].Text = Tag.StepsetId;
                }
                ListViewItem.SubItems[3].Text = Tag.Step; 
                if (Tag.IsActive)
                {
                    ListViewItem.SubItems[4].Text = Tag.InProgress.ToString();
                }
                else
                {
                    ListViewItem.SubItems[4].Text = "<DOWN>";
                }
                ListViewItem.SubItems[5].Text = Tag.StepsPerSecond.ToString();
                ListViewItem.SubItems[6].Text = Tag.TotalSteps.ToString();
                ListViewItem.SubItems[7].Text = Tag.TimeSpan;
                ListViewItem.SubItems[8].Text = Tag.TableSchema;
            }
		}
	}
}
