/*
 * User control that shows and edits the trace settings: a global switch, and switches for the
 * framework, application and utilities framework parts, each of which gates a panel on its own
 * tab. The constructor reads the current state under the shared synchronization lock and
 * subscribes to two static trace events, and Dispose removes them again. Incoming events are moved
 * to the UI thread and update the checkboxes with their CheckedChanged handlers detached, so
 * mirrored state is not written back. A user click on a checkbox first updates which panels are
 * enabled, then stores the new flag at machine scope in a configuration transaction. Other buttons
 * open the trace or log view or dump the message cache.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

using Cynotor.Ng;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.LogTrace;
using Activity = Cynotor.Ng.LogTrace.Activity;
using Cynotor.Ng.Messaging;


namespace Cynotor.Ng.Gui
{
    public partial class TraceInfoControl : UserControl, IConfiguration
    {
        /// <summary>
        /// Builds the child controls first. The designer code creates the checkboxes and attaches
        /// the CheckedChanged handlers that the steps below detach and reattach.
        /// </summary>
        public TraceInfoControl()
        {
            InitializeComponent();

            // All reads and both subscriptions run while holding the shared synchronization
            // object, which the checkbox handlers and the Dispose override also lock on.
            lock (cynotor.ng.synchronization)
            {
                // Global tracing
                //
                ckGlobalTrace.CheckedChanged -= new EventHandler(ckGlobalTrace_CheckedChanged);
                // Each checkbox is set with its handler detached. Otherwise setting Checked would
                // raise CheckedChanged and write the value just read straight back to the
                // configuration.
                ckGlobalTrace.Checked = cynotor.ng.logtrace.TraceEnabled;
                ckGlobalTrace.CheckedChanged += new EventHandler(ckGlobalTrace_CheckedChanged);

                // Framework
                //
                ckFrameworkTrace.CheckedChanged -= new EventHandler(ckFrameworkTrace_CheckedChanged);
                ckFrameworkTrace.Checked = Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Framework);
                ckFrameworkTrace.CheckedChanged += new EventHandler(ckFrameworkTrace_CheckedChanged);

                // A part's panel is usable only while that part's checkbox is checked.
                traceFrameworkControl.Enabled = ckFrameworkTrace.Checked;

                // Application
                //
                ckApplicationTrace.CheckedChanged -= new EventHandler(ckApplicationTrace_CheckedChanged);
                ckApplicationTrace.Checked = Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application);
                ckApplicationTrace.CheckedChanged += new EventHandler(ckApplicationTrace_CheckedChanged);

                traceApplicationControl.Enabled = ckApplicationTrace.Checked;


                // FrameworkUtilities
                //
                ckFrameworkUtilitiesTrace.CheckedChanged -= new EventHandler(ckFrameworkExtensionsTrace_CheckedChanged);
                // The utilities checkbox is checked only when that part is enabled and an activity
                // enum type for it is present in the init parameters. With no type, both the
                // checkbox and its panel are disabled below, whatever the stored flag says.
                ckFrameworkUtilitiesTrace.Checked = Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.FrameworkUtilities) && (cynotor.InitParameters.UtilitiesFrameworkTraceActivityEnumType != null);
                ckFrameworkUtilitiesTrace.CheckedChanged += new EventHandler(ckFrameworkExtensionsTrace_CheckedChanged);

                // Here the utilities panel depends only on that type being present, not on the
                // checkbox state.
                traceFrameworkUtilititiesControl.Enabled = cynotor.InitParameters.UtilitiesFrameworkTraceActivityEnumType != null;
                ckFrameworkUtilitiesTrace.Enabled = cynotor.InitParameters.UtilitiesFrameworkTraceActivityEnumType != null;

                // Register for tracing changes
                //
                Cynotor.Ng.LogTrace.Trace.TracingChanged += new EventHandler<TraceChangedEventArgs>(Trace_TracingChanged);
                // Both are static events, so they keep this control reachable until the Dispose
                // override in the designer file removes the same handlers under the same lock.
                cynotor.ng.logtrace.TraceStatusChanged += new EventHandler<CLogTrace.TraceStatusChangedEventArgs>(TraceStatusChanged);
            }
        }

        /// <summary>
        /// Mirrors the global trace switch into the UI. The event can be raised on any thread.
        /// </summary>
        private void TraceStatusChanged(object sender, CLogTrace.TraceStatusChangedEventArgs e)
        {
            // Threadsafe
            //
            if (InvokeRequired)
            {
                // BeginInvoke queues a second call to this method on the UI thread and returns at
                // once, so the raising thread does not wait for the UI. The queued call finds
                // InvokeRequired false and runs the updates below.
                BeginInvoke(new EventHandler<CLogTrace.TraceStatusChangedEventArgs>(TraceStatusChanged), this, e);
                return;
            }

            // Detached while Checked is set, so reflecting an outside change does not run
            // ckGlobalTrace_CheckedChanged and store the flag again.
            ckGlobalTrace.CheckedChanged -= new EventHandler(ckGlobalTrace_CheckedChanged);

            ckGlobalTrace.Checked = e.Enabled;

            // The part checkboxes follow the global switch, and the utilities checkbox also needs
            // its activity enum type. Each panel needs both the global switch and its own
            // checkbox. Example: global on, framework checked and application unchecked gives an
            // enabled framework panel and a disabled application panel.
            ckFrameworkTrace.Enabled = e.Enabled;
            ckApplicationTrace.Enabled = e.Enabled;
            ckFrameworkUtilitiesTrace.Enabled = e.Enabled && cynotor.InitParameters.UtilitiesFrameworkTraceActivityEnumType != null;

            traceFrameworkControl.Enabled = e.Enabled && ckFrameworkTrace.Checked;
            traceApplicationControl.Enabled = e.Enabled && ckApplicationTrace.Checked;
            traceFrameworkUtilititiesControl.Enabled = e.Enabled && ckFrameworkUtilitiesTrace.Checked;

            ckGlobalTrace.CheckedChanged += new EventHandler(ckGlobalTrace_CheckedChanged);
        }

        /// <summary>
        /// Mirrors a change to a whole part into the matching checkbox and panel, moved to the UI
        /// thread the same way as in TraceStatusChanged.
        /// </summary>
        private void Trace_TracingChanged(object sender, TraceChangedEventArgs e)
        {
            // Threadsafe
            //
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<TraceChangedEventArgs>(Trace_TracingChanged), this, e);
                return;
            }

            // Only check on changes of the whole ApplicationPart
            //
            if (e.Activity == null)
            {
                // Parts not named in the switch are ignored. In this method a panel follows
                // e.Enabled alone, without looking at the global switch.
                switch (e.ApplicationPart)
                {
                    case ApplicationPart.Application:
                        ckApplicationTrace.CheckedChanged -= new EventHandler(ckApplicationTrace_CheckedChanged);
                        ckApplicationTrace.Checked = e.Enabled;
                        traceApplicationControl.Enabled = e.Enabled;
                        ckApplicationTrace.CheckedChanged += new EventHandler(ckApplicationTrace_CheckedChanged);
                        break;

                    // Both framework parts share one case and are told apart by the if below.
                    case ApplicationPart.Framework:
                    case ApplicationPart.FrameworkUtilities:
                        if (e.ApplicationPart == ApplicationPart.Framework)
                        {
                            ckFrameworkTrace.CheckedChanged -= new EventHandler(ckFrameworkTrace_CheckedChanged);
                            ckFrameworkTrace.Checked = e.Enabled;
                            traceFrameworkControl.Enabled = e.Enabled;
                            ckFrameworkTrace.CheckedChanged += new EventHandler(ckFrameworkTrace_CheckedChanged);
                        }
                        else
                        {

                            ckFrameworkUtilitiesTrace.CheckedChanged -= new EventHandler(ckFrameworkExtensionsTrace_CheckedChanged);
                            ckFrameworkUtilitiesTrace.Checked = e.Enabled;
                            traceFrameworkUtilititiesControl.Enabled = e.Enabled;
                            ckFrameworkUtilitiesTrace.CheckedChanged += new EventHandler(ckFrameworkExtensionsTrace_CheckedChanged);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Handles a user toggle of the global switch: the UI state is updated first, then the
        /// stored flag.
        /// </summary>
        private void ckGlobalTrace_CheckedChanged(object sender, EventArgs e)
        {
            // Only when we are not in designer mode
            //
            if (!DesignMode)
            {
                bool Checked = ckGlobalTrace.Checked;

                // Update the enable state of the controls
                //
                ckFrameworkTrace.Enabled = Checked;
                ckApplicationTrace.Enabled = Checked;
                // Same enable rules as in TraceStatusChanged, computed from the new check state.
                ckFrameworkUtilitiesTrace.Enabled = Checked && cynotor.InitParameters.UtilitiesFrameworkTraceActivityEnumType != null;

                // First the controls
                //
                traceFrameworkControl.Enabled = Checked && ckFrameworkTrace.Checked;
                traceApplicationControl.Enabled = Checked && ckApplicationTrace.Checked;
                traceFrameworkUtilititiesControl.Enabled = Checked && ckFrameworkUtilitiesTrace.Checked;

                // IMPORTANT, DO NOT TRACE, THE TRACE PORT PROGRAM CAN BE OFF
                //
                lock (cynotor.ng.synchronization)
                {
                    // The configuration write runs inside this using scope. If Start or Store
                    // throws, Commit is skipped, but the scope is still disposed and the lock is
                    // released.
                    using (new TraceDisabler())
                    {
                        // Then tell the registry
                        //
                        object transaction;

                        cynotor.ng.configurationV2.set.transaction.Start(this, null, out transaction);

                        // Stored as the number 1 or 0, not as a boolean, under the local trace key
                        // at machine scope.
                        cynotor.ng.configurationV2.set.transaction.Store(transaction, EConfigLocation.MACHINE_SYSTEM, @"storage\trace\local", "enable", Checked ? 1 : 0);

                        cynotor.ng.configurationV2.set.transaction.Commit(transaction);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the global handler, for the framework part. The panel follows this
        /// checkbox alone.
        /// </summary>
        private void ckFrameworkTrace_CheckedChanged(object sender, EventArgs e)
        {
            // Only when we are not in designer mode
            //
            if (!DesignMode)
            {
                bool Checked = ckFrameworkTrace.Checked;

                // Update the enable state of the controls
                //
                traceFrameworkControl.Enabled = Checked;

                // IMPORTANT, DO NOT TRACE, THE TRACE PORT PROGRAM CAN BE OFF
                //
                lock (cynotor.ng.synchronization)
                {
                    using (new TraceDisabler())
                    {
                        // Then tell the registry
                        //
                        object transaction;

                        cynotor.ng.configurationV2.set.transaction.Start(this, null, out transaction);

                        // The part's numeric id and its enable flag are stored in one transaction,
                        // ended by a single Commit.
                        cynotor.ng.configurationV2.set.transaction.Store(transaction, EConfigLocation.MACHINE_SYSTEM, @"storage\trace\activities\applicationpart\framework", "applicationpart", 2);
                        cynotor.ng.configurationV2.set.transaction.Store(transaction, EConfigLocation.MACHINE_SYSTEM, @"storage\trace\activities\applicationpart\framework", "enable", Checked ? 1 : 0);

                        cynotor.ng.configurationV2.set.transaction.Commit(transaction);
                    }
                }
            }
        }

        private void ckApplicationTrace_CheckedChanged(object sender, EventArgs e)
        {
            // Only when we are not in designer mode
            //
            if (!DesignMode)
            {
                bool Checked = ckApplicationTrace.Checked;

                // Update the enable state of the controls
                //
                traceApplicationControl.Enabled = Checked;

                // IMPORTANT, DO NOT TRACE, THE TRACE PORT PROGRAM CAN BE OFF
                //
                lock (cynotor.ng.synchronization)
                {
                    using (new TraceDisabler())
                    {
                        // Then tell the registry
                        //
                        object transaction;

                        cynotor.ng.configurationV2.set.transaction.Start(this, null, out transaction);

                        // Same two values as in the framework handler, under the application key
                        // with id 1.
                        cynotor.ng.configurationV2.set.transaction.Store(transaction, EConfigLocation.MACHINE_SYSTEM, @"storage\trace\activities\applicationpart\application", "applicationpart", 1);
                        cynotor.ng.configurationV2.set.transaction.Store(transaction, EConfigLocation.MACHINE_SYSTEM, @"storage\trace\activities\applicationpart\application", "enable", Checked ? 1 : 0);

                        cynotor.ng.configurationV2.set.transaction.Commit(transaction);
                    }
                }
            }
        }

        /// <summary>
        /// Handler of the utilities checkbox. Its configuration key is named frameworkextensions
        /// and it stores id 5.
        /// </summary>
        private void ckFrameworkExtensionsTrace_CheckedChanged(object sender, EventArgs e)
        {
            // Only when we are not in designer mode
            //
            if (!DesignMode)
            {
                bool Checked = ckFrameworkUtilitiesTrace.Checked;

                // Update the enable state of the controls
                //
                traceFrameworkUtilititiesControl.Enabled = Checked;

                // IMPORTANT, DO NOT TRACE, THE TRACE PORT PROGRAM CAN BE OFF
                //
                lock (cynotor.ng.synchronization)
                {
                    using (new TraceDisabler())
                    {
                        // Then tell the registry
                        //
                        object transaction;

                        cynotor.ng.configurationV2.set.transaction.Start(this, null, out transaction);

                        cynotor.ng.configurationV2.set.transaction.Store(transaction, EConfigLocation.MACHINE_SYSTEM, @"storage\trace\activities\applicationpart\frameworkextensions", "applicationpart", 5);
                        cynotor.ng.configurationV2.set.transaction.Store(transaction, EConfigLocation.MACHINE_SYSTEM, @"storage\trace\activities\applicationpart\frameworkextensions", "enable", Checked ? 1 : 0);

                        cynotor.ng.configurationV2.set.transaction.Commit(transaction);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the message cache contents to the trace on demand. The work runs inside a
        /// TraceEnabler scope and a function-entry scope for the General activity, and both are
        /// disposed in reverse order after TraceAll returns.
        /// </summary>
        private void btnTraceMessageCache_Click(object sender, EventArgs e)
        {
            // Only when we are not in designer mode
            //
            if (!DesignMode)
            {
                lock (cynotor.ng.synchronization)
                {
                    using (TraceEnabler te = new TraceEnabler())
                    {
                        using (CLogTrace.FwFunctionEntry(Activity.General))
                        {
                            MessageCache.TraceAll();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both interface callbacks are empty, so the control does nothing when either is called.
        /// </summary>
        void IConfiguration.IConfiguration_Success(object SystemReferenceConfiguration, object ClientReference)
        {
        }

        void IConfiguration.IConfiguration_Failed(object SystemReferenceConfiguration, object ClientReference, string ErrorDescription)
        {
        }

        /// <summary>
        /// Opens the trace view while holding the shared lock. Unlike the other handlers, this one
        /// has no DesignMode check.
        /// </summary>
        private void btnTrace_Click(object sender, EventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                cynotor.ng.logtrace.ShowTrace();
            }
        }

        /// <summary>
        /// Same as btnTrace_Click, for the log view.
        /// </summary>
        private void btnLog_Click(object sender, EventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                cynotor.ng.logtrace.ShowLog();
            }
        }
    }
}
