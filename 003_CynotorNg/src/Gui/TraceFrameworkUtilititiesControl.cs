/*
 * Builds a panel of checkboxes, one per value of the utilities-framework trace activity enum, plus
 * an "All Activities" box that summarizes them. Toggling a box calls Trace.Enable for
 * ApplicationPart.FrameworkUtilities and stores activity, applicationpart and enable entries in
 * the machine configuration inside a configuration transaction. Trace.TracingChanged events from
 * elsewhere are moved onto the UI thread and update the matching box. Each programmatic change to
 * a box first detaches its handler, so it does not write configuration again. Without the enum
 * type in the init parameters, the panel shows only an info label, and the activity list and
 * summary box stay null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng;

namespace Cynotor.Ng.gui
{
    public class TraceFrameworkUtilititiesControl : FlowLayoutPanel, IConfiguration
    {
        /// <summary>
        /// Activity values sorted by name; CheckAllActivities reads the trace state from this list,
        /// not from the checkboxes.
        /// </summary>
        readonly List<Enum> FrameworkExtensionsActivities;
        readonly CheckBox ckAllActivities;

        private System.ComponentModel.IContainer components;

        public TraceFrameworkUtilititiesControl()
        {
            InitializeComponent();

            FlowDirection = FlowDirection.LeftToRight;

            // The event subscription is undone in Dispose.
            lock (cynotor.ng.synchronization)
            {
                Trace.TracingChanged += Trace_TracingChanged;
            }

            if (cynotor.InitParameters.UtilitiesFrameworkTraceActivityEnumType != null)
            {
                FrameworkExtensionsActivities = new List< Enum>();

                foreach (Enum FrameworkExtensionsActivity in Enum.GetValues(cynotor.InitParameters.UtilitiesFrameworkTraceActivityEnumType))
                {
                    FrameworkExtensionsActivities.Add(FrameworkExtensionsActivity);
                }

                // Sorted alphabetically by name, not by numeric value, so the boxes appear in name
                // order.
                FrameworkExtensionsActivities.Sort( (a, b) => String.Compare(a.ToString(), b.ToString()));

                ToolTip ToolTip = new ToolTip();
                ToolTip.InitialDelay = 0;
                // Tooltips appear at once and stay up as long as the pointer is over the box.
                ToolTip.AutoPopDelay = int.MaxValue;
                ToolTip.ShowAlways = true;

                ckAllActivities = new CheckBox();
                ckAllActivities.Text = "All Activities";
                ckAllActivities.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                // The bottom margin adds the box's own height, leaving a gap between the summary
                // box and the activity boxes.
                ckAllActivities.Margin = new System.Windows.Forms.Padding(1, 1, 1, 2 + ckAllActivities.Height);
                // 24 pixels are added to the measured text width to leave room for the check
                // glyph.
                ckAllActivities.Width = 24 + System.Windows.Forms.TextRenderer.MeasureText(ckAllActivities.Text, ckAllActivities.Font).Width;
                ckAllActivities.CheckStateChanged += ckAllActivities_CheckStateChanged;
                ToolTip.SetToolTip(ckAllActivities, "Enable or disable all framework utilities trace activities");

                Controls.Add(ckAllActivities);


                foreach (Enum FrameworkExtensionsActivity in FrameworkExtensionsActivities)
                {
                    int ActivityID = Convert.ToInt32(FrameworkExtensionsActivity);
                    string ActivityText = FrameworkExtensionsActivity.ToString();

                    CheckBox ckApplicationActivity = new CheckBox();
                    ckApplicationActivity.Tag = FrameworkExtensionsActivity;
                    ckApplicationActivity.Text = ActivityText;
                    ckApplicationActivity.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                    ckApplicationActivity.AutoSize = true;
                    ckApplicationActivity.Margin = new System.Windows.Forms.Padding(5);
                    // The tooltip shows the numeric value that ChangeActivity stores as
                    // "activity", and part 5, the value it stores as "applicationpart".
                    ToolTip.SetToolTip(ckApplicationActivity, String.Format("{0} Config ID: {1} (ApplicationPart 5)", ActivityText, ActivityID));

                    lock (cynotor.ng.synchronization)
                    {
                        // The initial state comes from Trace and is set before the CheckedChanged
                        // handler is attached, so building the panel writes no configuration.
                        ckApplicationActivity.Checked = Trace.Enabled(ApplicationPart.FrameworkUtilities, ActivityID);
                    }
                    ckApplicationActivity.CheckedChanged += ckApplicationActivity_CheckedChanged;

                    Controls.Add(ckApplicationActivity);
                }

                // Sets the summary box once all activity boxes exist.
                CheckAllActivities();
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;

                System.Windows.Forms.Label lbInfo = new System.Windows.Forms.Label();
                lbInfo.Text = "Init the utilities framework to use this view.";
                lbInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                lbInfo.Width = 24 + System.Windows.Forms.TextRenderer.MeasureText(lbInfo.Text, lbInfo.Font).Width;

                Controls.Add(lbInfo);
            }
        }

        /// <summary>
        /// A single user toggle runs ChangeActivity with no transaction. It therefore opens and
        /// commits its own transaction and then refreshes the summary box.
        /// </summary>
        void ckApplicationActivity_CheckedChanged(object sender, EventArgs e)
        {
            if (!DesignMode)
            {
                lock (cynotor.ng.synchronization)
                {
                    CheckBox ckApplicationActivity = ((CheckBox)sender);
                    lock (cynotor.ng.synchronization)
                    {
                        using (new TraceDisabler())
                        {
                            ChangeActivity(ckApplicationActivity.Tag as Enum, ckApplicationActivity.Checked);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the summary box's new state to every activity box in one shared configuration
        /// transaction, committed after the loop.
        /// </summary>
        void ckAllActivities_CheckStateChanged(object sender, EventArgs e)
        {
            if (!DesignMode)
            {
                lock (cynotor.ng.synchronization)
                {
                    using (new TraceDisabler())
                    {
                        cynotor.ng.configurationV2.set.transaction.Start(
                            this,
                            null,
                            out object SystemReferenceConfigurationTransaction);

                        foreach (object Control in Controls)
                        {
                            CheckBox ckApplicationActivity = Control as CheckBox;
                            // The summary box itself is skipped; every other CheckBox in Controls
                            // is an activity box whose Tag is its enum value.
                            if (ckApplicationActivity != null && ckApplicationActivity != this.ckAllActivities)
                            {
                                try
                                {
                                    // Detaching the handler stops each assignment from starting
                                    // its own transaction; the finally block reattaches it even if
                                    // ChangeActivity throws.
                                    ckApplicationActivity.CheckedChanged -= ckApplicationActivity_CheckedChanged;
                                    // Any state other than Checked, including Indeterminate, turns
                                    // the activity off.
                                    ckApplicationActivity.Checked = ckAllActivities.CheckState == CheckState.Checked;
                                    ChangeActivity(ckApplicationActivity.Tag as Enum, ckApplicationActivity.Checked, SystemReferenceConfigurationTransaction);
                                }
                                finally
                                {
                                    ckApplicationActivity.CheckedChanged += ckApplicationActivity_CheckedChanged;
                                }
                            }
                        }

                        cynotor.ng.configurationV2.set.transaction.Commit(SystemReferenceConfigurationTransaction);
                    }
                }
            }
        }

        /// <summary>
        /// Can be raised off the UI thread: in that case it re-posts itself with BeginInvoke and
        /// returns, and the real work runs on the control's thread.
        /// </summary>
        void Trace_TracingChanged(object sender, TraceChangedEventArgs e)
        {
            if (!DesignMode)
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new EventHandler<TraceChangedEventArgs>(Trace_TracingChanged), this, e);
                }
                else
                {
                    // Only events that name an activity of the FrameworkUtilities part concern
                    // this panel.
                    if (e.Activity != null && e.ApplicationPart == ApplicationPart.FrameworkUtilities)
                    {
                        foreach (object Control in Controls)
                        {
                            CheckBox ckApplicationActivity = Control as CheckBox;
                            // The activity box's Tag enum value is unboxed to int and compared
                            // with the event's activity number.
                            if (ckApplicationActivity != null && ckApplicationActivity != ckAllActivities && (int)ckApplicationActivity.Tag == e.Activity)
                            {
                                // The box is changed only if it differs, with its handler detached
                                // so the external change is not written back to configuration.
                                if (ckApplicationActivity.Checked != e.Enabled)
                                {
                                    try
                                    {
                                        ckApplicationActivity.CheckedChanged -= ckApplicationActivity_CheckedChanged;
                                        ckApplicationActivity.Checked = e.Enabled;
                                    }
                                    finally
                                    {
                                        ckApplicationActivity.CheckedChanged += ckApplicationActivity_CheckedChanged;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the trace change immediately, then records it under a key named after the enum
        /// value. Example: a value named Foo is stored under
        /// storage\trace\activities\activity\frameworkextensionsFoo with activity = its number,
        /// applicationpart = 5 and enable = 1 or 0. With no transaction passed, it starts one,
        /// commits it and refreshes the summary box. With a caller's transaction, the commit and
        /// refresh are left to the caller.
        /// </summary>
        void ChangeActivity(Enum Activity, bool Enable, object SystemReferenceTransaction = null)
        {
            if (!DesignMode)
            {
                Trace.Enable(ApplicationPart.FrameworkUtilities, Activity, Enable);

                bool IsTransaction = false;
                if (SystemReferenceTransaction == null)
                {
                    cynotor.ng.configurationV2.set.transaction.Start(
                        this,
                        null,
                        out SystemReferenceTransaction);

                    IsTransaction = true;
                }

                string FrameworkExtensionsActivity = Enum.GetName(cynotor.InitParameters.UtilitiesFrameworkTraceActivityEnumType, Activity);

                cynotor.ng.configurationV2.set.transaction.Store(
                    SystemReferenceTransaction,
                    EConfigLocation.MACHINE_SYSTEM,
                    String.Format("storage\\trace\\activities\\activity\\frameworkextensions{0}", FrameworkExtensionsActivity),
                    "activity",
                    Convert.ToInt32(Activity));

                cynotor.ng.configurationV2.set.transaction.Store(
                    SystemReferenceTransaction,
                    EConfigLocation.MACHINE_SYSTEM,
                    String.Format("storage\\trace\\activities\\activity\\frameworkextensions{0}", FrameworkExtensionsActivity),
                    "applicationpart",
                    5);

                cynotor.ng.configurationV2.set.transaction.Store(
                    SystemReferenceTransaction,
                    EConfigLocation.MACHINE_SYSTEM,
                    String.Format("storage\\trace\\activities\\activity\\frameworkextensions{0}", FrameworkExtensionsActivity),
                    "enable",
                    Enable ? 1 : 0);

                if (IsTransaction)
                {
                    cynotor.ng.configurationV2.set.transaction.Commit(SystemReferenceTransaction);

                    CheckAllActivities();
                }
            }
        }

        /// <summary>
        /// Computes the summary box state: Checked or Unchecked when every activity matches the
        /// first one, Indeterminate otherwise. Example: enabled, enabled, disabled gives
        /// Indeterminate. The state is read from Trace.Enabled rather than the checkboxes.
        /// </summary>
        void CheckAllActivities()
        {
            if (!DesignMode)
            {
                lock (cynotor.ng.synchronization)
                {
                    bool? IsFirstChecked = null;
                    bool IsAllChecked = true;

                    foreach (Enum FrameworkExtensionsActivity in FrameworkExtensionsActivities)
                    {
                        bool IsChecked = Trace.Enabled(ApplicationPart.FrameworkUtilities, FrameworkExtensionsActivity);

                        if (IsFirstChecked == null)
                        {
                            IsFirstChecked = IsChecked;
                        }
                        else if (IsFirstChecked != IsChecked)
                        {
                            IsAllChecked = false;
                        }
                    }

                    try
                    {
                        // Detached so that setting the summary state does not fire the bulk update
                        // that rewrites every activity.
                        ckAllActivities.CheckStateChanged -= ckAllActivities_CheckStateChanged;

                        if (IsAllChecked)
                        {
                            ckAllActivities.CheckState = (bool)IsFirstChecked ? CheckState.Checked : CheckState.Unchecked;
                        }
                        else
                        {
                            ckAllActivities.CheckState = CheckState.Indeterminate;
                        }
                    }
                    finally
                    {
                        ckAllActivities.CheckStateChanged += ckAllActivities_CheckStateChanged;
                    }
                }
            }
        }

        #region IConfiguration Members

        public void IConfiguration_Success(object systemReferenceConfiguration, object clientReference)
        {
        }

        public void IConfiguration_Failed(object systemReferenceConfiguration, object clientReference, string errorDescription)
        {
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the handler from the Trace event, which otherwise keeps calling into
                // this disposed control.
                lock (cynotor.ng.synchronization)
                    Trace.TracingChanged -= Trace_TracingChanged;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
        }
    }
}
