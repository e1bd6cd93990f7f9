/*
 * Builds a panel of checkboxes, one for each value of the application trace activity enum named in
 * the init parameters, sorted by name. Each box switches application tracing for its activity and
 * stores the setting under machine-system configuration. An "All Activities" box sets every
 * activity inside a single configuration transaction and shows Indeterminate when the states
 * differ. A Trace.TracingChanged handler keeps the boxes in step with changes made elsewhere.
 * Whenever code sets Checked or CheckState, the matching handler is detached first so the change
 * is not written back to configuration. When no enum type is configured, the panel shows only an
 * explanatory label.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Gui
{
    public class TraceApplicationControl : FlowLayoutPanel, IConfiguration
    {
        /// <summary>
        /// Stays null, like ckAllActivities, when no activity enum type is configured; in that case
        /// no checkboxes are created.
        /// </summary>
        private readonly List<Enum> ApplicationActivities;
        private readonly CheckBox ckAllActivities;
        private System.ComponentModel.IContainer components;

        /// <summary> Default constructor. </summary>
        public TraceApplicationControl()
        {
            InitializeComponent();

            this.FlowDirection = FlowDirection.TopDown;

            lock (cynotor.ng.synchronization)
            {
                // The handler is subscribed so changes made elsewhere update these boxes. It is
                // unsubscribed in Dispose.
                Trace.TracingChanged += new EventHandler<TraceChangedEventArgs>(Trace_TracingChanged);
            }

            if (cynotor.InitParameters.ApplicationTraceActivityEnumType != null)
            {
                ApplicationActivities = new List<Enum>();
                foreach (Enum item in Enum.GetValues(cynotor.InitParameters.ApplicationTraceActivityEnumType))
                {
                    ApplicationActivities.Add(item);
                }
                // Sorting by name means the boxes appear alphabetically rather than by numeric
                // value; for example, Zeta = 1 and Alpha = 2 show Alpha first.
                ApplicationActivities.Sort((Enum a, Enum b) =>
                {
                    return String.Compare(a.ToString(), b.ToString());
                });

                ToolTip toolTip;

                toolTip = new ToolTip();
                // The tooltip appears at once and stays up for as long as the pointer rests on the
                // box.
                toolTip.InitialDelay = 0;
                toolTip.AutoPopDelay = int.MaxValue;
                toolTip.ShowAlways = true;

                ckAllActivities = new CheckBox();
                ckAllActivities.Text = "All Activities";
                ckAllActivities.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                // The bottom margin adds a gap the height of the box itself, which separates the
                // master box from the activity boxes below it.
                ckAllActivities.Margin = new Padding(1, 1, 1, 2 + ckAllActivities.Height);
                // The width is fixed at the measured text width plus 24 pixels, which leaves room
                // for the check glyph because AutoSize is not set.
                ckAllActivities.Width = 24 + TextRenderer.MeasureText(ckAllActivities.Text, ckAllActivities.Font).Width;
                ckAllActivities.CheckStateChanged += new EventHandler(ckAllActivities_CheckStateChanged);
                toolTip.SetToolTip(ckAllActivities, "Enable or disable all application trace activities");
                this.Controls.Add(ckAllActivities);

                foreach (Enum item in ApplicationActivities)
                {
                    // The numeric enum value is both shown in the tooltip and used to read the
                    // current trace state.
                    int configId = Convert.ToInt32(item);
                    String name = item.ToString();

                    CheckBox ck = new CheckBox();
                    ck.Tag = item;
                    ck.Text = name;
                    ck.AutoSize = true;
                    ck.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                    ck.Margin = new Padding(5);
                    toolTip.SetToolTip(ck, String.Format("{0} Config ID: {1} (ApplicationPart 1)", name, configId));

                    lock (cynotor.ng.synchronization)
                    {
                        // The initial state is read before CheckedChanged is attached, so setting
                        // it here stores nothing.
                        ck.Checked = Trace.Enabled(ApplicationPart.Application, configId);
                    }
                    ck.CheckedChanged += new EventHandler(ckApplicationActivity_CheckedChanged);
                    this.Controls.Add(ck);
                }

                // Sets the master box from the current trace states once all activity boxes exist.
                CheckAllActivities();
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                var label = new Label();
                label.Text = "Set the ApplicationTraceActivityEnumType framework init parameter to use this view";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                label.Width = 24 + TextRenderer.MeasureText(label.Text, label.Font).Width;
                this.Controls.Add(label);
            }
        }

        private void Trace_TracingChanged(object sender, TraceChangedEventArgs e)
        {
            if (!this.DesignMode)
            {
                // Marshal trace flag changes to the UI thread.
                if (this.InvokeRequired)
                {
                    // Queues this same handler with the same arguments and returns; the queued
                    // call runs on the UI thread, where InvokeRequired is false.
                    this.BeginInvoke(new EventHandler<TraceChangedEventArgs>(Trace_TracingChanged), new object[] { this, e });
                    return;
                }

                // Only application-part events that name an activity are handled; all other events
                // leave the boxes untouched.
                if (e.Activity.HasValue && (e.ApplicationPart == ApplicationPart.Application))
                {
                    foreach (Object control in this.Controls)
                    {
                        var checkBox = control as CheckBox;

                        if ((checkBox != null) && (checkBox != ckAllActivities))
                        {
                            // The boxed enum in Tag is compared by its integer value with the
                            // event's activity. A box is updated only when its state differs. The
                            // handler is detached while Checked is set so the change does not call
                            // ChangeActivity and store the value again; finally reattaches it even
                            // if setting Checked throws.
                            if (((int)checkBox.Tag == e.Activity.Value) && (checkBox.Checked != e.Enabled))
                            {
                                try
                                {
                                    checkBox.CheckedChanged -= new EventHandler(ckApplicationActivity_CheckedChanged);
                                    checkBox.Checked = e.Enabled;
                                }
                                finally
                                {
                                    checkBox.CheckedChanged += new EventHandler(ckApplicationActivity_CheckedChanged);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the user toggles one box. ChangeActivity gets no transaction here, so it opens
        /// and commits its own and then refreshes the master box.
        /// </summary>
        private void ckApplicationActivity_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.DesignMode)
            {
                lock (cynotor.ng.synchronization)
                {
                    CheckBox cb = (CheckBox)sender;
                    lock (cynotor.ng.synchronization)
                    {
                        using (new TraceDisabler())
                        {
                            ChangeActivity((Enum)cb.Tag, cb.Checked);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the master box to every activity box within a single transaction that is
        /// committed after the loop. Each box's handler is detached so that none of them starts its
        /// own transaction or recomputes the master state mid-loop.
        /// </summary>
        private void ckAllActivities_CheckStateChanged(object sender, EventArgs e)
        {
            if (!this.DesignMode)
            {
                lock (cynotor.ng.synchronization)
                {
                    using (new TraceDisabler())
                    {
                        object transaction;
                        cynotor.ng.configurationV2.set.transaction.Start(this, null, out transaction);

                        foreach (Object control in this.Controls)
                        {
                            var checkBox = control as CheckBox;
                            if (checkBox != null && checkBox != ckAllActivities)
                            {
                                try
                                {
                                    checkBox.CheckedChanged -= new EventHandler(ckApplicationActivity_CheckedChanged);
                                    // Only Checked turns activities on; any other state,
                                    // Indeterminate included, turns them off.
                                    checkBox.Checked = ckAllActivities.CheckState == CheckState.Checked;
                                    ChangeActivity((Enum)checkBox.Tag, checkBox.Checked, transaction);
                                }
                                finally
                                {
                                    checkBox.CheckedChanged += new EventHandler(ckApplicationActivity_CheckedChanged);
                                }
                            }
                        }
                        cynotor.ng.configurationV2.set.transaction.Commit(transaction);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the setting to Trace at once, then stores the activity number, the application
        /// part and 1 or 0 for enable. When no transaction is passed, it starts one, commits it and
        /// refreshes the master box itself. When a caller passes a transaction, the commit and the
        /// refresh are left to that caller.
        /// </summary>
        private void ChangeActivity(Enum Activity, bool Enable, object SystemReferenceTransaction = null)
        {
            if (!DesignMode)
            {
                Trace.Enable(ApplicationPart.Application, Activity, Enable);

                bool commitTransaction = false;
                if (SystemReferenceTransaction == null)
                {
                    cynotor.ng.configurationV2.set.transaction.Start(this, null, out SystemReferenceTransaction);
                    commitTransaction = true;
                }

                String activity = Enum.GetName(cynotor.InitParameters.ApplicationTraceActivityEnumType, Activity);
                // The key path comes from the enum name; for example, an activity named Foo is
                // stored under storage\trace\activities\activity\appFoo.
                cynotor.ng.configurationV2.set.transaction.Store(SystemReferenceTransaction, EConfigLocation.MACHINE_SYSTEM, String.Format(@"storage\trace\activities\activity\app{0}", activity), "activity", Convert.ToInt32(Activity));
                cynotor.ng.configurationV2.set.transaction.Store(SystemReferenceTransaction, EConfigLocation.MACHINE_SYSTEM, String.Format(@"storage\trace\activities\activity\app{0}", activity), "applicationpart", (int)ApplicationPart.Application);
                cynotor.ng.configurationV2.set.transaction.Store(SystemReferenceTransaction, EConfigLocation.MACHINE_SYSTEM, String.Format(@"storage\trace\activities\activity\app{0}", activity), "enable", Enable ? 1 : 0);

                if (commitTransaction)
                {
                    cynotor.ng.configurationV2.set.transaction.Commit(SystemReferenceTransaction);
                    CheckAllActivities();
                }
            }
        }

        /// <summary>
        /// Compares every activity's current trace state with the first one. For example, enabled,
        /// disabled, enabled gives Indeterminate, while all enabled gives Checked.
        /// </summary>
        private void CheckAllActivities()
        {
            if (!this.DesignMode)
            {
                lock (cynotor.ng.synchronization)
                {
                    bool? firstValue = null;
                    bool allIsSame = true;

                    // Determine if all is checked or all is unchecked
                    foreach (Enum enu in ApplicationActivities)
                    {
                        bool enable = Trace.Enabled(ApplicationPart.Application, enu);
                        if (firstValue == null)
                        {
                            firstValue = enable;
                        }
                        else if (firstValue != enable)
                        {
                            allIsSame = false;
                        }
                    }

                    try
                    {
                        // The handler is detached so that setting CheckState from code does not
                        // rewrite every activity.
                        ckAllActivities.CheckStateChanged -= new EventHandler(ckAllActivities_CheckStateChanged);
                        if (allIsSame)
                        {
                            ckAllActivities.CheckState = firstValue.Value ? CheckState.Checked : CheckState.Unchecked;
                        }
                        else
                        {
                            ckAllActivities.CheckState = CheckState.Indeterminate;
                        }
                    }
                    finally
                    {
                        ckAllActivities.CheckStateChanged += new EventHandler(ckAllActivities_CheckStateChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Both transaction outcome callbacks are empty, so a failed store leaves the checkboxes as
        /// the user set them.
        /// </summary>
        void IConfiguration.IConfiguration_Success(object systemReferenceConfiguration, object clientReference)
        {
        }

        void IConfiguration.IConfiguration_Failed(object systemReferenceConfiguration, object clientReference, string errorDescription)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches from the trace event so changes after disposal no longer reach this
                // control.
                lock (cynotor.ng.synchronization)
                    Trace.TracingChanged -= new EventHandler<TraceChangedEventArgs>(Trace_TracingChanged);
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the component container that Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
