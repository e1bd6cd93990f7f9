/*
 * Shows one check box per framework trace activity, plus a master "All Activities" box, and keeps
 * them in step with the trace switches and the stored configuration. The constructor reads each
 * activity's state from Trace.Enabled and adds the boxes in name order. A user click goes through
 * ChangeActivity, which calls Trace.Enable and then stores the setting in a configuration
 * transaction. Changes made elsewhere arrive through Trace.TracingChanged and only move the
 * matching box. Whenever code sets a box, that box's handler is detached or not yet attached, so
 * these updates write nothing back; CheckAllActivities then recomputes the master box's three-way
 * state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.LogTrace;
using System.Security.Permissions;

namespace Cynotor.Ng.Gui
{
    public class TraceFrameworkControl : FlowLayoutPanel, IConfiguration
    {
        /// <summary>
        /// All values of the Activity enum, sorted by name; this is the order the boxes are added
        /// in and the set CheckAllActivities inspects.
        /// </summary>
        private readonly List<Activity> FrameworkActivities;
        /// <summary>
        /// Master box; its Tag stays null, so every loop over Controls excludes it by reference
        /// before casting a Tag to Activity.
        /// </summary>
        private readonly CheckBox ckAllActivities = null;

        private System.ComponentModel.IContainer components;

        public TraceFrameworkControl()
        {
            InitializeComponent();

            FlowDirection = System.Windows.Forms.FlowDirection.TopDown;

            FrameworkActivities = new List<Activity>();

            foreach (Activity a in Enum.GetValues(typeof(Activity)))
                FrameworkActivities.Add(a);

            // Sorts by display name rather than numeric value, e.g. values named B = 1 and A = 2
            // are listed A then B.
            FrameworkActivities.Sort((Activity a, Activity b) =>
            {
                return string.Compare(a.ToString(), b.ToString());
            });

            // The subscription lets the event source hold a reference to this control; Dispose
            // removes it under the same lock.
            lock (cynotor.ng.synchronization)
                Trace.TracingChanged += new EventHandler<TraceChangedEventArgs>(Trace_TracingChanged);

            ToolTip tt = new ToolTip();
            // A zero initial delay and the largest auto-pop delay make tooltips appear at once and
            // stay while the pointer rests; ShowAlways shows them even when the form is inactive.
            tt.InitialDelay = 0;
            tt.AutoPopDelay = int.MaxValue;
            tt.ShowAlways = true;

            //
            // Create "All Activities" CheckBox
            //
            ckAllActivities = new CheckBox();
            ckAllActivities.Text = "All Activities";
            ckAllActivities.TextAlign = ContentAlignment.MiddleLeft;
            // The bottom margin adds the box's own height, leaving a gap of about one row between
            // the master box and the activity list.
            ckAllActivities.Margin = new Padding(1, 1, 1, 2 + ckAllActivities.Height);
            // 24 pixels leave room for the check glyph beside text measured on one unclipped line,
            // so the label is not cut short.
            ckAllActivities.Width = 24 + TextRenderer.MeasureText(ckAllActivities.Text,
                                                                  ckAllActivities.Font,
                                                                  new Size(int.MaxValue, int.MaxValue),
                                                                  TextFormatFlags.NoClipping | TextFormatFlags.SingleLine).Width;
            ckAllActivities.CheckStateChanged += new EventHandler(ckAllActivities_CheckStateChanged);
            tt.SetToolTip(ckAllActivities, "Enable or disable all framework trace activities");

            Controls.Add(ckAllActivities);

            //
            // Add controls for Framework Activities
            //
            foreach (Activity fa in FrameworkActivities)
            {
                int configID = (int)fa;
                string name = fa.ToString();

                CheckBox ck = new CheckBox();
                // The Tag carries the activity; every handler reads it back to know which switch
                // the box drives.
                ck.Tag = fa;
                ck.Text = name;
                ck.TextAlign = ContentAlignment.MiddleLeft;
                ck.Margin = new Padding(1);
                ck.Width = 24 + TextRenderer.MeasureText(name,
                                                          ck.Font,
                                                          new Size(int.MaxValue, int.MaxValue),
                                                          TextFormatFlags.NoClipping | TextFormatFlags.SingleLine).Width;

                // The ID is the enum's numeric value, e.g. a value of 7 shows "Config ID: 7".
                tt.SetToolTip(ck, string.Format("{0} Config ID: {1} (ApplicationPart 2)", name, configID));

                // Set before CheckedChanged is hooked, so the initial state does not call
                // ChangeActivity or write configuration.
                lock (cynotor.ng.synchronization)
                    ck.Checked = Trace.Enabled(ApplicationPart.Framework, fa);

                ck.CheckedChanged += new EventHandler(ckFrameworkActivity_CheckedChanged);
                this.Controls.Add(ck);
            }

            // Runs once all boxes exist; it sets the master box with its handler detached, so the
            // startup state writes nothing.
            lock (cynotor.ng.synchronization)
                CheckAllActivities();
        }

        private void Trace_TracingChanged(object sender, TraceChangedEventArgs e)
        {
            if (!DesignMode)
            {
                // The event may be raised on another thread; BeginInvoke re-enters this handler on
                // the UI thread without blocking the raiser.
                if (this.InvokeRequired)
                    BeginInvoke(new EventHandler<TraceChangedEventArgs>(Trace_TracingChanged), this, e);
                else if (e.Activity != null && e.ApplicationPart == ApplicationPart.Framework)
                    foreach (Control c in Controls)
                        if (c is CheckBox)
                        {
                            CheckBox ck = (CheckBox)c;

                            // The reference test comes first and keeps the null-Tag master box out
                            // of the cast; the Checked comparison skips boxes already showing the
                            // new state.
                            if (ck != ckAllActivities && (int)(Activity)ck.Tag == e.Activity.Value && ck.Checked != e.Enabled)
                            {
                                try
                                {
                                    // Detaching stops ChangeActivity from running again and
                                    // storing a change that came from the trace side. A new
                                    // delegate over the same target and method compares equal, so
                                    // the removal succeeds.
                                    ck.CheckedChanged -= new EventHandler(ckFrameworkActivity_CheckedChanged);
                                    ck.Checked = e.Enabled;
                                    CheckAllActivities();
                                }
                                finally
                                {
                                    // Runs even if setting Checked or CheckAllActivities throws,
                                    // so the box never stays without its handler.
                                    ck.CheckedChanged += new EventHandler(ckFrameworkActivity_CheckedChanged);
                                }
                            }
                        }
            }
        }

        private void ckFrameworkActivity_CheckedChanged(object sender, EventArgs e)
        {
            if (!DesignMode)
            {
                CheckBox c = (CheckBox)sender;

                // Only user changes reach here, since code-driven changes detach this handler; no
                // transaction is passed, so ChangeActivity opens and commits its own.
                lock (cynotor.ng.synchronization)
                    using (CLogTrace.FunctionEntry(ETracingLevel.TRC_LOG_CATEGORY_5))
                        ChangeActivity((Activity)c.Tag, c.Checked);
            }
        }

        private void ckAllActivities_CheckStateChanged(object sender, EventArgs e)
        {
            if (!DesignMode)
            {
                lock (cynotor.ng.synchronization)
                    using (CLogTrace.FunctionEntry(ETracingLevel.TRC_LOG_CATEGORY_5))
                    {
                        // One transaction covers every activity, so all stores are committed
                        // together at the end rather than once per box.
                        cynotor.ng.configurationV2.set.transaction.Start(this, null, out object SystemReferenceTransaction);

                        foreach (Control c in Controls)
                            if (c is CheckBox)
                            {
                                CheckBox ck = (CheckBox)c;

                                if (ck != ckAllActivities)
                                {
                                    try
                                    {
                                        ck.CheckedChanged -= new EventHandler(ckFrameworkActivity_CheckedChanged);
                                        // Only Checked maps to true; Unchecked or Indeterminate
                                        // disables each activity.
                                        ck.Checked = ckAllActivities.CheckState == CheckState.Checked;
                                        // With a transaction passed in, ChangeActivity neither
                                        // commits nor calls CheckAllActivities; the master box
                                        // already matches every child, so no refresh follows.
                                        ChangeActivity((Activity)ck.Tag, ck.Checked, SystemReferenceTransaction);
                                    }
                                    finally
                                    {
                                        ck.CheckedChanged += new EventHandler(ckFrameworkActivity_CheckedChanged);
                                    }
                                }
                            }

                        cynotor.ng.configurationV2.set.transaction.Commit(SystemReferenceTransaction);
                    }
            }
        }

        /// <summary>
        /// Switches one framework activity and persists it. With no transaction given it opens one,
        /// commits it and refreshes the master box; with one given, the caller owns commit and
        /// refresh.
        /// </summary>
        private void ChangeActivity(Activity Activity, bool Enable, object SystemReferenceTransaction = null)
        {
            if (!DesignMode)
            {
                using (Synchronization.Lock())
                using (CLogTrace.FunctionEntry(ETracingLevel.TRC_LOG_CATEGORY_5))
                {
                    // The live trace switch changes before anything is stored.
                    Trace.Enable(ApplicationPart.Framework, Activity, Enable);

                    bool CommitTx = false;

                    if (SystemReferenceTransaction == null)
                    {
                        cynotor.ng.configurationV2.set.transaction.Start(this, null, out SystemReferenceTransaction);
                        CommitTx = true;
                    }

                    // Three values go under one key per activity, built from the enum name: for an
                    // activity named X the key ends in activity\fwX and holds activity = X's
                    // numeric value, applicationpart = the Framework value and enable = 1 or 0.
                    cynotor.ng.configurationV2.set.transaction.Store(SystemReferenceTransaction, EConfigLocation.MACHINE_SYSTEM, string.Format("storage\\trace\\activities\\activity\\fw{0}", Activity), "activity", (int)Activity);
                    cynotor.ng.configurationV2.set.transaction.Store(SystemReferenceTransaction, EConfigLocation.MACHINE_SYSTEM, string.Format("storage\\trace\\activities\\activity\\fw{0}", Activity), "applicationpart", (int)ApplicationPart.Framework);
                    cynotor.ng.configurationV2.set.transaction.Store(SystemReferenceTransaction, EConfigLocation.MACHINE_SYSTEM, string.Format("storage\\trace\\activities\\activity\\fw{0}", Activity), "enable", Enable ? 1 : 0);

                    if (CommitTx)
                    {
                        cynotor.ng.configurationV2.set.transaction.Commit(SystemReferenceTransaction);
                        CheckAllActivities();
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Without removal the event source would keep this control alive and keep calling
                // its handler after disposal.
                lock (cynotor.ng.synchronization)
                    Trace.TracingChanged -= new EventHandler<TraceChangedEventArgs>(Trace_TracingChanged);
            }

            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        /// <summary>
        /// Sets the master box from Trace.Enabled rather than from the boxes: Checked if every
        /// activity is enabled, Unchecked if none is, Indeterminate if they differ. E.g. enabled,
        /// enabled, disabled: Checked takes true from the first, the third differs, AllChecked
        /// turns false, so the box shows Indeterminate.
        /// </summary>
        private void CheckAllActivities()
        {
            if (!DesignMode)
                lock (cynotor.ng.synchronization)
                    using (CLogTrace.FunctionEntry(ETracingLevel.TRC_LOG_CATEGORY_5))
                    {
                        // Holds the first activity's state; each later activity is compared
                        // against it.
                        bool? Checked = null;
                        bool AllChecked = true;

                        foreach (Activity a in FrameworkActivities)
                        {
                            bool Enabled = Trace.Enabled(ApplicationPart.Framework, a);

                            if (!Checked.HasValue)
                                Checked = Enabled;
                            else if (Checked.Value != Enabled)
                                AllChecked = false;
                        }

                        try
                        {
                            // Detached so that setting the state here does not rerun the bulk
                            // update and rewrite every activity.
                            ckAllActivities.CheckStateChanged -= new EventHandler(ckAllActivities_CheckStateChanged);

                            if (AllChecked)
                                ckAllActivities.CheckState = Checked.Value ? CheckState.Checked : CheckState.Unchecked;
                            else
                                ckAllActivities.CheckState = CheckState.Indeterminate;
                        }
                        finally
                        {
                            ckAllActivities.CheckStateChanged += new EventHandler(ckAllActivities_CheckStateChanged);
                        }
                    }
        }

        /// <summary>
        /// Both configuration callbacks only log entry; they change neither Trace nor any box.
        /// </summary>
        void IConfiguration.IConfiguration_Success(
            /* [in] */ object systemReferenceConfiguration,
            /* [in] */ object clientReference)
        {
            using (CLogTrace.FunctionEntry(ETracingLevel.TRC_LOG_CATEGORY_5))
            {
            }
        }

        void IConfiguration.IConfiguration_Failed(
            /* [in] */ object systemReferenceConfiguration,
            /* [in] */ object clientReference,
            /* [in] */ string errorDescription)
        {
            using (CLogTrace.FunctionEntry(ETracingLevel.TRC_LOG_CATEGORY_5))
            {
            }
        }
    }
}
