/*
 * Hosts a WPF tree that shows one configuration fetched from a management service and lets the
 * user edit it in place: change value types, add, delete, copy, paste and overwrite nodes, expand
 * by key name, and open a trace window for an instance. Setting the Keys, ManagementService or
 * KeyPath dependency properties calls Refresh, which cancels any pending request and starts a new
 * get. The Success callback builds a DoubleConfig on a task and hands it to UpdateGui, which binds
 * it on the UI thread and, when a ReferenceDoubleConfig was supplied, replays that object's
 * pending deletions, updates, inserts and expand states onto the fresh data. Edit handlers change
 * GuiNode objects directly and then ask the parent's CommitControl to rebuild its commit list.
 * Node adds defer selecting the new node through a timer whose Expired callback runs on the UI
 * thread, and most handlers take the shared cynotor.ng.synchronization lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using NgConfig.gui.Code;
using NgConfig.gui.Data;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using Cynotor.Ng.LogTrace;

namespace NgConfig.gui.Controls
{
    public partial class ConfigTree : UserControl, Cynotor.Config.Get.IGet,
                                      Cynotor.Ng.TimersV2.ITimers,
                                      Cynotor.Config.Session.ApplicationLanguage.IGet
    {
        /// <summary>
        /// Handle returned by vsnconfig.config.get.Start for the request in flight; non-null means
        /// a get is pending, which Refresh cancels before starting another, and both IGet callbacks
        /// reset it to null.
        /// </summary>
        object _GetSession = null;//config get session
        /// <summary>
        /// Must be set by the container before any edit happens: edit handlers call
        /// _Parent.CommitControl.UpdateCommitList, UpdateGui reads _Parent.TheTree.DataSource for
        /// inserts, and the trace window receives this reference too.
        /// </summary>
        public ConfigControl _Parent;//the ConfigControl container (NgConfig controls)
        /// <summary>
        /// Items are added in the fixed order Integer, String, Encrypted String;
        /// Node_PreviewMouseLeftButtonDown reads them back by index 0, 1 and 2, so reordering them
        /// here moves the check marks onto the wrong entries.
        /// </summary>
        ContextMenu ValueTypeContextMenu = new ContextMenu();//the context menu for the "Edit Value Type" menu
        /// <summary>
        /// Opened by TreeViewItem_PreviewMouseRightButtonDown on a node; while it is open,
        /// treeConfig_PreviewMouseRightButtonUp does not open DefaultContextMenu, so the two menus
        /// never show for the same click.
        /// </summary>
        ContextMenu OptionsContextMenu = new ContextMenu();//the context menu for the "user node" menu
        /// <summary>
        /// Offers Add Node and Paste at the top level of the tree; opened on right-button release
        /// only when OptionsContextMenu is closed and no text box is being edited.
        /// </summary>
        ContextMenu DefaultContextMenu = new ContextMenu();//the context menu for right click select to paste
        /// <summary>
        /// Copy of the ReferenceDoubleConfig dependency property, stored by
        /// OnReferenceDoubleConfigPropertyChanged; when non-null, UpdateGui replays its pending
        /// changes onto each newly received configuration.
        /// </summary>
        DoubleConfig referenceDoubleConfig;
        /// <summary>
        /// Replaced on every successful get, from a background task, before UpdateGui binds its
        /// GuiWorkingConfig; it stays null until the first success, so MakeAllValuesBlack and the
        /// top-level branch of DeleteSelected need a completed load.
        /// </summary>
        public DoubleConfig DataSource = null;//the "Getted" configuration
        /// <summary>
        /// DoubleClickTextBox under the last right-click, or null; read only by
        /// treeConfig_PreviewMouseRightButtonUp to keep the default menu closed while that box is
        /// in edit mode.
        /// </summary>
        DoubleClickTextBox theSelectedTextBox;
        /// <summary>
        /// TreeViewItem under the last right-click; Expired searches below it for a newly added
        /// node and then resets it to null, so a later add without a new right-click falls back to
        /// the last generated item of the tree.
        /// </summary>
        TreeViewItem CurrentlySelectedTreeViewItem;
        /// <summary>
        /// Trace window being filled; each Trace_Click creates a new one and the
        /// ApplicationLanguage Success callback fills and shows whichever window is stored here
        /// when it runs.
        /// </summary>
        Windows.TraceWindow tw;

        #region DependencyProperty

        /// <summary>
        /// These names must equal the registered property names, because
        /// OnDependencyPropertyChanged switches on e.Property.Name against these constants.
        /// </summary>
        const string ManagementServiceDependencyPropertyName = "ManagementService";
        const string KeyPathDependencyPropertyName = "KeyPath";
        const string KeyDependencyPropertyName = "Keys";
        const string ReferenceDoubleConfigDependencyPropertyName = "ReferenceDoubleConfig";
        const string AlignTextDependencyPropertyName = "AlignText";


        /// <summary>
        /// Changes are routed through OnDependencyPropertyChanged to
        /// OnManagementServicePropertyChanged, which reloads the tree.
        /// </summary>
        public static readonly DependencyProperty ManagementServiceProperty = 
            DependencyProperty.Register(ManagementServiceDependencyPropertyName,//Name of the property (configured on the View)
                              typeof(string),//Type of the property
                              typeof(ConfigTree),//this class
                              new PropertyMetadata(null,
                                           new PropertyChangedCallback(OnDependencyPropertyChanged)));//Event called whenever the property is configured

        public string ManagementService
        {
            get { return GetValue(ManagementServiceProperty) as string; }
            set { SetValue(ManagementServiceProperty, value); }
        }

        /// <summary>
        /// Refresh reads ManagementService through the property getter, so the new value is already
        /// in effect when it runs.
        /// </summary>
        void OnManagementServicePropertyChanged(string managementService)
        {
            // Refresh takes cynotor.ng.synchronization itself around the Start call. The lock is
            // re-entrant on the same thread, so nesting it here does not deadlock.
            lock (cynotor.ng.synchronization)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// A change reloads the tree through OnKeyPathPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty KeyPathProperty = 
            DependencyProperty.Register(KeyPathDependencyPropertyName,
            typeof(string), 
            typeof(ConfigTree), 
            new PropertyMetadata(null,
            new PropertyChangedCallback(OnDependencyPropertyChanged)));

        public string KeyPath
        {
            get { return GetValue(KeyPathProperty) as string; }
            set { SetValue(KeyPathProperty, value); }
        }

        /// <summary>
        /// Unlike the other reload paths, calls Refresh without taking cynotor.ng.synchronization
        /// first; Refresh still locks around its Cancel and Start calls.
        /// </summary>
        void OnKeyPathPropertyChanged(string Key)
        {
            this.Refresh();
        }

        //Get the Key
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register(
                            KeyDependencyPropertyName,//Name of the property (configured on the View)
                            typeof(List<string>),//Type of the property
                            typeof(ConfigTree),//this class
                            new PropertyMetadata(new List<string>(),
                            new PropertyChangedCallback(OnDependencyPropertyChanged)));//Event called whenever the property is configured

        /// <summary>
        /// Key list passed to the get request; Refresh reports an error instead of fetching when
        /// the list is empty, which is the case for the registered default value.
        /// </summary>
        public List<string> Keys
        {
            get { return GetValue(KeyProperty) as List<string>; }
            set { SetValue(KeyProperty, value); }
        }

        /// <summary>
        /// Reloads under the shared lock, which Refresh enters again on the same thread around its
        /// Start call.
        /// </summary>
        void OnKeyPropertyChanged(List<string> Keys)
        {
            lock (cynotor.ng.synchronization)
            {
                this.Refresh();
            }
        }

        //Get the backup
        public static readonly DependencyProperty ReferenceDoubleConfigProperty =
            DependencyProperty.Register(
                            ReferenceDoubleConfigDependencyPropertyName,//Name of the property (configured on the View)
                            typeof(DoubleConfig),//Type of the property
                            typeof(ConfigTree),//this class
                            new PropertyMetadata(null,
                            new PropertyChangedCallback(OnDependencyPropertyChanged)));//Event called whenever the property is configured

        /// <summary>
        /// Holds a previous DoubleConfig whose pending changes UpdateGui reapplies after each
        /// reload; setting it only stores the value and does not itself trigger a reload.
        /// </summary>
        public DoubleConfig ReferenceDoubleConfig
        {
            get { return GetValue(ReferenceDoubleConfigProperty) as DoubleConfig; }
            set { SetValue(ReferenceDoubleConfigProperty, value); }
        }

        void OnReferenceDoubleConfigPropertyChanged(DoubleConfig ReferenceDoubleConfig)
        {
            referenceDoubleConfig = ReferenceDoubleConfig;
        }


        //Set align text
        public static readonly DependencyProperty AlignTextProperty =
           DependencyProperty.Register(AlignTextDependencyPropertyName,//Name of the property (configured on the View)
                             typeof(bool),//Type of the property
                             typeof(ConfigTree),//this class
                             new PropertyMetadata(true));

        /// <summary>
        /// Registered without a change callback, so setting it never reaches
        /// OnDependencyPropertyChanged; the default value is true.
        /// </summary>
        public bool AlignText
        {
            get { return (bool)GetValue(AlignTextProperty); }
            set { SetValue(AlignTextProperty, value); }
        }

        // Called by all DependencyProperty when they are configured
        static void OnDependencyPropertyChanged
            (DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Dispatches on the registered name to the matching instance handler; any name not
            // listed throws NotImplementedException, so a new property registered with this
            // callback needs its own case here.
            switch (e.Property.Name)
            {
                case KeyDependencyPropertyName:
                    ((ConfigTree)o).OnKeyPropertyChanged((List<string>)e.NewValue);
                    break;
                case ManagementServiceDependencyPropertyName:
                    ((ConfigTree)o).OnManagementServicePropertyChanged(e.NewValue.ToString());
                    break;
                case KeyPathDependencyPropertyName:
                    ((ConfigTree)o).OnKeyPathPropertyChanged(e.NewValue.ToString());
                    break;
                case ReferenceDoubleConfigDependencyPropertyName:
                    ((ConfigTree)o).OnReferenceDoubleConfigPropertyChanged((DoubleConfig)e.NewValue);
                    break;
                default:
                    throw new System.NotImplementedException(
                        string.Format("OnDependencyPropertyChanged not implemented for property {0}",
                                       e.Property.Name));
            }
        }

        #endregion

        /// <summary>
        /// Starts in LoadState, wires the error control's retry to Refresh, and builds the three
        /// context menus in code; no data is fetched until the dependency properties are set.
        /// </summary>
        public ConfigTree()
        {
            InitializeComponent();

            //Disable the error layer
            VisualStateManager.GoToElementState(LayoutRoot, "LoadState", true);

            // A retry from the error panel calls Refresh again under the shared lock.
            errorControl.ErrorRetryEvent += new ErrorControl.ErrorRetryEventHandler(errorControl_ErrorRetryEvent);

            //Create the context menu for the "value type"
            MenuItem ContextMenuItemInteger = new MenuItem();
            ContextMenuItemInteger.Header = "Integer";
            ContextMenuItemInteger.IsCheckable = true;
            ContextMenuItemInteger.Click += new RoutedEventHandler(MenuItemInteger_Click);
            ValueTypeContextMenu.Items.Add(ContextMenuItemInteger);


            MenuItem ContextMenuItemString = new MenuItem();
            ContextMenuItemString.Header = "String";
            ContextMenuItemString.IsCheckable = true;
            ContextMenuItemString.Click += new RoutedEventHandler(MenuItemString_Click);
            ValueTypeContextMenu.Items.Add(ContextMenuItemString);


            MenuItem ContextMenuItemEncryptedString = new MenuItem();
            ContextMenuItemEncryptedString.Header = "Encrypted String";
            ContextMenuItemEncryptedString.IsCheckable = true;
            ContextMenuItemEncryptedString.Click += new RoutedEventHandler(MenuItemEncryptedString_Click);
            ValueTypeContextMenu.Items.Add(ContextMenuItemEncryptedString);

            //Create the context menu for the "options"
            MenuItem ContextMenuItemExpand = new MenuItem();
            // Options menu, in order: the expand and collapse entries, then the clipboard entries,
            // then the value adders, then Add Node and Delete, then the two trace entries, with
            // separators between the groups.
            ContextMenuItemExpand.Header = "Expand All";
            ContextMenuItemExpand.IsCheckable = false;
            ContextMenuItemExpand.Click += new RoutedEventHandler(ExpandMenuItem_Click);
            OptionsContextMenu.Items.Add(ContextMenuItemExpand);

            // Submenu whose entries search the selected node's descendants for keys named links,
            // linksv2, or both in two passes.
            MenuItem ContextMenuItemExpandToLinks = new MenuItem();
            ContextMenuItemExpandToLinks.Header = "Expand to Links";
            ContextMenuItemExpandToLinks.IsCheckable = false;
            MenuItem ContextMenuItemExpandToLinksV1 = new MenuItem();
            ContextMenuItemExpandToLinksV1.Header = "All Links";
            ContextMenuItemExpandToLinksV1.IsCheckable = false;
            ContextMenuItemExpandToLinksV1.Click += new RoutedEventHandler(ExpandToAllLinksMenuItem_Click);
            ContextMenuItemExpandToLinks.Items.Add(ContextMenuItemExpandToLinksV1);
            ContextMenuItemExpandToLinksV1 = new MenuItem();
            ContextMenuItemExpandToLinksV1.Header = "Links";
            ContextMenuItemExpandToLinksV1.IsCheckable = false;
            ContextMenuItemExpandToLinksV1.Click += new RoutedEventHandler(ExpandToLinksMenuItem_Click);
            ContextMenuItemExpandToLinks.Items.Add(ContextMenuItemExpandToLinksV1);
            ContextMenuItemExpandToLinksV1 = new MenuItem();
            ContextMenuItemExpandToLinksV1.Header = "LinksV2";
            ContextMenuItemExpandToLinksV1.IsCheckable = false;
            ContextMenuItemExpandToLinksV1.Click += new RoutedEventHandler(ExpandToLinksV2MenuItem_Click);
            ContextMenuItemExpandToLinks.Items.Add(ContextMenuItemExpandToLinksV1);
            OptionsContextMenu.Items.Add(ContextMenuItemExpandToLinks);


            // Same pattern as the links submenu, for keys named server, serverv2, or both.
            MenuItem ContextMenuItemExpandToServer = new MenuItem();
            ContextMenuItemExpandToServer.Header = "Expand to Server";
            ContextMenuItemExpandToServer.IsCheckable = false;
            MenuItem ContextMenuItemExpandToAllServersV1 = new MenuItem();
            ContextMenuItemExpandToAllServersV1.Header = "All Links";
            ContextMenuItemExpandToAllServersV1.IsCheckable = false;
            ContextMenuItemExpandToAllServersV1.Click += new RoutedEventHandler(ExpandToAllServersMenuItem_Click);
            ContextMenuItemExpandToServer.Items.Add(ContextMenuItemExpandToAllServersV1);
            ContextMenuItemExpandToAllServersV1 = new MenuItem();
            ContextMenuItemExpandToAllServersV1.Header = "Servers";
            ContextMenuItemExpandToAllServersV1.IsCheckable = false;
            ContextMenuItemExpandToAllServersV1.Click += new RoutedEventHandler(ExpandToServersMenuItem_Click);
            ContextMenuItemExpandToServer.Items.Add(ContextMenuItemExpandToAllServersV1);
            ContextMenuItemExpandToAllServersV1 = new MenuItem();
            ContextMenuItemExpandToAllServersV1.Header = "ServersV2";
            ContextMenuItemExpandToAllServersV1.IsCheckable = false;
            ContextMenuItemExpandToAllServersV1.Click += new RoutedEventHandler(ExpandToServersV2MenuItem_Click);
            ContextMenuItemExpandToServer.Items.Add(ContextMenuItemExpandToAllServersV1);
            OptionsContextMenu.Items.Add(ContextMenuItemExpandToServer);


            MenuItem ContextMenuItemCollapseAll = new MenuItem();
            ContextMenuItemCollapseAll.Header = "Collapse All";
            ContextMenuItemCollapseAll.IsCheckable = false;
            ContextMenuItemCollapseAll.Click += new RoutedEventHandler(CollapseAllMenu_Click);
            OptionsContextMenu.Items.Add(ContextMenuItemCollapseAll);


            System.Windows.Controls.Separator Sep1 = new System.Windows.Controls.Separator();
            OptionsContextMenu.Items.Add(Sep1);

            MenuItem ContextMenuItemCopy = new MenuItem();
            ContextMenuItemCopy.Header = "Copy";
            ContextMenuItemCopy.IsCheckable = false;
            ContextMenuItemCopy.Click += new RoutedEventHandler(CopyMenuItem_Click);
            OptionsContextMenu.Items.Add(ContextMenuItemCopy);

            MenuItem ContextMenuItemPaste = new MenuItem();
            ContextMenuItemPaste.Header = "Paste";
            ContextMenuItemPaste.IsCheckable = false;
            ContextMenuItemPaste.Click += new RoutedEventHandler(PasteMenuItem_Click);
            OptionsContextMenu.Items.Add(ContextMenuItemPaste);

            // Overwrite uses OverwriteNodeAndSubnodes and carries no prompt state between nodes,
            // unlike Paste.
            MenuItem ContextMenuItemOverwrite = new MenuItem();
            ContextMenuItemOverwrite.Header = "Paste into (overwrite)";
            ContextMenuItemOverwrite.IsCheckable = false;
            ContextMenuItemOverwrite.Click += new RoutedEventHandler(OverwriteMenuItem_Click);
            OptionsContextMenu.Items.Add(ContextMenuItemOverwrite);

            Sep1 = new System.Windows.Controls.Separator();
            OptionsContextMenu.Items.Add(Sep1);

            // Each adder inserts a node under every selected node, then selects the last inserted
            // one through the timer callback Expired.
            MenuItem ContextMenuItemAddInteger = new MenuItem();
            ContextMenuItemAddInteger.Header = "Add integer";
            ContextMenuItemAddInteger.Click += new RoutedEventHandler(AddInteger_Click);
            OptionsContextMenu.Items.Add(ContextMenuItemAddInteger);

            MenuItem ContextMenuItemAddString = new MenuItem();
            ContextMenuItemAddString.Header = "Add string";
            ContextMenuItemAddString.Click += new RoutedEventHandler(AddString_Click);
            OptionsContextMenu.Items.Add(ContextMenuItemAddString);

            MenuItem ContextMenuItemAddEncryptedString = new MenuItem();
            ContextMenuItemAddEncryptedString.Header = "Add encrypted string";
            ContextMenuItemAddEncryptedString.Click += new RoutedEventHandler(AddEncryptedString_Click);
            OptionsContextMenu.Items.Add(ContextMenuItemAddEncryptedString);

            Sep1 = new System.Windows.Controls.Separator();
            OptionsContextMenu.Items.Add(Sep1);

            MenuItem ContextMenuItemNode = new MenuItem();
            ContextMenuItemNode.Header = "Add Node";
            ContextMenuItemNode.Click += new RoutedEventHandler(AddNode_Click);
            OptionsContextMenu.Items.Add(ContextMenuItemNode);

            MenuItem ContextMenuItemDelete = new MenuItem();
            ContextMenuItemDelete.Header = "Delete";
            ContextMenuItemDelete.Click += new RoutedEventHandler(Delete_Click);
            OptionsContextMenu.Items.Add(ContextMenuItemDelete);

            Sep1 = new System.Windows.Controls.Separator();
            OptionsContextMenu.Items.Add(Sep1);

            MenuItem ContextMenuItemTrace = new MenuItem();
            ContextMenuItemTrace.Header = "Trace";
            ContextMenuItemTrace.Click += new RoutedEventHandler(Trace_Click);
            OptionsContextMenu.Items.Add(ContextMenuItemTrace);

            MenuItem ContextMenuItemExpandTrace = new MenuItem();
            ContextMenuItemExpandTrace.Header = "Expand to trace";
            ContextMenuItemExpandTrace.IsCheckable = false;
            ContextMenuItemExpandTrace.Click += new RoutedEventHandler(DefaultExpandToTrace_Click);
            OptionsContextMenu.Items.Add(ContextMenuItemExpandTrace);

            // Set the default context menu
            MenuItem ContextMenuItemNodeDefault = new MenuItem();
            // Top-level menu: Add Node inserts into the top-level list and Paste always pastes to
            // the top level, whatever is currently selected.
            ContextMenuItemNodeDefault.Header = "Add Node";
            ContextMenuItemNodeDefault.IsCheckable = false;
            ContextMenuItemNodeDefault.Click += new RoutedEventHandler(DefaultAddNodeMenuItem_Click);
            DefaultContextMenu.Items.Add(ContextMenuItemNodeDefault);

            MenuItem ContextMenuItemPasteDefault = new MenuItem();
            ContextMenuItemPasteDefault.Header = "Paste";
            ContextMenuItemPasteDefault.IsCheckable = false;
            ContextMenuItemPasteDefault.Click += new RoutedEventHandler(DefaultPasteMenuItem_Click);
            DefaultContextMenu.Items.Add(ContextMenuItemPasteDefault);
        }

        /// <summary>
        /// Collapses the selected node and, through ChangeExpandedStateNodes, every descendant;
        /// does nothing when no item is selected.
        /// </summary>
        private void CollapseAllMenu_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                //Collapse all - us when rightclicking
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    GuiNode SelectedNode;

                    SelectedNode = (GuiNode)this.treeConfig.SelectedItem;

                    if (SelectedNode == null)
                    {
                        return;
                    }

                    SelectedNode.IsExpanded = false;
                    ChangeExpandedStateNodes(SelectedNode.SubNodes, false);
                }
            }
        }

        void errorControl_ErrorRetryEvent(object sender, EventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                this.Refresh();
            }
        }

       

        /// <summary>
        /// Reloads the tree: shows LoadState, checks that Keys and ManagementService are non-empty,
        /// clears the current ItemsSource, cancels a pending get and starts a new one with this
        /// control as the callback target. A validation failure or a failed Start switches to
        /// ErrorState through Error; the data itself arrives later in IGet.Success or IGet.Failed.
        /// </summary>
        public void Refresh()
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                //Set the tree to loading state
                VisualStateManager.GoToElementState(LayoutRoot, "LoadState", true);

                //Validate the required Dependency properties
                if (Keys.Count == 0)
                {
                    //Failed
                    Error = "Property 'Key' is not valid";

                    cynotor.ng.logtrace.Trace(1000, "Property 'Key' is not valid");

                    // Returning here leaves the previous data bound, because ItemsSource is only
                    // cleared after both checks pass.
                    return;
                }

                if (string.IsNullOrEmpty(ManagementService))
                {
                    //Failed
                    Error = "Property 'ManagementService' is not valid";

                    cynotor.ng.logtrace.Trace(1000, "Property 'ManagementService' is not valid");

                    return;
                }

                //Remove the old contents
                treeConfig.ItemsSource = null;


                bool GetStat;

                // Cancel and Start run together under the shared lock, so reading and replacing
                // _GetSession is one step for all code that takes the same lock.
                lock (cynotor.ng.synchronization)
                {
                    using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                    {
                        //Get the new config
                        if (_GetSession != null)
                        {
                            // Only one request is kept in flight: the previous session is
                            // cancelled before a new handle overwrites _GetSession.
                            vsnconfig.config.get.Cancel(_GetSession);
                            _GetSession = null;
                        }

                        // The out parameter receives the new session handle that a later Refresh
                        // cancels; a false return is reported as an error below.
                        GetStat = vsnconfig.config.get.Start(ManagementService, Keys, this, null, out _GetSession);
                    }
                }

                // The tree stays empty in this case, since ItemsSource was cleared above.
                if (!GetStat)
                {
                    //Failed
                    Error = "Unable to get Config";
                }
            }
        }

        /// <summary>
        /// Write-only: assigning a message shows it in errorControl and switches LayoutRoot to
        /// ErrorState; used by Refresh and, through the Dispatcher, by IGet.Failed.
        /// </summary>
        private string Error
        {
            set
            {
                errorControl.Text = value;

                // Goto error state
                VisualStateManager.GoToElementState(LayoutRoot, "ErrorState", true);
            }
        }


        /// <summary>
        /// Clears the pending session, then builds the DoubleConfig on a task started with
        /// Task.Factory.StartNew and calls UpdateGui from that task; UpdateGui queues the binding
        /// on the UI thread, so DataSource is already assigned when the queued work runs.
        /// </summary>
        void Cynotor.Config.Get.IGet.Success(object SystemReference, object ClientReference, Cynotor.Config.NodeList Nodes, string[] rootkey)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                _GetSession = null;

                // The task closure captures this instance through CurTree, which is passed into
                // the DoubleConfig constructor.
                ConfigTree CurTree = this;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    //Put the received data into a generator for quick access to GUI-fields and values.
                    DataSource = new DoubleConfig(Nodes, CurTree, rootkey);

                    //Dispatch to UI the config
                    UpdateGui();
                });
            }
        }



        /// <summary>
        /// Queued on this control's Dispatcher: binds DataSource.GuiWorkingConfig, switches to
        /// ViewState and, when a reference configuration exists, replays its state in the order
        /// expand states, deletions, updates and inserts, and finally refreshes the commit list so
        /// it is computed from the merged tree.
        /// </summary>
        void UpdateGui()
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // The tree first shows the fresh server data; the replay below then changes these
                // same GuiNode objects in place.
                treeConfig.ItemsSource = DataSource.GuiWorkingConfig;

                VisualStateManager.GoToElementState(LayoutRoot, "ViewState", true);

                //Check the temporary tree
                if (referenceDoubleConfig != null)
                {


                    // Cross check the removed nodes with the not saved nodes from the previews time commit list
                    CrossCheckWithOldNodes(DataSource.GuiWorkingConfig, referenceDoubleConfig.GuiWorkingConfig);

                    // Deletions pending in the reference. Each is looked up in the new tree by
                    // path\name, value and type; for example Path root\system with Name trace
                    // gives root\system\trace. Deletions whose node is no longer found are
                    // dropped, so only those for nodes the server still has are reapplied.
                    List<Cynotor.Config.CommitAction> RemoveNodes = referenceDoubleConfig.GetDeletedNodes();
                    List<Cynotor.Config.CommitAction> CreateRemoveList = new List<Cynotor.Config.CommitAction>();

                    // Cross check the deleted nodes with the not saved nodes from the previews time commit list
                    foreach (Cynotor.Config.CommitAction dN in RemoveNodes)
                    {
                        // CrossCheckWithDeletedNodes is true when the node is still present;
                        // absent ones are collected in CreateRemoveList and subtracted from
                        // RemoveNodes below.
                        if (!CrossCheckWithDeletedNodes(DataSource.GuiWorkingConfig, dN))
                            CreateRemoveList.Add(dN);
                    }

                    // Make the differ between the commit list and deleted nodes
                    foreach (Cynotor.Config.CommitAction cRL in CreateRemoveList)
                    {
                        RemoveNodes.Remove(cRL);
                    }

                    // remove the deleted nodes
                    foreach (Cynotor.Config.CommitAction rN in RemoveNodes)
                    {
                        
                        // A surviving node is removed from its parent's SubNodes, or from the
                        // top-level list when it has no parent.
                        GuiNode FoundNode = DataSource.GuiWorkingConfig.TravelTree(rN.Path + @"\" + rN.Name, rN.Value, rN.Type);
                        if (FoundNode != null && FoundNode.Parent != null)
                            FoundNode.Parent.SubNodes.Remove(FoundNode);
                        else
                            DataSource.GuiWorkingConfig.Remove(FoundNode);
                    }


                    // New or modified

                    // Saved the new and modified configuration into a list
                    List<Cynotor.Config.CommitAction> NewOrModList = new List<Cynotor.Config.CommitAction>();
                    // NewOrModListForRemove starts with every new or modified action and ends
                    // holding those to reapply: actions whose path\name is found by the path-only
                    // TravelTree are subtracted. Example: a pending Insert with Path root\a and
                    // Name b, where a folder root\a\b already exists, is subtracted and not
                    // inserted again.
                    List<Cynotor.Config.CommitAction> NewOrModListForRemove = new List<Cynotor.Config.CommitAction>();

                    foreach (Cynotor.Config.CommitAction nAMN in referenceDoubleConfig.GetNewAndModifiedNodes())
                    {
                        NewOrModListForRemove.Add(nAMN);
                    }

                    // Make a cross check with the commit list to the newly reseted configuration
                    foreach (Cynotor.Config.CommitAction nAMN in referenceDoubleConfig.GetNewAndModifiedNodes())
                    {
                        if (DataSource.GuiWorkingConfig.TravelTree(nAMN.Path + @"\" + nAMN.Name) != null)
                        {
                            NewOrModList.Add(nAMN);
                        }
                    }

                    //Make the differ between the commit list and the new nodes
                    foreach (Cynotor.Config.CommitAction nMNFR in NewOrModList)
                    {
                        NewOrModListForRemove.Remove(nMNFR);
                    }

                    // insert the new nodes to the configuration
                    foreach (Cynotor.Config.CommitAction nMNFR in NewOrModListForRemove)
                    {
                        // Only Update and Insert actions are handled; any other action type falls
                        // through the switch without effect.
                        switch (nMNFR.Action)
                        {
                            // A modification always reaches this point, since the path-only TravelTree
                            // above finds folders only. The value node is looked up with its old (the
                            // server's) value; a node the server removed or changed meanwhile is not
                            // found, and the server's state is kept.
                            case Cynotor.Config.CommitAction.EActionType.Update:
                            {
                                GuiNode Node = DataSource.GuiWorkingConfig.TravelTree(nMNFR.Path + @"\" + nMNFR.Name, nMNFR.OldValue, nMNFR.Type);
                                if (Node == null)
                                    break;
                                // Applies the pending value and stores the action's Type, mapped
                                // through GuiNode.ActionType.GetIntValue, as the node's ValueType.
                                Node.Value = nMNFR.Value;
                                Node.ValueType = GuiNode.ActionType.GetIntValue(nMNFR.Type);
                                break;

                            }
                            case Cynotor.Config.CommitAction.EActionType.Insert:
                            {
                                    // Inserts look up the parent folder by Path alone in
                                    // _Parent.TheTree.DataSource; when it is found, the commit
                                    // action is inserted under it with InsertNodeByCommitAction.
                                    GuiNode Node = _Parent.TheTree.DataSource.GuiWorkingConfig.TravelTree(nMNFR.Path);
                                    if (Node != null)
                                    {
                                        //if the path exist - write the new node
                                        Node.InsertNodeByCommitAction(nMNFR);
                                    }
                                    else
                                    {
                                        //is it a existing site?
                                        string[] PathArray = nMNFR.Path.Split('\\');
                                        List<string> PathList = new List<string>();
                                        foreach (string s in PathArray)
                                            PathList.Add(s);
                                        PathList.RemoveAt(0);                                                                       // remove the root key

                                        // When the parent path is not present, the action goes to
                                        // the top-level list through InsertNewNode, whether or not
                                        // that list already holds nodes.
                                        if (_Parent.TheTree.DataSource.GuiWorkingConfig.Count > 0)
                                        {
                                            _Parent.TheTree.DataSource.GuiWorkingConfig.InsertNewNode(this, nMNFR);
                                        }
                                        else
                                        {
                                            _Parent.TheTree.DataSource.GuiWorkingConfig.InsertNewNode(this, nMNFR);                                                

                                        }
                                    }
                                
                                    
                                    break;

                                }

                        }
                      }
                    // Runs once after all replay steps, and only when a reference configuration
                    // exists.
                    _Parent.CommitControl.UpdateCommitList();
                }
            }), null);
        }

        //Forwarding the saved information to the new reseted configuration
        private void CrossCheckWithOldNodes(IEnumerable<GuiNode> gNewList, GuiNodeList gOldList)
        {
            // Pairs nodes whose FullCommitKeyPath\Key strings are equal, copies IsExpanded from
            // the old node and recurses only when both sides have children; a new node with no old
            // counterpart keeps its default expand state. Each level compares every new node with
            // every old node.
            foreach (GuiNode gN in gNewList)
            {
                foreach (GuiNode gO in gOldList)
                {
                    if (gN.FullCommitKeyPath + @"\" + gN.Key == gO.FullCommitKeyPath + @"\" + gO.Key)
                    {
                        gN.IsExpanded = gO.IsExpanded;
                        if (gN.SubNodes.Count > 0 && gO.SubNodes.Count > 0)
                        {
                            CrossCheckWithOldNodes(gN.SubNodes, gO.SubNodes);
                        }
                    }
                }
            }
        }

        //Make the cross check with the un-saved configuration
        private bool CrossCheckWithDeletedNodes(GuiNodeList gNodeList, Cynotor.Config.CommitAction deletedNode)
        {
            // True when the deleted node still exists in the list, matched on path\name, value and
            // type through TravelTree.
            return (gNodeList.TravelTree(deletedNode.Path + @"\" + deletedNode.Name, deletedNode.Value, deletedNode.Type) != null);
        }

        /// <summary>
        /// Clears the pending session and shows the description in the error panel, with the UI
        /// change queued on the Dispatcher.
        /// </summary>
        void Cynotor.Config.Get.IGet.Failed(object SystemReference, object ClientReference, string Description)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                _GetSession = null;
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    Error = string.Format("Unable to get config ({0})", Description);


                }), null);
            }
        }

        /// <summary>
        /// Sets IsExpanded to State on every node of the list and all of its descendants; a null
        /// list, as a node's SubNodes may be, ends that branch.
        /// </summary>
        void ChangeExpandedStateNodes(GuiNodeList nodes, bool State)
        {
            //Expand/collapse all the sub nodes recursivly, starting from the node given
            if (nodes == null)
            {
                return;
            }

            foreach (GuiNode node in nodes)
            {
                node.IsExpanded = State;
                ChangeExpandedStateNodes(node.SubNodes, State);
            }
        }

        /// <summary>
        /// Depth-first search for nodes whose Key equals Target exactly, an ordinal case-sensitive
        /// comparison; each match goes to TreeLogic.WalkBackAndExpand and its own subtree is not
        /// searched further. Example: under site, children links and misc, where misc holds another
        /// links, both links nodes are found, but a links node nested inside the first links is
        /// not.
        /// </summary>
        void ExpandNodesTo(GuiNodeList nodes, string Target)
        {
            if (nodes == null)
            {
                return;
            }

            foreach (GuiNode node in nodes)
            {
                if ((node.Key != Target))
                {
                    ExpandNodesTo(node.SubNodes, Target);
                }
                else
                {
                    TreeLogic.WalkBackAndExpand(node);
                }
            }
        }

        /// <summary>
        /// Right-click on a node: finds the TreeViewItem and DoubleClickTextBox nearest to the
        /// clicked element, which may lie deeper than sender, selects the item and records both for
        /// later handlers. The options menu opens unless the click landed in a text box whose
        /// editor has focus, so right-clicking inside an active editor does not open it.
        /// </summary>
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Select the parent TreeViewItem so the user is able to configure it

            TreeViewItem treeViewItem = UIHelpers.VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject);

            CurrentlySelectedTreeViewItem = treeViewItem;

            DoubleClickTextBox textBox = UIHelpers.VisualUpwardSearch<DoubleClickTextBox>(e.OriginalSource as DependencyObject);
            theSelectedTextBox = textBox;

            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                // Marking the event handled stops further processing of this right-click, so
                // handlers on items further along the tunnelling route do not repeat the
                // selection.
                e.Handled = true;
            }

            if (textBox != null)
            {
                if (textBox.tbEdit.IsFocused == false)
                {
                    OptionsContextMenu.IsOpen = true;
                }
            }
            else
            {
                OptionsContextMenu.IsOpen = true;
            }

        }


        /// <summary>
        /// Left-click on a node selects its item, then for value nodes, those with a non-null
        /// Value, opens the value-type menu with the check mark on the node's current ValueType;
        /// folder nodes get no menu.
        /// </summary>
        private void Node_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Select the parent TreeViewItem so the user is able to configure it
            lock (cynotor.ng.synchronization)
            {
                TreeViewItem treeViewItem = UIHelpers.VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject);
                if (treeViewItem != null)
                {
                    treeViewItem.IsSelected = true;
                    e.Handled = true;
                }

                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    GuiNode SelectedNode;

                    SelectedNode = (GuiNode)this.treeConfig.SelectedItem;


                    if ((SelectedNode == null) || (SelectedNode.Value == null))
                    {
                        return;
                    }

                    MenuItem ContextMenuItemInteger;
                    MenuItem ContextMenuItemString;
                    MenuItem ContextMenuItemEncryptedString;

                    //Update the check marks on the menu items

                    ContextMenuItemInteger = (MenuItem)ValueTypeContextMenu.Items[0];
                    // All three marks are cleared before one is set, since the same menu instance
                    // is reused between clicks.
                    ContextMenuItemInteger.IsChecked = false;
                    ContextMenuItemString = (MenuItem)ValueTypeContextMenu.Items[1];
                    ContextMenuItemString.IsChecked = false;
                    ContextMenuItemEncryptedString = (MenuItem)ValueTypeContextMenu.Items[2];
                    ContextMenuItemEncryptedString.IsChecked = false;

                    // A ValueType other than these three leaves every item unchecked.
                    switch (SelectedNode.ValueType)
                    {
                        case GuiNode.ActionType.Integer:
                            ContextMenuItemInteger.IsChecked = true;
                            break;

                        case GuiNode.ActionType.String:
                            ContextMenuItemString.IsChecked = true;
                            break;

                        case GuiNode.ActionType.EncryptedString:
                            ContextMenuItemEncryptedString.IsChecked = true;
                            break;
                    }

                    this.ValueTypeContextMenu.IsOpen = true;
                }
            }
        }


        /// <summary>
        /// Resets TextColor to Default for every node of the loaded configuration; requires a
        /// completed load, since DataSource is null before one.
        /// </summary>
        public void MakeAllValuesBlack()
        {
            MakeAllValuesBlack(DataSource.GuiWorkingConfig);
        }

        private void MakeAllValuesBlack(GuiNodeList nodes)
        {
            foreach (GuiNode node in nodes)
            {
                node.TextColor = GuiNode.TextColors.Default;
                if (node.SubNodes != null)
                {
                    MakeAllValuesBlack(node.SubNodes);
                }
            }
        }


        /// <summary>
        /// Casts treeConfig.SelectedItem to GuiNode, which holds when this menu was opened by
        /// Node_PreviewMouseLeftButtonDown after its null check; focus returns to the tree
        /// afterwards.
        /// </summary>
        private void MenuItemInteger_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                //Set it as a integer
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    ((GuiNode)treeConfig.SelectedItem).ValueType = GuiNode.ActionType.Integer;
                    treeConfig.Focus();
                }
            }
        }

        private void MenuItemString_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                //Set it as a string
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    ((GuiNode)treeConfig.SelectedItem).ValueType = GuiNode.ActionType.String;
                    treeConfig.Focus();
                }
            }
        }

        private void MenuItemEncryptedString_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                //Set it as an encrypted string
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    ((GuiNode)treeConfig.SelectedItem).ValueType = GuiNode.ActionType.EncryptedString;
                    treeConfig.Focus();
                }
            }
        }

        /// <summary>
        /// Expands the selected node and all its descendants; nothing happens when no item is
        /// selected.
        /// </summary>
        private void ExpandMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                //Expand the current node and all its sub nodes - us when rightclicking
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    GuiNode SelectedNode;

                    SelectedNode = (GuiNode)this.treeConfig.SelectedItem;

                    if (SelectedNode == null)
                    {
                        return;
                    }


                    SelectedNode.IsExpanded = true;
                    ChangeExpandedStateNodes(SelectedNode.SubNodes, true);
                }
            }
        }

        /// <summary>
        /// Searches only the descendants of the selected node, never the selected node itself.
        /// </summary>
        private void ExpandToLinksMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                //Expand to links - us when rightclicking
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    GuiNode SelectedNode;

                    SelectedNode = (GuiNode)this.treeConfig.SelectedItem;

                    if (SelectedNode != null)
                    {
                        ExpandNodesTo(SelectedNode.SubNodes, "links");

                    }
                }
            }
        }

        private void ExpandToLinksV2MenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                //Expand to links - us when rightclicking
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    GuiNode SelectedNode;

                    SelectedNode = (GuiNode)this.treeConfig.SelectedItem;

                    if (SelectedNode != null)
                    {
                        ExpandNodesTo(SelectedNode.SubNodes, "linksv2");

                    }
                }
            }
        }

        /// <summary>
        /// Two passes, one per key, so nodes named links and nodes named linksv2 both get their
        /// paths expanded.
        /// </summary>
        private void ExpandToAllLinksMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                //Expand to links - us when rightclicking
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    GuiNode SelectedNode;

                    SelectedNode = (GuiNode)this.treeConfig.SelectedItem;

                    if (SelectedNode != null)
                    {
                        ExpandNodesTo(SelectedNode.SubNodes, "links");
                        ExpandNodesTo(SelectedNode.SubNodes, "linksv2");
                    }
                }
            }
        }

        private void ExpandToServersMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                //Expand to servers - us when rightclicking
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    GuiNode SelectedNode;

                    SelectedNode = (GuiNode)this.treeConfig.SelectedItem;

                    if (SelectedNode != null)
                    {
                        ExpandNodesTo(SelectedNode.SubNodes, "server");
                    }
                }
            }
        }

        private void ExpandToServersV2MenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                //Expand to servers - us when rightclicking
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    GuiNode SelectedNode;

                    SelectedNode = (GuiNode)this.treeConfig.SelectedItem;

                    if (SelectedNode != null)
                    {
                        ExpandNodesTo(SelectedNode.SubNodes, "serverv2");
                    }
                }
            }
        }

        private void ExpandToAllServersMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                //Expand to servers - us when rightclicking
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    GuiNode SelectedNode;

                    SelectedNode = (GuiNode)this.treeConfig.SelectedItem;

                    if (SelectedNode != null)
                    {
                        ExpandNodesTo(SelectedNode.SubNodes, "server");
                        ExpandNodesTo(SelectedNode.SubNodes, "serverv2");
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a key newkey with value 0 as Integer under every selected node. TargetNode ends
        /// as the last inserted node, or the blank GuiNode when nothing is selected, and is passed
        /// as the timer's client reference so Expired can select it later; the commit list is
        /// refreshed right away.
        /// </summary>
        private void AddInteger_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    GuiNode TargetNode = new GuiNode();
                    foreach (GuiNode Node in treeConfig.SelectedNodes )
                    {
                        TargetNode = Node.InsertNewNode("newkey", 0, GuiNode.ActionType.Integer, false);
                    }
                    object Dummy;
                    Cynotor.Ng.TimersV2.CTimers.Instance.Start(100, this, TargetNode, out Dummy);


                    _Parent.CommitControl.UpdateCommitList();
                };
            }
        }

        /// <summary>
        /// Same flow as AddInteger_Click, with key newkey, the value text value and type String.
        /// </summary>
        private void AddString_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    GuiNode TargetNode = new GuiNode();
                    foreach (GuiNode Node in treeConfig.SelectedNodes)
                    {
                        TargetNode = Node.InsertNewNode("newkey", "value", GuiNode.ActionType.String, false);
                    }
                    object Dummy;
                    Cynotor.Ng.TimersV2.CTimers.Instance.Start(100, this, TargetNode, out Dummy);


                    _Parent.CommitControl.UpdateCommitList();
                };
            }
        }

        /// <summary>
        /// Same flow as AddInteger_Click, with key newkey, the value text value and type
        /// EncryptedString.
        /// </summary>
        private void AddEncryptedString_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    GuiNode TargetNode = new GuiNode();
                    foreach (GuiNode Node in treeConfig.SelectedNodes)
                    {
                        TargetNode = Node.InsertNewNode("newkey", "value", GuiNode.ActionType.EncryptedString, false);
                    }
                    object Dummy;
                    Cynotor.Ng.TimersV2.CTimers.Instance.Start(100, this, TargetNode, out Dummy);


                    _Parent.CommitControl.UpdateCommitList();
                };
            }
        }

        /// <summary>
        /// Inserts a node named folder with a null value, type None and the last argument true
        /// under each selected node, then selects the last one through the timer.
        /// </summary>
        private void AddNode_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    GuiNode TargetNode = new GuiNode();
                    foreach (GuiNode Node in treeConfig.SelectedNodes)
                    {
                        TargetNode = Node.InsertNewNode("folder", null, GuiNode.ActionType.None, true);
                    }
                    object Dummy;
                    Cynotor.Ng.TimersV2.CTimers.Instance.Start(100, this, TargetNode, out Dummy);


                    _Parent.CommitControl.UpdateCommitList();
                };
            }
        }

        /// <summary>
        /// Adds a node to the top-level list through GuiNodeList.InsertNewNode, regardless of
        /// selection; ItemsSource must already hold a GuiNodeList from a completed load.
        /// </summary>
        private void DefaultAddNodeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    GuiNode TargetNode = ((GuiNodeList)(treeConfig.ItemsSource)).InsertNewNode(this, null);

                    object Dummy;
                    Cynotor.Ng.TimersV2.CTimers.Instance.Start(100, this, TargetNode, out Dummy);
                    
                    _Parent.CommitControl.UpdateCommitList();
                };
            }
        }

        /// <summary>
        /// Collects generated TreeViewItem containers depth-first, each item before its children.
        /// ContainerFromIndex returns null for items without a generated container, such as
        /// children of collapsed items, so those and their subtrees are skipped; Expired takes the
        /// last entry as the last generated container in this order.
        /// </summary>
        private Collection<TreeViewItem> GetAllItemContainers(ItemsControl itemsControl)
        {
            Collection<TreeViewItem> all = new Collection<TreeViewItem>();

            for (int i = 0; i < itemsControl.Items.Count; i++)
            {
                TreeViewItem treeViewItem = itemsControl.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                if (treeViewItem != null)
                {
                    all.Add(treeViewItem);
                    foreach (TreeViewItem subItem in GetAllItemContainers(treeViewItem))
                    {
                        all.Add(subItem);
                    }
                }
            }
            return all;
        }


        /// <summary>
        /// Looks among the visual descendants of the right-clicked item for the container whose
        /// Header is the new node, compared by reference, then selects and focuses it, makes it the
        /// only entry in SelectedNodes and puts its text into select-all mode.
        /// </summary>
        private void ExpandAndSelectItem(TreeViewItem treeViewItem, GuiNode newNode)
        {
            // Finding the new node in the tree and select it
            foreach (TreeViewItem child in UIHelpers.VisualDownwardSearch<TreeViewItem>(treeViewItem))
            {
                if (child.Header == newNode)
                {
                    child.IsSelected = true;
                    child.Focus();
                    treeConfig.SelectedNodes.Clear();
                    treeConfig.SelectedNodes.Add(child.Header as GuiNode);
                    DoubleClickTextBox childBlock = UIHelpers.VisualUpwardSearch<DoubleClickTextBox>(child);
                    // Both the enclosing DoubleClickTextBox, if any, and the first one inside the
                    // container receive SelectAllTextBox.
                    List<DoubleClickTextBox> childBlockList = UIHelpers.VisualDownwardSearch<DoubleClickTextBox>(child);
                    if (childBlockList != null && childBlockList.Count > 0)
                    {
                        childBlockList[0].SelectAllTextBox();
                    }
                    if (childBlock != null)
                    {
                        childBlock.SelectAllTextBox();
                    }
                }
            }
        }

        /// <summary>
        /// Keeps treeConfig.CurrentlySelectedNode in step with the TreeView selection; the Delete
        /// key handler restores SelectedNodes from it.
        /// </summary>
        private void treeConfig_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            treeConfig.CurrentlySelectedNode = (GuiNode)e.NewValue;
        }

        /// <summary>
        /// Deletes every selected node, then rebuilds the commit list once after the loop.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    foreach (GuiNode node in treeConfig.SelectedNodes)
                    {
                        DeleteSelected(node);
                    }
                    _Parent.CommitControl.UpdateCommitList();
                }
            }
        }

        /// <summary>
        /// Moves focus from the field named fromField to a visible sibling named toField in the
        /// same Grid, with names compared ignoring case. e.Handled is set only when such a sibling
        /// is found, so otherwise Tab keeps its default behaviour.
        /// </summary>
        private void TabFocusFields(DoubleClickTextBox field, string fromField, string toField, KeyEventArgs e)
        {
            if ((field.Name.Equals(fromField, StringComparison.CurrentCultureIgnoreCase)) &&
                (field.Parent is Grid))
            {

                foreach (object element in ((Grid)field.Parent).Children)
                {
                    if (element is DoubleClickTextBox)
                    {
                        DoubleClickTextBox fieldElement = (DoubleClickTextBox)element;
                        if (fieldElement.Visibility == Visibility.Visible &&
                            (fieldElement.Name.Equals(toField, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            fieldElement.SelectTextBox();
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens a trace view for the instance tree of exactly one selected node. The root's Key is
        /// used as the management service name for a language query with the root as
        /// ClientReference; the window is filled and shown in the ApplicationLanguage Success
        /// callback, and the arrow cursor comes back there, in Failed, or right here when Start
        /// returns false.
        /// </summary>
        private void Trace_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    if (treeConfig.SelectedNodes.Count != 1)
                    {
                        return;
                    }
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                    tw = new Windows.TraceWindow();
                    GuiNode root = TreeLogic.GetRootNode(treeConfig.SelectedNodes[0]);

                    if (root.SubNodes == null)
                    {
                        return;
                    }

                    object GetSession;
                    string managementService = root.Key;
                    if (!vsnconfig.config.getApplicationLanguage.Start(
                        "Test 2",
                        managementService,
                        this,
                        root,
                        out GetSession))
                    {
                        MessageBox.Show("Unable to get framework language.");
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                        }), null);

                    }
                }
            }
        }

        /// <summary>
        /// For each instance under root, reads trace flags from the loaded subtree into an
        /// InstanceTrace and adds it to the trace window's list, then shows the window from the
        /// Dispatcher. A flag is true when the stored integer is non-zero.
        /// </summary>
        void Cynotor.Config.Session.ApplicationLanguage.IGet.Success(
            object SystemReference,
            object ClientReference,
            Cynotor.Ng.Configuration.Private.ManagementServiceMessage.EApplicationLanguage Language)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                GuiNode root = (GuiNode)ClientReference;

                // Each direct child of root is treated as one instance, and its Key becomes
                // InstanceNr.
                foreach (GuiNode node in root.SubNodes)
                {
                    // Paths are relative to the instance node; a missing path yields null and the
                    // flag read from it keeps its default.
                    GuiNode localNode = TreeLogic.TravelTree(node, @"system\storage\trace\local");
                    Boolean zennetraFrameworkEnable = false;
                    Boolean zennetraApplicationEnable = false;

                    GuiNode traceActivityApplicationpartNode = TreeLogic.TravelTree(node, @"system\storage\trace\activities\applicationpart");
                    if (traceActivityApplicationpartNode != null)
                    {
                        // When several entries share an applicationpart value, the last one read
                        // decides the flag.
                        foreach (GuiNode n in traceActivityApplicationpartNode.SubNodes)
                        {
                            if (n.SubNodes.GetKeyValue("applicationpart") == 2) //ZENNETRA Framework
                            {
                                //ifmframeworktracehistory is gone in 5.0.2.1
                                if (n.SubNodes.FindKeyIndex("ifmframeworktracehistory") >= 0)
                                {
                                    // The entry with applicationpart 2 uses
                                    // ifmframeworktracehistory when FindKeyIndex finds that key,
                                    // and its enable key otherwise.
                                    zennetraFrameworkEnable = (n.SubNodes.GetKeyValue("ifmframeworktracehistory") != 0);
                                }
                                else
                                {
                                    zennetraFrameworkEnable = (n.SubNodes.GetKeyValue("enable") != 0);
                                }
                            }

                            if (n.SubNodes.GetKeyValue("applicationpart") == 1) //ZENNETRA Application
                            {
                                zennetraApplicationEnable = (n.SubNodes.GetKeyValue("enable") != 0);
                            }
                        }
                    };

                    GuiNode activityNode = TreeLogic.TravelTree(node, @"system\storage\trace\activities\activity");

                    InstanceTrace it = new InstanceTrace();

                    it.InstanceNr = node.Key;

                    // GlobalTrace keeps its default when the instance has no local trace node.
                    if (localNode != null)
                    {
                        it.GlobalTrace = (localNode.SubNodes.GetKeyValue("enable") != 0);
                    }
                    it.FrameworkTrace = zennetraFrameworkEnable;
                    it.ApplicationTrace = zennetraApplicationEnable;
                    it.LanguageType = Language;

                    if (activityNode != null)
                    {
                        // ReadActivities runs only when an activity node exists; it sets
                        // GlobalTrace from localNode once more as well.
                        ReadActivities(activityNode, localNode, it);
                    }

                    // Items are added directly from this callback, before the queued window setup
                    // below runs.
                    tw.theData.Items.Add(it);
                }
                // Reveals the activity grid for eCplusplus or eCsharp and leaves both hidden for
                // any other language, then passes root, parent and language to the window and
                // shows it.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    switch (Language)
                    {
                        case Cynotor.Ng.Configuration.Private.ManagementServiceMessage.EApplicationLanguage.eCplusplus:
                            tw.CPlusPlusTraceActivityGrid.Visibility = Visibility.Visible;
                            break;
                        case Cynotor.Ng.Configuration.Private.ManagementServiceMessage.EApplicationLanguage.eCsharp:
                            tw.CSharpTraceActivityGrid.Visibility = Visibility.Visible;
                            break;
                    }

                    tw.root = root;
                    tw._Parent = this._Parent;
                    tw.curLanguage = Language;
                    tw.Show();

                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }), null);
            }
        }

        /// <summary>
        /// Shows a message box and restores the arrow cursor; the window created by Trace_Click is
        /// not shown.
        /// </summary>
        void Cynotor.Config.Session.ApplicationLanguage.IGet.Failed(
            object SystemReference,
            object ClientReference,
            string Description)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                MessageBox.Show("Unable to get framework language.");
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }), null);
            }
        }

        /// <summary>
        /// For each activity entry whose applicationpart is 2, stores one on or off value under its
        /// activity number: ifmtracehistory decides when its GetKeyValue result is not negative,
        /// enable decides otherwise. Entries with other applicationpart values are ignored.
        /// </summary>
        private void ReadActivities(GuiNode activityNode, GuiNode localNode, InstanceTrace it)
        {
            foreach (GuiNode TraceApplicationpartNode in activityNode.SubNodes)
            {
                // 2 => ZENNETRA Framework
                if (TraceApplicationpartNode.SubNodes.GetKeyValue("applicationpart") == 2)
                {
                    //ZENNETRA Application(1) doesn't have activities
                    //v5.0.2.1, "ifmtracehistory" == "enable"
                    if (TraceApplicationpartNode.SubNodes.GetKeyValue("ifmtracehistory") >= 0)
                        it.SetActivityValue(
                            TraceApplicationpartNode.SubNodes.GetKeyValue("activity"),
                            TraceApplicationpartNode.SubNodes.GetKeyValue("ifmtracehistory") != 0);
                    else
                        it.SetActivityValue(
                            TraceApplicationpartNode.SubNodes.GetKeyValue("activity"),
                            TraceApplicationpartNode.SubNodes.GetKeyValue("enable") != 0);
                }
            }

            if (localNode != null)
            {
                it.GlobalTrace = (localNode.SubNodes.GetKeyValue("enable") != 0);
            }
        }

        /// <summary>
        /// Copies the selected nodes into the application clipboard through CopySelectedNodes.
        /// </summary>
        private void CopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    Clipboard.Clear();
                    CopySelectedNodes();
                }
            }
        }

        /// <summary>
        /// Pastes under the selected nodes, or into the top-level list when none is selected.
        /// </summary>
        private void PasteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    if (treeConfig.SelectedNodes.Count > 0)
                    {
                        PasteCopiedNodes();
                    }
                    else
                    {
                        PasteCopiedNodeToRoot();
                    }
                }
            }
        }

        private void OverwriteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    OverwriteCopiedNodes();
                }
            }
        }

        /// <summary>
        /// Top-level paste from the default menu, independent of the current selection.
        /// </summary>
        private void DefaultPasteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    PasteCopiedNodeToRoot();
                }
            }
        }

        /// <summary>
        /// Under every selected node, finds the nodes keyed applicationpart through
        /// TreeLogic.WalkToNodes and expands the path to each of them.
        /// </summary>
        private void DefaultExpandToTrace_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    foreach (GuiNode node in treeConfig.SelectedNodes)
                    {
                        foreach (GuiNode childNode in TreeLogic.WalkToNodes(node.SubNodes, "applicationpart"))
                        {
                            TreeLogic.WalkBackAndExpand(childNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On key release: F2 starts editing the text box that contains the focused element; Delete
        /// removes all selected nodes unless a text box editor has focus, then refocuses the tree
        /// and resets SelectedNodes to CurrentlySelectedNode alone. Items whose Header is not a
        /// GuiNode are ignored for Delete.
        /// </summary>
        private void TreeViewItem_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                if (e.Key == Key.F2)
                {
                    DoubleClickTextBox textBox = UIHelpers.VisualUpwardSearch<DoubleClickTextBox>(e.OriginalSource as DependencyObject);
                    if (textBox != null)
                    {
                        textBox.SelectTextBox();
                    }
                }

                GuiNode obj = ((TreeViewItem)sender).Header as GuiNode;

                if (obj != null)
                {
                    if (e.Key == Key.Delete)
                    {
                        DoubleClickTextBox textBox = UIHelpers.VisualUpwardSearch<DoubleClickTextBox>(e.OriginalSource as DependencyObject);
                        if (textBox == null || textBox.tbEdit.IsFocused == false)
                        {
                            foreach (GuiNode node in treeConfig.SelectedNodes)
                            {
                                DeleteSelected(node);
                            }
                            _Parent.CommitControl.UpdateCommitList();
                            this.treeConfig.Focus();
                            treeConfig.SelectedNodes.Clear();
                            treeConfig.SelectedNodes.Add(treeConfig.CurrentlySelectedNode);
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears and detaches the subtree first, then removes the node from its parent's SubNodes,
        /// or from DataSource.GuiWorkingConfig when it is top-level; the commit list is not updated
        /// here, callers do that after their loop.
        /// </summary>
        private void DeleteSelected(GuiNode node)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                cynotor.ng.logtrace.Trace("Delete: {0}\\{1}:{2}", node.FullCommitKeyPath, node.Key, node.Value);

                if (node.SubNodes != null)
                {
                    // SubNodes is set to null after clearing, so code walking the removed node
                    // afterwards sees no child list.
                    node.SubNodes.Clear();
                    node.SubNodes = null;
                }

                if (node.Parent != null)
                {
                    node.Parent.SubNodes.Remove(node);
                }
                else
                {
                    DataSource.GuiWorkingConfig.Remove(node);
                }
            }
        }

        /// <summary>
        /// Opens the top-level menu on right-button release when the options menu did not open and
        /// the last right-clicked text box, if any, is not in edit mode.
        /// </summary>
        private void treeConfig_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!OptionsContextMenu.IsOpen)
            {
                if (theSelectedTextBox == null)
                {
                    this.DefaultContextMenu.IsOpen = true;
                }
                else
                {
                    if (theSelectedTextBox.tbEdit.IsFocused == false)
                    {
                        this.DefaultContextMenu.IsOpen = true;
                    }

                }
            }


        }

        /// <summary>
        /// Timer callback for the node adders, with ClientReference holding the inserted node. With
        /// a recorded right-clicked item the node is searched below it and selected; without one,
        /// the last generated container of the whole tree gets its text selected, as happens for
        /// DefaultAddNodeMenuItem_Click after a right-click that hit no item.
        /// </summary>
        void Cynotor.Ng.TimersV2.ITimers.Expired(object SystemReference, object ClientReference)
        {
            GuiNode gC = ClientReference as GuiNode;

            //Dispatch to UI
            ExecuteOrInvoke((Action)(() =>
            {
                // Gets all the tree items in the tree
                if (CurrentlySelectedTreeViewItem != null)
                {
                    ExpandAndSelectItem(CurrentlySelectedTreeViewItem, gC);
                    CurrentlySelectedTreeViewItem = null;
                }
                else
                {
                    Collection<TreeViewItem> allTreeViewItems = GetAllItemContainers(treeConfig);
                    TreeViewItem child = allTreeViewItems[allTreeViewItems.Count - 1];
                    DoubleClickTextBox childBlock = UIHelpers.VisualUpwardSearch<DoubleClickTextBox>(child);
                    List<DoubleClickTextBox> childBlockList = UIHelpers.VisualDownwardSearch<DoubleClickTextBox>(child);
                    if (childBlockList != null && childBlockList.Count > 0)
                    {
                        childBlockList[0].SelectAllTextBox();
                    }
                    if (childBlock != null)
                    {
                        childBlock.SelectAllTextBox();
                    }
                }
            }));
        }

        /// <summary>
        /// Runs the action inline on the application's UI thread, or queues it there with
        /// BeginInvoke, in which case it completes after this call returns.
        /// </summary>
        private static void ExecuteOrInvoke(Action a)
        {
            //Dispatch to UI thread
            if (Application.Current.Dispatcher.CheckAccess())
            {
                a();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(a);
            }

        }

        /// <summary>
        /// Keyboard handling for the tree. Up and Down move a single selection through TreeLogic
        /// and replace any multi-selection; they are marked handled even when no item is found, so
        /// the TreeView's own arrow navigation never runs. Ctrl+C copies, Ctrl+V pastes unless a
        /// text editor has focus, Escape clears keyboard focus and returns it to the tree, and F2
        /// starts editing the first DoubleClickTextBox inside the item.
        /// </summary>
        private void treeConfig_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                switch (e.Key)
                {
                    case Key.Down:
                        {
                            TreeViewItem treeViewItem = UIHelpers.VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject);
                            if (treeViewItem != null)
                            {
                                TreeViewItem nextTreeViewItem = TreeLogic.GetNextTreeViewItem(treeViewItem, treeConfig);
                                treeViewItem.IsSelected = false;
                                nextTreeViewItem.IsSelected = true;
                                nextTreeViewItem.Focus();
                                treeConfig.SelectedNodes.Clear();
                                treeConfig.SelectedNodes.Add(nextTreeViewItem.Header as GuiNode);
                            }
                            e.Handled = true;
                            break;
                        }
                    case Key.Up:
                        {
                            TreeViewItem treeViewItem = UIHelpers.VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject);
                            if (treeViewItem != null)
                            {
                                TreeViewItem previousTreeViewItem = TreeLogic.GetPreviousTreeViewItem(treeViewItem, treeConfig);
                                treeViewItem.IsSelected = false;
                                previousTreeViewItem.IsSelected = true;
                                previousTreeViewItem.Focus();
                                treeConfig.SelectedNodes.Clear();
                                treeConfig.SelectedNodes.Add(previousTreeViewItem.Header as GuiNode);
                            }
                            e.Handled = true;
                            break;
                        }
                    case Key.Escape:
                        {
                            // The cast on the next line requires this handler to be attached to a
                            // MultiSelectTree.
                            System.Windows.Input.Keyboard.ClearFocus();
                            ((MultiSelectTree)sender).Focus();
                            e.Handled = true;
                            break;
                        }
                    case Key.C:
                        {
                            // Ctrl+C is not marked handled, so the key keeps travelling after the
                            // copy.
                            if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) > 0)
                            {
                                CopySelectedNodes();
                            }
                            break;
                        }
                    case Key.V:
                        {
                            DoubleClickTextBox textBox = UIHelpers.VisualUpwardSearch<DoubleClickTextBox>(e.OriginalSource as DependencyObject);
                            // Inside an active text editor Ctrl+V is left alone so the editor
                            // performs its own paste.
                            if ((textBox == null || textBox.tbEdit.IsFocused == false) &&
                                (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) > 0)
                            {
                                if (treeConfig.SelectedNodes.Count > 0)
                                {
                                    PasteCopiedNodes();
                                }
                                else
                                {
                                    PasteCopiedNodeToRoot();
                                }
                            }
                            break;
                        }
                    case Key.F2:
                        {
                            // Get the TreeviewItem
                            TreeViewItem treeDataGridItem = UIHelpers.VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject);
                            // F2 outside any item does nothing.
                            if (treeDataGridItem == null)
                                break;

                            // Get the first textbox capabel to text edit of the "treeDataGridItem"
                            object getFirstTextBox = GetChildDependencyObjectFromVisualTree(treeDataGridItem, typeof(DoubleClickTextBox));
                            if (getFirstTextBox == null)
                                break;

                            // Cast the object to the DoubleClickTextBox
                            DoubleClickTextBox textBox = (DoubleClickTextBox)getFirstTextBox;

                            // If object is valid, set the focus to edit and select all the text in the Textbox
                            textBox.SelectTextBox();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Tab without Shift moves from the name field to the value field; F2 reopens editing in
        /// the name field.
        /// </summary>
        private void FieldName_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            if (sender is DoubleClickTextBox)
            {
                DoubleClickTextBox field = (DoubleClickTextBox)sender;
                switch (e.Key)
                {
                    case Key.Tab:
                        {
                            if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                            {
                                TabFocusFields(field, "FieldName", "FieldValue", e);
                            }
                            break;
                        }
                    case Key.F2:
                        {
                            field.SelectTextBox();
                            e.Handled = true;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Shift+Tab moves back from the value field to the name field; F2 reopens editing in the
        /// value field.
        /// </summary>
        private void FieldValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is DoubleClickTextBox)
            {
                DoubleClickTextBox field = (DoubleClickTextBox)sender;
                switch (e.Key)
                {
                    case Key.Tab:
                        {
                            if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Shift) > 0)
                            {
                                TabFocusFields(field, "FieldValue", "FieldName", e);
                            }
                            break;
                        }
                    case Key.F2:
                        {
                            field.SelectTextBox();
                            e.Handled = true;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Depth-first search returning the first visual descendant of the given type: each child
        /// is tested, then searched recursively before the next sibling. Example: if child 0 is a
        /// container holding a match and child 1 is itself a match, the match inside child 0 is
        /// returned. Returns null when none exists.
        /// </summary>
        private DependencyObject GetChildDependencyObjectFromVisualTree(DependencyObject startObject, Type type)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(startObject); i++)
            {
                if (type.IsInstanceOfType(VisualTreeHelper.GetChild(startObject, i)))
                {
                    return VisualTreeHelper.GetChild(startObject, i);
                }

                DependencyObject child = GetChildDependencyObjectFromVisualTree(VisualTreeHelper.GetChild(startObject, i), type);

                if (type.IsInstanceOfType(child))
                {
                    return child;
                }
            }
            return null;
        }

        #region Filter funcions start

        /// <summary>
        /// Switches LayoutRoot between FilterGridState and ViewState.
        /// </summary>
        public void ShowFilterGrid(bool show)
        {
            // Show the filter grid
            if (show == true)
                VisualStateManager.GoToElementState(LayoutRoot, "FilterGridState", true);
            else
                VisualStateManager.GoToElementState(LayoutRoot, "ViewState", true);
        }

        /// <summary>
        /// sender must be a FilterControl whose FilteredItemsList has a selected GuiNode; the
        /// control is hidden, the node's ancestors are expanded through
        /// TreeLogic.WalkBackAndExpand, and the node itself is selected and expanded.
        /// </summary>
        public void FindAndSelectNode(object sender)
        {
            (sender as FilterControl).Visibility = Visibility.Hidden;
            GuiNode FilteredKey = (GuiNode)(sender as FilterControl).FilteredItemsList.SelectedItem;
            TreeLogic.WalkBackAndExpand(FilteredKey);
            FilteredKey.IsSelected = true;
            FilteredKey.IsExpanded = true;
        }
        #endregion

        /// <summary>
        /// Replaces the application clipboard with clones of every selected node and clears the
        /// system clipboard. The paste methods refuse to run while the system clipboard holds text,
        /// so copying text elsewhere after a node copy disables node paste until the next node
        /// copy.
        /// </summary>
        private void CopySelectedNodes()
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                // Make a deep copy of the nodes
                NgConfigClipboard.Instance.Nodes.Clear();
                System.Windows.Clipboard.Clear();

                foreach (GuiNode node in treeConfig.SelectedNodes)
                {
                        GuiNode selectedNode = new GuiNode();
                        selectedNode.Clone(node);
                        NgConfigClipboard.Instance.Nodes.Add(selectedNode);
                    }
            }
        }

                //Paste to the selected node
                private void PasteCopiedNodes()
                {
                    using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                    {
                        // Nothing is pasted when the system clipboard holds text or the
                        // application clipboard is empty.
                        if (Clipboard.ContainsText() || NgConfigClipboard.Instance.Nodes.Count <= 0)
                        {
                            return;
                        }

                        // Prompt state: reset to Ignore before each clipboard node unless the
                        // previous call left YesToAll or NoToAll, which then carries on to every
                        // later node and every later selected node. Example: three clipboard
                        // nodes, and InsertNodeAndSubnodes leaves YesToAll after the first; the
                        // second and third are then passed YesToAll without a reset.
                        bool UseCurOverwriteState = false;
                        Windows.PasteOverwriteMessageWindowResult CurOverwriteState =
                            Windows.PasteOverwriteMessageWindowResult.Ignore;

                        // Each clipboard node is inserted with its subnodes under every selected
                        // node.
                        foreach (GuiNode selectedNode in treeConfig.SelectedNodes)
                        {
                            cynotor.ng.logtrace.Trace("Paste: {0}:{1} -> {2}\\{3}",
                                      selectedNode.Key,
                                      selectedNode.Value,
                                      selectedNode.FullCommitKeyPath,
                                      selectedNode.Key);

                            foreach (GuiNode node in NgConfigClipboard.Instance.Nodes)
                            {
                                if (!UseCurOverwriteState)
                                {
                                    CurOverwriteState = Windows.PasteOverwriteMessageWindowResult.Ignore;
                                }
                                selectedNode.InsertNodeAndSubnodes(node, true, ref CurOverwriteState);

                                UseCurOverwriteState = (CurOverwriteState == Windows.PasteOverwriteMessageWindowResult.YesToAll ||
                                                        CurOverwriteState == Windows.PasteOverwriteMessageWindowResult.NoToAll);
                            }
                        }

                        _Parent.CommitControl.UpdateCommitList();
                    }
                }

                /// <summary>
                /// Same prompt-state handling as PasteCopiedNodes, but each clipboard node goes
                /// into the top-level GuiNodeList through InsertNode; the trace line logs only the
                /// first clipboard node.
                /// </summary>
                private void PasteCopiedNodeToRoot()
                {
                    using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                    {
                        //Paste to root
                        if (Clipboard.ContainsText() || NgConfigClipboard.Instance.Nodes.Count <= 0)
                        {
                            return;
                        }

                        cynotor.ng.logtrace.Trace("Paste: {0}:{1}",
                                  NgConfigClipboard.Instance.Nodes[0].Key,
                                  NgConfigClipboard.Instance.Nodes[0].Value);

                        bool UseCurOverwriteState = false;
                        Windows.PasteOverwriteMessageWindowResult CurOverwriteState =
                            Windows.PasteOverwriteMessageWindowResult.Ignore;

                        foreach (GuiNode node in NgConfigClipboard.Instance.Nodes)
                        {
                            if (!UseCurOverwriteState)
                            {
                                CurOverwriteState = Windows.PasteOverwriteMessageWindowResult.Ignore;
                            }
                            ((GuiNodeList)(treeConfig.ItemsSource)).InsertNode(node, this, ref CurOverwriteState);

                            UseCurOverwriteState = (CurOverwriteState == Windows.PasteOverwriteMessageWindowResult.YesToAll ||
                                                    CurOverwriteState == Windows.PasteOverwriteMessageWindowResult.NoToAll);
                        }

                        _Parent.CommitControl.UpdateCommitList();
                    }
                }
        
        /// <summary>
        /// Applies every clipboard node to every selected node with OverwriteNodeAndSubnodes; no
        /// prompt state is passed, and the same clipboard guard as paste applies.
        /// </summary>
        private void OverwriteCopiedNodes()
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                //Paste to the selected node
                if (Clipboard.ContainsText() || NgConfigClipboard.Instance.Nodes.Count <= 0)
                {
                    return;
                }

                foreach (GuiNode selectedNode in treeConfig.SelectedNodes)
                {
                    cynotor.ng.logtrace.Trace("Paste: {0}:{1} -> {2}\\{3}",
                              selectedNode.Key,
                              selectedNode.Value,
                              selectedNode.FullCommitKeyPath,
                              selectedNode.Key);

                    foreach (GuiNode node in NgConfigClipboard.Instance.Nodes)
                    {
                        selectedNode.OverwriteNodeAndSubnodes(node);
                    }
                }

                _Parent.CommitControl.UpdateCommitList();
            }
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Set the focus to the tree, so the Cursor buttons work as intended
            this.treeConfig.Focus();
        }
    }
}
