/*
 * Shows log and trace queue figures as a two-column list: log queue size, trace queue size and the
 * time of the last trace flow-limiter action. UpdateView adds each EField value as a row tag once.
 * FillListViewItem reads the live value for its field every time it builds or refreshes that row.
 * Column headers are empty, and the first column holds each field's label.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;

namespace Cynotor.Ng.Gui
{
    /// <summary> A control which shows log and trace queue details </summary>
    public class TraceDetailsList : SortableListView
    {
        public TraceDetailsList()
            : base(true, 1000)
        {
            View = System.Windows.Forms.View.Details;
            Columns.Add("", 140);
            Columns.Add("", 120);
        }

        /// <summary>
        /// The row labels are written as Description attributes on the enum values.
        /// </summary>
        enum EField
        {
            [Description("Log Queue Size")]
            LogQueueSize,

            [Description("Trace Queue Size")]
            TraceQueueSize,

            [Description("Last Trace FlowLimiter Action")]
            LastTraceFlowLimiterAction
        }

        /// <summary>
        /// The row set never changes, so the rows are added only on the first update outside design
        /// mode, and the flag stops them from being added again.
        /// </summary>
        bool ItemsAdded = false;
        protected override void UpdateView()
        {
            if (!DesignMode)
            {
                if (!ItemsAdded)
                {
                    foreach (EField item in Enum.GetValues(typeof(EField)))
                    {
                        Add(item);
                    }
                    ItemsAdded = true;
                }
            }
        }

        /// <summary>
        /// Builds a new row with its label and current value, or replaces only the value cell of an
        /// existing row. Values are read directly on each call, so they are never cached.
        /// </summary>
        protected override void FillListViewItem(ref ListViewItem ListViewItem, object Tag)
        {
            EField field = (EField)Tag;
            if (ListViewItem == null)
            {
                ListViewItem = new System.Windows.Forms.ListViewItem(field.GetDescription());
                switch (field)
                { 
                    case EField.LogQueueSize:
                        ListViewItem.SubItems.Add(cynotor.ng.logtrace.log.QueueSize.ToString());
                        break;
                    case EField.TraceQueueSize:
                        ListViewItem.SubItems.Add(cynotor.ng.logtrace.trace.QueueSize.ToString());
                        break;
                    case EField.LastTraceFlowLimiterAction:
                        // Empty until a flow-limiter action has been recorded; after that, the
                        // time is shown as yyyy-MM-dd HH:mm:ss.
                        ListViewItem.SubItems.Add(cynotor.ng.logtrace.trace.LastFlowLimiterAction.HasValue ? cynotor.ng.logtrace.trace.LastFlowLimiterAction.Value.ToString("yyyy-MM-dd HH:mm:ss") : String.Empty);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (field)
                {
                    case EField.LogQueueSize:
                        ListViewItem.SubItems[1].Text = cynotor.ng.logtrace.log.QueueSize.ToString();
                        break;
                    case EField.TraceQueueSize:
                        ListViewItem.SubItems[1].Text = cynotor.ng.logtrace.trace.QueueSize.ToString();
                        break;
                    case EField.LastTraceFlowLimiterAction:
                        ListViewItem.SubItems[1].Text = cynotor.ng.logtrace.trace.LastFlowLimiterAction.HasValue ? cynotor.ng.logtrace.trace.LastFlowLimiterAction.Value.ToString("yyyy-MM-dd HH:mm:ss") : String.Empty;
                        break;
                    default:
                        break;
                }
            } 
        }
    }
}
