/*
 * Edits per-instance trace settings shown in two data grids and writes them into the parent's
 * configuration tree. Checkbox handlers change InstanceTrace items in the shared TraceInfo while
 * holding the cynotor.ng.synchronization lock. CommitChanges then pairs each instance node under
 * root with its item, rewrites the trace nodes beneath that instance through UpdateActivities, and
 * starts a set session with the tree's new, modified and deleted nodes. The window itself receives
 * the session result through ISet, and on success the data source's actual config is refreshed on
 * the dispatcher. Changes from ColumnCheckBox_Click are only committed by a later row checkbox
 * click or when the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Cynotor;
using Cynotor.Config;
using Cynotor.Ng;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Configuration;
using static Cynotor.Ng.Configuration.Private.ManagementServiceMessage;
using Cynotor.Config.Set;
using MahApps.Metro.Controls;
using NgConfig.gui.Controls;
using NgConfig.gui.Data;
using NgConfig.gui.Code;


namespace NgConfig.gui.Windows
{
    /// <summary>
    /// Interaction logic for TraceWindow.xaml
    /// </summary>
    public partial class TraceWindow : MetroWindow, ISet
    {
        /// <summary>
        /// Copied onto every matched InstanceTrace's LanguageType on each commit.
        /// </summary>
        public EApplicationLanguage curLanguage;

        /// <summary>
        /// Both grids bind to this one TraceInfo; only the grid of the instance's language is shown.
        /// </summary>
        public TraceInfo theData = new TraceInfo();
        /// <summary>
        /// Each entry in SubNodes is an instance node whose Key is matched against an
        /// InstanceTrace's InstanceNr.
        /// </summary>
        public GuiNode root = new GuiNode();
        
        /// <summary>
        /// Supplies TheTree, whose DataSource yields the pending node changes and whose
        /// ManagementService is the target of the set session.
        /// </summary>
        public ConfigControl _Parent;
        /// <summary>
        /// Holds the set session this window started and is waiting on. It is cleared by
        /// ISet.Success or ISet.Failed, or cancelled before a new commit, so that at most one
        /// session from this window is pending.
        /// </summary>
        private object _SetSession;


        public TraceWindow()
        {
            InitializeComponent();
            // Restores the saved window position before the window is shown. OnClosing saves it
            // again.
            cynotor.ng.gui.windowPosition.LoadWindowSettingsWpf(this);

            CPlusPlusTraceActivityGrid.DataContext = theData;
            CSharpTraceActivityGrid.DataContext = theData;
        }

        void Window_Loaded(Object sender, RoutedEventArgs e)
        {
            // Resets any cursor override, such as a wait cursor, once the window has loaded.
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            cynotor.ng.gui.windowPosition.SaveWindowSettingsWpf(this);
            base.OnClosing(e);
        }

        /// <summary>
        /// Applies the checkbox state to every flag of the selected row in the visible grid, then
        /// commits at once. The row is changed only when its FrameworkDisabled is true.
        /// </summary>
        private void AllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                CheckBox cb = (CheckBox)sender;
                // The grid is chosen from the first item's language. Any other language value
                // leaves everything unchanged and commits nothing.
                switch(theData.Items[0].LanguageType)
                {
                    case EApplicationLanguage.eCplusplus:
                        if (theData.Items[CPlusPlusTraceActivityGrid.SelectedIndex].FrameworkDisabled)
                        {
                            theData.Items[CPlusPlusTraceActivityGrid.SelectedIndex].SetAll(cb.IsChecked.Value);
                            CommitChanges();
                        } 
                        break;
                    case EApplicationLanguage.eCsharp:
                        if (theData.Items[CSharpTraceActivityGrid.SelectedIndex].FrameworkDisabled)
                        {
                            theData.Items[CSharpTraceActivityGrid.SelectedIndex].SetAll(cb.IsChecked.Value);
                            CommitChanges();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The checkbox Tag names the column. "All", "Framework" and "Application" set the matching
        /// flag on every instance. Any other tag is taken as an activity name, and that activity is
        /// set only on instances whose FrameworkDisabled is true. Nothing is committed here.
        /// </summary>
        private void ColumnCheckBox_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                CheckBox cb = (CheckBox)sender;
                string cbName = cb.Tag.ToString();

                foreach (InstanceTrace it in theData.Items)
                {
                    if (cbName.Equals("All"))
                    {
                        it.GlobalTrace = cb.IsChecked.Value;
                    }
                    else if (cbName.Equals("Framework"))
                    {
                        it.FrameworkTrace = cb.IsChecked.Value;
                    }
                    else if (cbName.Equals("Application"))
                    {
                        it.ApplicationTrace = cb.IsChecked.Value;
                    }
                    else
                    {
                        // Turns the column's activity name into the activity value that
                        // SetActivityValue expects.
                        int activityValue = it.GetActivityByName(cbName);
                        if (it.FrameworkDisabled)
                        {
                            it.SetActivityValue(activityValue, cb.IsChecked.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Row checkbox edits are already bound into theData, so committing is all that is left to
        /// do. This also writes out any pending column changes.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                CommitChanges();
            }
        }

        /// <summary>
        /// Writes every instance's trace flags into its tree nodes, then sends all tree changes in
        /// one set session. If root has no SubNodes, nothing is written or sent.
        /// </summary>
        private void CommitChanges()
        {
            if (root.SubNodes == null)
                return;
            foreach (GuiNode instanceNode in root.SubNodes)
            {
                // May be null when the instance has no activity list yet. UpdateActivities creates
                // it only when a framework activity is switched on.
                GuiNode activityNode = TreeLogic.TravelTree(instanceNode, "system\\storage\\trace\\activities\\activity");

                InstanceTrace tracesByinstance = theData.Items.Find(x => x.InstanceNr.Equals(instanceNode.Key));
                tracesByinstance.LanguageType = curLanguage;
                UpdateActivities(activityNode, instanceNode, tracesByinstance);
            }


            List<Cynotor.Config.CommitAction> deletedNodes = _Parent.TheTree.DataSource.GetDeletedNodes();
            List<Cynotor.Config.CommitAction> newAndModifiedNodes = _Parent.TheTree.DataSource.GetNewAndModifiedNodes();
            // A session is started only when the tree actually differs from the actual config, so
            // unchanged checkboxes send nothing.
            if (deletedNodes.Count > 0 || newAndModifiedNodes.Count > 0)
            {
                if (_SetSession != null)
                {
                    // Cancels the earlier pending session so it cannot finish after this newer one
                    // and overwrite its values.
                    vsnconfig.config.set.Cancel(_SetSession);
                    _SetSession = null;
                }
                // Passes this window as the ISet callback, so the result arrives in Success or
                // Failed.
                if (!(vsnconfig.config.set.Start(_Parent.TheTree.ManagementService, newAndModifiedNodes, deletedNodes,
                                        this, null, out _SetSession))) //NOPMD
                    MessageBox.Show("Unable to commit changes");
            }
        }

        /// <summary>
        /// Mirrors one instance's flags onto its tree. An existing node is updated in place, but a
        /// missing node is created only when its flag is on, so a cleared flag never adds nodes.
        /// Each write to an existing node is bracketed by setting isExternalChange true and then
        /// false around the single assignment.
        /// </summary>
        private void UpdateActivities(GuiNode activityNode, GuiNode instanceNode, InstanceTrace tracesByinstance)
        {
            GuiNode localNode = TreeLogic.TravelTree(instanceNode, "system\\storage\\trace\\local");
            // If the local node exists, enable always gets 1 or 0. If it is missing, it is created
            // with enable 1 only when GlobalTrace is on.
            if (localNode != null)
            {
                int index = localNode.SubNodes.FindKeyIndex("enable");
                localNode.SubNodes[index].isExternalChange = true;
                localNode.SubNodes[index].Value = tracesByinstance.GlobalTrace ? 1 : 0;
                localNode.SubNodes[index].isExternalChange = false;
            }
            else if (tracesByinstance.GlobalTrace)
            {
                localNode = TreeLogic.CreatePath(instanceNode, "system\\storage\\trace\\local");
                localNode.InsertNewNode("enable", 1, 1, true);
            }

            // Under applicationpart, a child whose "applicationpart" key holds 2 is the framework
            // entry, and a child holding 1 is the application entry.
            GuiNode applicationNode = TreeLogic.TravelTree(instanceNode,
                                                           "system\\storage\\trace\\activities\\applicationpart");

            if (applicationNode != null)
            {
                bool foundFrameworkTraceNode = false;
                foreach (GuiNode childnode in applicationNode.SubNodes)
                {
                    // Framework entry: enable is forced to 0, and the Framework checkbox is kept
                    // in ifmframeworktracehistory, which is updated or added.
                    if (childnode.SubNodes.GetKeyValue("applicationpart") == 2)
                    {
                        int index = childnode.SubNodes.FindKeyIndex("enable");
                        childnode.SubNodes[index].isExternalChange = true;
                        childnode.SubNodes[index].Value = 0;
                        childnode.SubNodes[index].isExternalChange = false;

                        index = childnode.SubNodes.FindKeyIndex("ifmframeworktracehistory");
                        if (index >= 0)
                        {
                            childnode.SubNodes[index].isExternalChange = true;
                            childnode.SubNodes[index].Value = tracesByinstance.FrameworkTrace ? 1 : 0;
                            childnode.SubNodes[index].isExternalChange = false;
                        }
                        else
                            childnode.InsertNewNode("ifmframeworktracehistory", tracesByinstance.FrameworkTrace ? 1 : 0, 1,
                                                    true);
                        foundFrameworkTraceNode = true;
                    }
                }
                // No framework entry was found and the flag is on: a frameworktrace entry is
                // created with enable 0. In this branch no ifmframeworktracehistory is added.
                if (!foundFrameworkTraceNode && tracesByinstance.FrameworkTrace)
                {
                    GuiNode childnode = TreeLogic.CreatePath(instanceNode,
                                  "system\\storage\\trace\\activities\\applicationpart\\frameworktrace");
                    childnode.InsertNewNode("applicationpart", 2, 1, true);
                    childnode.InsertNewNode("enable", 0, 1, true);
                }

                bool foundApplicationTraceNode = false;
                foreach (GuiNode childnode in applicationNode.SubNodes)
                {
                    // Application entry: enable follows the Application checkbox directly, for
                    // example 1 when checked.
                    if (childnode.SubNodes.GetKeyValue("applicationpart") == 1)
                    {
                        int index = childnode.SubNodes.FindKeyIndex("enable");
                        childnode.SubNodes[index].isExternalChange = true;
                        childnode.SubNodes[index].Value = tracesByinstance.ApplicationTrace ? 1 : 0;
                        childnode.SubNodes[index].isExternalChange = false;
                        foundApplicationTraceNode = true;
                    }
                }
                if (!foundApplicationTraceNode && tracesByinstance.ApplicationTrace)
                {
                    applicationNode = TreeLogic.CreatePath(instanceNode,
                                      "system\\storage\\trace\\activities\\applicationpart\\applicationtrace");
                    applicationNode.InsertNewNode("applicationpart", 1, 1, true);
                    applicationNode.InsertNewNode("enable", 1, 1, true);
                }
            }
            else
            {
                if (tracesByinstance.FrameworkTrace)
                {
                    applicationNode = TreeLogic.CreatePath(instanceNode,
                                      "system\\storage\\trace\\activities\\applicationpart\\frameworktrace");
                    applicationNode.InsertNewNode("applicationpart", 2, 1, true);
                    applicationNode.InsertNewNode("enable", 0, 1, true);
                    applicationNode.InsertNewNode("ifmframeworktracehistory", 1, 1, true);
                }
                if (tracesByinstance.ApplicationTrace)
                {
                    applicationNode = TreeLogic.CreatePath(instanceNode,
                                         "system\\storage\\trace\\activities\\applicationpart\\applicationtrace");
                    applicationNode.InsertNewNode("applicationpart", 1, 1, true);
                    applicationNode.InsertNewNode("enable", 1, 1, true);
                }
            }

            // With framework trace off, every framework activity entry gets enable 0, and the
            // activity's checkbox state is kept in ifmtracehistory, looked up by the entry's own
            // "activity" value.
            if (!tracesByinstance.FrameworkTrace)
            {
                // With no activity list, there is nothing to disable or record.
                if (activityNode == null)
                    return;
                foreach (GuiNode childnode in activityNode.SubNodes)
                {
                    if (childnode.SubNodes.GetKeyValue("applicationpart") == 2)
                    {
                        int index = childnode.SubNodes.FindKeyIndex("enable");
                        childnode.SubNodes[index].isExternalChange = true;
                        childnode.SubNodes[index].Value = 0;
                        childnode.SubNodes[index].isExternalChange = false;
                        index = childnode.SubNodes.FindKeyIndex("ifmtracehistory");
                        if (index >= 0)
                        {
                            childnode.SubNodes[index].isExternalChange = true;
                            childnode.SubNodes[index].Value = tracesByinstance.GetActivityValue(childnode.SubNodes.GetKeyValue("activity")) ? 1 : 0;
                            childnode.SubNodes[index].isExternalChange = false;
                        }
                        else
                            childnode.InsertNewNode("ifmtracehistory", tracesByinstance.GetActivityValue(childnode.SubNodes.GetKeyValue("activity")) ? 1 : 0, 1, true);
                    }
                }
            }
            else
            {
                // With framework trace on, each known activity value is matched to an entry with
                // applicationpart 2 and the same activity value. Its enable is set, and
                // ifmtracehistory is set when present, both to the checkbox state.
                foreach (int activityValue in tracesByinstance.GetActivityValues())
                {
                    bool foundActivityNode = false;
                    if (activityNode != null)
                    {
                        foreach (GuiNode childnode in activityNode.SubNodes)
                        {

                            if (childnode.SubNodes.GetKeyValue("applicationpart") == 2 && childnode.SubNodes.GetKeyValue("activity") == activityValue)
                            {
                                int index = childnode.SubNodes.FindKeyIndex("enable");
                                childnode.SubNodes[index].isExternalChange = true;
                                childnode.SubNodes[index].Value = tracesByinstance.GetActivityValue(activityValue) ? 1 : 0;
                                childnode.SubNodes[index].isExternalChange = false;
                                foundActivityNode = true;
                                index = childnode.SubNodes.FindKeyIndex("ifmtracehistory");
                                if (index >= 0)
                                {
                                    childnode.SubNodes[index].isExternalChange = true;
                                    childnode.SubNodes[index].Value = tracesByinstance.GetActivityValue(activityValue) ? 1 : 0;
                                    childnode.SubNodes[index].isExternalChange = false;
                                }
                            }
                        }
                    }
                    // An activity that is checked but has no entry gets a new one. For an activity
                    // named "Io", the key would be "fwio", with activity, applicationpart 2 and
                    // enable 1. Unchecked activities without an entry are left out.
                    if (!foundActivityNode && tracesByinstance.GetActivityValue(activityValue))
                    {
                        if (activityNode == null)
                            activityNode = TreeLogic.CreatePath(instanceNode,"system\\storage\\trace\\activities\\activity");
                        GuiNode childnode = activityNode.InsertNewNode("fw" + tracesByinstance.GetActivityName(activityValue).ToLower(), null, 0, true);
                        childnode.InsertNewNode("activity", activityValue, 1, true);
                        childnode.InsertNewNode("applicationpart", 2, 1, true);
                        childnode.InsertNewNode("enable", 1, 1, true);

                    }
                }
            }
        }

        #region ISet Members

        /// <summary>
        /// The result may arrive off the UI thread, so the tree refresh is queued on the
        /// application dispatcher with BeginInvoke instead of being run here.
        /// </summary>
        void ISet.Success(object SystemReference, object ClientReference)
        {
            _SetSession = null;
            Application.Current.Dispatcher.BeginInvoke(new Action(UpdateActualConfig));
        }

        /// <summary>
        /// Only ends the session. The description is not shown, and the tree keeps its pending
        /// edits, so a later commit resends them.
        /// </summary>
        void ISet.Failed(object SystemReference, object ClientReference, string Description)
        {
            _SetSession = null;
        }

        #endregion

        /// <summary>
        /// After a successful set, the data source treats the current values as the actual config
        /// and the tree's value colouring is reset. Together these make GetNewAndModifiedNodes and
        /// GetDeletedNodes compare against what was sent.
        /// </summary>
        private void UpdateActualConfig()
        {
            _Parent.TheTree.DataSource.UpdateActualConfig();
            _Parent.TheTree.MakeAllValuesBlack();
        }

        /// <summary>
        /// Commits on close so that column checkbox edits, which are never committed by
        /// ColumnCheckBox_Click, are not lost.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                CommitChanges();
            }

        }
    }
}
