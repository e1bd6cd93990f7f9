/*
 * Shows the machine list, filtered by quick-search text, checked tag values and active labels, and
 * starts remote actions on the machines picked in the server or bookmark tab. Those actions are
 * remote desktop, drive mapping, shells, ping, file info, file copy and configuration views. The
 * constructor loads options and machines and then calls InitializeZENNETRA, which builds the GUI
 * helper, menus, URL handlers, timers and the hotkey. The Loaded handler then merges the
 * configuration machine list into MachineFolder and subscribes for later additions. Most action
 * handlers take the shared synchronization lock, collect names from the active tab, hand them to a
 * ZENNETRASession, and then save search history and options. Sessions report back through the
 * IIFMSession callbacks, and Closing cancels busy sessions and waits for them before saving and
 * shutting down.
 */
using EventLogGuardModule;
using ZENNETRA.CommonCodeBase;
using ZENNETRA.Data;
using ZENNETRA.RPC;
using netoaster;
using Cynotor.Ng.Config.Gui.Windows;
using Cynotor.Ng.LogTrace;
using CSBase;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using System.Xml.Linq;
using Cynotor.Config.Machines;

namespace ZENNETRA
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow, ZENNETRA.Data.IThreadsThatAreBusy, IIFMSession, IMachineList, IPingWindow, IIFMRemotableObserver
    {
        /// <summary>
        /// Tag name chosen in check_Click; passed to every UpdateTagList call so the tag column
        /// keeps that tag in focus while the search text changes.
        /// </summary>
        private string CurrentlySelectedTag = String.Empty;
        /// <summary>
        /// Search text currently applied to the lists. It is set from typed text, a picked history
        /// entry, the -zennetra start string or UpdateServerlist, and it is also what
        /// ScrollTimer_Elapsed highlights in the server list.
        /// </summary>
        private string _CustomTag = String.Empty;
 #region NotifyWindow events
        /// <summary>
        /// Global hotkey registered in InitializeZENNETRA as Ctrl+Alt+I (not in RDP-hyperlink
        /// mode); its KeyPressed handler restores the window and focuses the search box.
        /// </summary>
        readonly KeyboardHook openMainWindow = new KeyboardHook();
        /// <summary>
        /// Type-ahead reset timer for PropertyList: PropertyList_PreviewKeyDown restarts it at 1000
        /// ms, and its Elapsed handler empties RecentlyTypedTagValue, so keys typed more than a
        /// second apart start a new search prefix.
        /// </summary>
        readonly System.Timers.Timer tmr = new System.Timers.Timer();
        /// <summary>
        /// Drives highlighting of the search text in ServerList. Search changes restart it at 1 ms
        /// and scrolling restarts it at 200 ms; ScrollTimer_Elapsed stops it at once, so each start
        /// yields one highlight pass.
        /// </summary>
        readonly System.Timers.Timer ScrollTimer = new System.Timers.Timer();
        /// <summary>
        /// Popup shown by the net-use button, one entry per saved path label; built by
        /// InitializeNetUseContextMenu and rebuilt by UpdateNetUseContextMenu, and every entry
        /// routes to NetUseMenuItem_Click.
        /// </summary>
        public ContextMenu NetUseContextMenu = new ContextMenu();
        /// <summary>
        /// Filled in InitializeZENNETRA with six entries whose handlers call StartNGConfig with
        /// FetchAll set and codes 1 to 6, which OpenConfigurationForSelectedMachines turns into
        /// whole-environment configuration views.
        /// </summary>
        public ContextMenu ConfigurationSettingsButtonContextMenu = new ContextMenu();

        /// <summary>
        /// Posts StartPing to the application dispatcher with BeginInvoke, so the ping window is
        /// created and updated on the UI thread whichever thread calls this; it returns without
        /// waiting for the ping to start.
        /// </summary>
        public void NotifyPing(string sMachine)
        {
            Application.Current.Dispatcher.BeginInvoke(new PingDelegate(StartPing), sMachine);
        }
        /// <summary>
        /// Order matters here: options first, because LoadMachines takes its XML path and network
        /// flag from GUIOptions; then InitializeComponent, because the storyboards and named
        /// elements exist only afterwards; InitializeZENNETRA last.
        /// </summary>
        public MainWindow() : base()
        {
            // The whole construction runs under the shared synchronization lock, so no other code
            // that takes the same lock can touch options or machine data while they are half
            // loaded.
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    // The process-wide unhandled-exception handler is attached before anything
                    // else runs, so a crash during option or machine loading already reaches
                    // MyHandler.
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(MyHandler);

                    ZENNETRAOptions.InitializeSettings(this);
                    MachineFolder.LoadMachines(ZENNETRAOptions.GUIOptions.LocalXMLPath, ZENNETRAOptions.GUIOptions.UseNetworkXML);

                    InitializeComponent();
                    // Storyboards are cached in fields for StopMenuAnimations and the settings
                    // handlers. FindResource throws when a key is missing, while the as cast
                    // leaves the field null if the resource exists but is not a Storyboard.
                    FileInfoOpenOptions = this.FindResource("FileInfoOpenOptions") as Storyboard;
                    FileInfoCloseOptions = this.FindResource("FileInfoCloseOptions") as Storyboard;
                    RemoteDesktopOpenOptions = this.FindResource("RDPOpenOptions") as Storyboard;
                    RemoteDesktopCloseOptions = this.FindResource("RDPCloseOptions") as Storyboard;
                    NetUseOpenOptions = this.FindResource("NetUseOpenOptions") as Storyboard;
                    NetUseCloseOptions = this.FindResource("NetUseCloseOptions") as Storyboard;
                    FileManagerOpenOptions = this.FindResource("FileCopyOpenOptions") as Storyboard;
                    FileManagerCloseOptions = this.FindResource("FileCopyCloseOptions") as Storyboard;
                    ZENNETRAOptionsOpenOptions = this.FindResource("ZENNETRAOptionsOpenOptions") as Storyboard;
                    ZENNETRAOptionsCloseOptions = this.FindResource("ZENNETRAOptionsCloseOptions") as Storyboard;
                    cynotor.ng.logtrace.Trace("Load machines done");

                    // InitializeZENNETRA needs both the loaded machines and the named XAML elements, so
                    // it comes last.
                    InitializeZENNETRA();
                }
            }
        }
        /// <summary>
        /// Writes a short crash report (message, blank line, stack trace) to a shared folder, but
        /// only when two checks both pass: some address of this host begins with one of the listed
        /// prefixes, and the user's domain is one of the two listed names. Otherwise nothing is
        /// written.
        /// </summary>
        private static void MyHandler(object sender, UnhandledExceptionEventArgs args)
        {          
            // Resolves every address of the local host name; the loop below only raises a flag, so
            // a single matching address is enough to enable the report.
            var ipEntry = System.Net.Dns.GetHostAddresses(Dns.GetHostName());
            bool START_EXCEPTIONREPORT = false;
            // The match is on the address text, so each prefix also accepts any longer octet that
            // begins with the same digits.
            foreach (var ip in ipEntry.Where(ip => ip.ToString().StartsWith("10.101.3") || ip.ToString().StartsWith("10.101.10") || ip.ToString().StartsWith("10.101.41")))
            {
                START_EXCEPTIONREPORT = true;
            }

            // Both conditions are required; a host with a matching address but another domain, or
            // the reverse, writes nothing.
            if ((System.Environment.UserDomainName == "CYNOTOR" || System.Environment.UserDomainName == "CYVETO") && START_EXCEPTIONREPORT == true)
            {
                // The timestamp uses the yyyy-MM-dd-HH-mm-ss pattern, so report names sort in time
                // order, and the machine name keeps reports from different hosts apart within the
                // same second.
                String filename = $@"\\fileserver.example\USR\Traces\ZENNETRA\{ DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss")}-{ Environment.MachineName }-ifmcrashreport.txt";

                try
                {
                    // The cast and the file writing sit inside the try, so a non-Exception object
                    // or an unreachable share ends in the empty catch instead of raising a second
                    // exception from the handler.
                    Exception ex = (Exception)args.ExceptionObject;
                    StreamWriter sw = File.CreateText(filename);
                    sw.WriteLine(ex.Message);
                    sw.WriteLine();
                    sw.WriteLine(ex.StackTrace);
                    sw.Flush();
                    sw.Close();
                }
                catch (Exception e)
                {
                    //do nothing; just try to write info somewhere
                }
            }
        }
        /// <summary>
        /// Runs after the constructor, so MainWindowGUI and the named elements already exist. It
        /// hooks pasting, focuses the search text box, and merges the configuration machine list
        /// into MachineFolder. It then subscribes for machine additions and applies the -zennetra
        /// and -ping start arguments.
        /// </summary>
        private void ZENNETRA_Loaded(object sender, RoutedEventArgs e)
        {            
            // Lets OnPaste turn pasted text into a machine name before the combo box receives it.
            DataObject.AddPastingHandler(QuickTagText, OnPaste);

            // PART_EditableTextBox is the inner TextBox of an editable ComboBox and exists only
            // once the template has been applied, which is why it is fetched in Loaded. The as
            // cast leaves null if it is absent; StoreCustomTag checks for that.
            QuickTagTextBox = QuickTagText.Template.FindName("PART_EditableTextBox", QuickTagText) as TextBox;
            if (null != QuickTagTextBox)
            {
                QuickTagTextBox.Focus();
                // Puts the caret after any restored text, so the user's typing appends to it.
                QuickTagTextBox.SelectionStart = QuickTagTextBox.Text.Length;
            }
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    // Merge loop: each configuration machine is matched to a MachineFolder entry
                    // by case-insensitive name. SingleOrDefault throws if two folder entries
                    // differ only by letter case, because both match.
                    for (int i = 0; i < vsnconfig.config.machinelist.Count; i++)
                    {
                        Cynotor.Config.Machines.Machine machine1 = vsnconfig.config.machinelist.GetAt(i);
                        MachineFolder.Machine fm1 = MachineFolder.Instance.Machines
                                                            .SingleOrDefault(x => string.Compare(x.Name, machine1.Name, true) == 0);
                        if (fm1 == null)
                        {
                            // Machines known only to the configuration list get their name as
                            // address and a Function=CynotorMachine tag so they can be found by
                            // tag.
                            fm1 = new ZENNETRA.Data.MachineFolder.Machine()
                            {
                                Name = machine1.Name,
                                Address = machine1.Name,
                                ManagementService = machine1.ManagementService
                            };
                            fm1.Name = machine1.Name;
                            fm1.Address = machine1.Name;
                            fm1.ManagementService = machine1.ManagementService;
                            ZENNETRA.Data.MachineFolder.Tag t = new MachineFolder.Tag();
                            t.Key = "Function";
                            t.Value = "CynotorMachine";
                            fm1.Tags.Add(t);
                            MachineFolder.Instance.Machines.Add(fm1);
                        }
                        else
                        {
                            // A machine already known from the XML keeps its address and tags;
                            // only the management service is taken from the configuration list.
                            fm1.ManagementService = machine1.ManagementService;
                        }
                    }

                    // Subscribing after the merge means IMachineList.Added only sees machines
                    // added later; ZENNETRA_Closing unsubscribes under the same lock.
                    vsnconfig.config.machinelist.Subscribe(this);
                }
            }

            // ConfigMainWindowInstance_Closing records the configuration window's size and
            // position, which OpenConfigurationForSelectedMachines reads back when that window is
            // shown again from a hidden or collapsed state.
            ConfigMainWindow.Instance.Closing += ConfigMainWindowInstance_Closing;

            // An -zennetra session string preloads the quick search and refreshes servers, properties
            // and tags in the same order as typing would.
            if (ZENNETRAOptions.ZENNETRASessionInfo != "")
            {
                QuickTagText.Text = ZENNETRAOptions.ZENNETRASessionInfo;
                this._CustomTag = ZENNETRAOptions.ZENNETRASessionInfo;
                this.MainWindowGUI.UpdateServerList(this._CustomTag, this.GetActivatedLabelSelection());
                // TagList may have no selection at startup; casting null yields null, and that
                // null is what UpdatePropertyList receives.
                this.MainWindowGUI.UpdatePropertyList((TagValuesFolder.TagValuesByTag)TagList.SelectedItem, this._CustomTag);
                this.MainWindowGUI.UpdateTagList(CurrentlySelectedTag, this._CustomTag);
            }

            // Runs on every load, with or without a session string, so the label strip reflects
            // the loaded machines.
            this.MainWindowGUI.UpdateLabelList();
            // If -ping was given, then start with that machine
            if (!String.IsNullOrEmpty(ZENNETRAOptions.PingSessionInfo))
            {
                // StartPing with a name adds that machine only if MachineFolder holds an entry of
                // exactly that name; otherwise it logs and returns.
                StartPing(ZENNETRAOptions.PingSessionInfo);
            }
        }
 #endregion
#region General window events
        /// <summary>
        /// Gives each FileManager window an ID. StartFileManager post-increments it, so the first
        /// window gets 0 and the second 1; InitializeZENNETRA resets it to zero.
        /// </summary>
        private int FileCopyWindowCount = 0;
        /// <summary>
        /// Closing never sets e.Cancel, so the window always closes. The steps run in a fixed
        /// order: stop machine-list notifications, close owned windows, and cancel unfinished
        /// sessions. Then it starts unmapping mapped drives, waits modally until busy threads
        /// drain, saves options and shuts down.
        /// </summary>
        private void ZENNETRA_Closing(object sender, CancelEventArgs e)
        {
#region disconnect from machinelist notificaton
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    vsnconfig.config.machinelist.Unsubscribe(this);
                }
            }
#endregion
#region close all child windows
            // Closes every window whose Owner is this one, such as the ping, file info and file
            // manager windows created by the Start methods.
            foreach (Window child in this.OwnedWindows)
            {
                child.Close();
            }
#endregion
#region Cancel all threads
            // Only sessions not yet finished are cancelled, each under the shared lock, so a
            // session's own locked code does not run at the same moment.
            foreach (Cynotor.Ng.Zennetra.Session.Session s in ThreadsThatAreBusy.BusyThreads)
            {
                if (!s.finished)
                {
                    lock (cynotor.ng.synchronization)
                    {
                        s.Cancel();
                    }
                }
            }
#endregion
#region remove mapped drives in case of netuse ngconfig and filemanager
            // Drives mapped by earlier net-use sessions are collected in OpenendNetuseList; a
            // separate UnmapDrive session removes them, and its completion arrives in
            // IIFMSession_Done under the "UnmapDrive" name.
            if (ThreadsThatAreBusy.OpenendNetuseList.Count > 0)
            {
                ZENNETRASession NetUseSession = new ZENNETRASession("UnmapDrive", this);
                NetUseSession.StartUnmapDrive(ThreadsThatAreBusy.OpenendNetuseList);
            }
#endregion
            // PollForEmpty registers this window for the Empty callback, which closes ww.
            // ShowDialog blocks this handler until then, so options are saved only after the busy
            // threads have finished.
            if (!ThreadsThatAreBusy.IsReady())
            {
                ThreadsThatAreBusy.PollForEmpty(this);
                ww = new WaitingWindow();
                ww.Owner = this;
                ww.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ww.SetMessageText("Please wait untill all threads have finished...");
                ww.ShowDialog();
            }
            lock (cynotor.ng.synchronization)
            {
                // Options are saved last so the stored history and settings reflect the state
                // after all sessions ended.
                StoreOptions();
            }
            // Ends the whole application, not just this window, so hidden or unowned windows do
            // not keep the process alive.
            Application.Current.Shutdown();
        }
        /// <summary>
        /// Hooked in UpdateIcon. Minimizing moves the window to the tray only when
        /// MinimizeToSystemTray converts to true; Convert.ToBoolean accepts "True"/"False" in any
        /// case, treats null as false and throws on other text. Returning to Normal always shows
        /// the taskbar entry again; Maximized changes nothing.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            switch (WindowState)
            {
                case WindowState.Minimized:
                    if (Convert.ToBoolean(ZENNETRAOptions.GUIOptions.MinimizeToSystemTray))
                    {
                        this.ShowInTaskbar = false;
                        this._MyNotifyIcon.Visible = true;
                    }
                    break;
                case WindowState.Normal:
                    this._MyNotifyIcon.Visible = false;
                    this.ShowInTaskbar = true;
                    break;
            }
        }
        /// <summary>
        /// Setup order matters: MainWindowGUI must exist before the first UpdateServerList call,
        /// and the options controls are initialized only after the options and XAML elements are
        /// available.
        /// </summary>
        private void InitializeZENNETRA()
        {
            using (CLogTrace.FunctionEntry())
            {
                ZENNETRARemotableCache.Attach(this);
                this._TestWindow = new TestWindow();

                // Both commands are static, so their InputGestures collections are shared by the
                // class; Ctrl+Alt+T runs ShowTestWindowCommandExecuted and F2 runs
                // SwitchLayoutCommandExecuted.
                ShowTestWindowCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control | ModifierKeys.Alt));
                SwitchLayout.InputGestures.Add(new KeyGesture(Key.F2));

                // Layout 1 is the starting layout; StoreOptions and SwitchGUI use ActiveLayout to
                // decide which set of stored column widths to read or write.
                this.ActiveLayout = 1;

                try
                {
                    // Widths are stored as text and parsed with the current culture, which is why
                    // the catch logs the culture name. A null value converts to 0 without an
                    // exception. On FormatException the fixed star weights 309:333:303 are used,
                    // giving about 33%, 35% and 32% of the width.
                    TagColumn.Width = new GridLength(Convert.ToDouble(ZENNETRAOptions.GUIOptions.TagColumnWidth), GridUnitType.Star);
                    TagValueColumn.Width = new GridLength(Convert.ToDouble(ZENNETRAOptions.GUIOptions.TagValueColumnWidth), GridUnitType.Star);
                    ServerColumn.Width = new GridLength(Convert.ToDouble(ZENNETRAOptions.GUIOptions.ServerColumnWidth), GridUnitType.Star);
                }
                catch (FormatException e)
                {
                    CLogTrace.Instance.Trace(e.Message);
                    CLogTrace.Instance.Trace("Format exception");
                    CLogTrace.Instance.Trace("ZENNETRAOptions.GUIOptions.TagColumnWidth: {0}", ZENNETRAOptions.GUIOptions.TagColumnWidth);
                    CLogTrace.Instance.Trace("ZENNETRAOptions.GUIOptions.TagValueColumnWidth: {0}", ZENNETRAOptions.GUIOptions.TagValueColumnWidth);
                    CLogTrace.Instance.Trace("ZENNETRAOptions.GUIOptions.ServerColumnWidth: {0}", ZENNETRAOptions.GUIOptions.ServerColumnWidth);
                    CLogTrace.Instance.Trace("CurrentCulture is {0}.", CultureInfo.CurrentCulture.Name);

                    TagColumn.Width = new GridLength(309, GridUnitType.Star);
                    TagValueColumn.Width = new GridLength(333, GridUnitType.Star);
                    ServerColumn.Width = new GridLength(303, GridUnitType.Star);
                }
                // Restores this window's saved position and size once the columns are set.
                cynotor.ng.gui.windowPosition.LoadWindowSettingsWpf(this.ZENNETRA);

                // Every UpdateServerList, UpdatePropertyList, UpdateTagList and UpdateLabelList
                // call in this class goes through this helper, so none may run before this line.
                this.MainWindowGUI = new GUI(this);

                SetMenuScrollable();

                // The lists stay bound to these shared collections; later refreshes go through the
                // GUI helper rather than replacing ItemsSource.
                ServerList.ItemsSource = SelectedTagsByMachine.Instance;
                TagList.ItemsSource = TagValuesFolder.AllTagValues;
                // The bookmark list's view source lives in the bookmarks tab resources and is
                // pointed at the persisted bookmark collection, the same collection
                // AddRemoveBookmarkMenuItem_Click removes from.
                this.BookmarksViewSource = (CollectionViewSource)this.tab_bookmarks.FindResource("BookmarkCollection");
                this.BookmarksViewSource.Source = ZENNETRAOptions.GUIOptions.Bookmarks;

                this.MainWindowGUI.UpdateServerList(_CustomTag, this.GetActivatedLabelSelection());
                PropertyList.DataContext = "";
                // ScrollChanged is raised by the ListBox's inner ScrollViewer and bubbles up, so
                // AddHandler on ServerList receives it without reaching into the template.
                ServerList.AddHandler(ScrollViewer.ScrollChangedEvent, 
                        new ScrollChangedEventHandler(listBox_ScrollChanged));
                // Seeds the 50 ms throttle in listBox_ScrollChanged, so the first scroll event
                // after start is accepted.
                LastScrollTime = DateTime.Now;
                UpdateServerListStatus();

                this.MainWindowGUI.UpdateLabelList();
                this.UpdateLabelSelection();

                // The view model becomes the window's DataContext; AppTitle carries the version
                // text, and TabControl_ServerLists_SelectionChanged keeps its SelectedTab in step
                // with the active tab.
                _vm = new ViewModel();
                this.DataContext = _vm;
                _vm.AppTitle = String.Format("ZENNETRA (Intelligent Flexible Multitool version {0})", 
                                             cynotor.ng.ApplicationVersion);

                // Registers rdp:, zennetra: and ping: URL handlers for the current user only, pointing
                // at this executable with -rdp:, -zennetra: and -ping: arguments; this is rewritten on
                // every start.
                RegistryKey Protocol_RDP = Registry.CurrentUser.CreateSubKey(@"Software\Classes\rdp");
                // The empty-named value is the key's default value (the description), and an empty
                // "URL Protocol" value marks the key as a URL scheme for Windows. The command's %1
                // receives the whole clicked URL in quotes.
                Protocol_RDP.SetValue("", "URL:RDP Protocol");
                Protocol_RDP.SetValue("URL Protocol", "");
                RegistryKey URL_COMMAND_RDP = Registry.CurrentUser.CreateSubKey(@"Software\Classes\rdp\Shell\open\command");
                // A clicked rdp: link starts this executable again with the full URL after the
                // -rdp: prefix; the other two schemes follow the same pattern.
                URL_COMMAND_RDP.SetValue("", Assembly.GetEntryAssembly().Location + " -rdp:\"%1\"");

                RegistryKey Protocol_ZENNETRA = Registry.CurrentUser.CreateSubKey(@"Software\Classes\zennetra");
                Protocol_ZENNETRA.SetValue("", "URL:ZENNETRA Protocol");
                Protocol_ZENNETRA.SetValue("URL Protocol", "");
                RegistryKey URL_COMMAND_ZENNETRA = Registry.CurrentUser.CreateSubKey(@"Software\Classes\zennetra\Shell\open\command");
                URL_COMMAND_ZENNETRA.SetValue("", Assembly.GetEntryAssembly().Location + " -zennetra:\"%1\"");

                RegistryKey Protocol_Ping = Registry.CurrentUser.CreateSubKey(@"Software\Classes\ping");
                Protocol_Ping.SetValue("", "URL:Ping Protocol");
                Protocol_Ping.SetValue("URL Protocol", "");
                RegistryKey URL_COMMAND_Ping = Registry.CurrentUser.CreateSubKey(@"Software\Classes\ping\Shell\open\command");
                URL_COMMAND_Ping.SetValue("", Assembly.GetEntryAssembly().Location + " -ping:\"%1\"");
                
                // Each options control fills itself from the loaded options; this must come before
                // StoreOptions runs, since StoreOptions reads back their fields.
                this.NetUseOptionsControl.InitControl();
                this.ZENNETRAOptionsControl.InitControl();
                this.RDPOptionsControl.InitControl();
                this.FileInfoOptionsControl.InitControl();
                this.FileCopyOptionsControl.InitControl();
                // Creates the tray icon and hooks StateChanged; Window_StateChanged depends on the
                // icon existing.
                this.UpdateIcon();
                this.FileCopyWindowCount = 0;

                // Both timers raise Elapsed on thread-pool threads, so their handlers marshal
                // their work to the UI thread through App.ExecuteOrInvoke.
                this.tmr.Elapsed += new System.Timers.ElapsedEventHandler(tmr_Elapsed);
                this.ScrollTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.ScrollTimer_Elapsed);
#region QuickTag action
                // StoreOptions writes the combo items into the history in reverse order, and
                // inserting each one at index 0 here reverses them again. For example, combo [a,
                // b, c] is saved as [c, b, a] and restored as [a, b, c].
                foreach (string quicktagitem in ZENNETRAOptions.GUIOptions.QuickTagHistory)
                {
                    this.QuickTagText.Items.Insert(0, quicktagitem);
                }
#endregion
#region RDP Action
                //if we have been started from a RDP hyperlink we want to start the RDP session right away without showing the gui  
                if (ZENNETRAOptions.RDPSessionInfo != "")
                {
                    CLogTrace.Instance.Trace("Started by RDP hyperlink do not show window and start required RDP session");
                    this.Visibility = System.Windows.Visibility.Hidden;
                    ZENNETRASession _ZENNETRASession = new ZENNETRASession("RDP", this);
                    _ZENNETRASession.StartRDP(ZENNETRAOptions.RDPSessionInfo, ZENNETRAOptions.GUIOptions.SelectedScreenIndex);
                }
#endregion
#region Populate Connect Link Menu Items
                // The click handlers pass codes 1 (live, all), 2 (test, all) and 3 to 6 (live
                // applications, global, machines, tooling) to StartNGConfig, in the same order as
                // the entries appear here.
                MenuItem CTMItemLive = new MenuItem();
                CTMItemLive.Header = "Live Environment (All)";
                CTMItemLive.Click += ConfigurationSettingsMenuItemLive_Click;
                ConfigurationSettingsButtonContextMenu.Items.Add(CTMItemLive);
                MenuItem CTMItemTest = new MenuItem();
                CTMItemTest.Header = "Test Environment (All)";
                CTMItemTest.Click += ConfigurationSettingsMenuItemTest_Click;
                ConfigurationSettingsButtonContextMenu.Items.Add(CTMItemTest);                
                MenuItem CTMItemLiveApplications = new MenuItem();
                CTMItemLiveApplications.Header = "Live Environment (Applications)";
                CTMItemLiveApplications.Click += ConfigurationSettingsMenuItemLiveApplications_Click;
                ConfigurationSettingsButtonContextMenu.Items.Add(CTMItemLiveApplications);
                MenuItem CTMItemLiveGlobal = new MenuItem();
                CTMItemLiveGlobal.Header = "Live Environment (Global)";
                CTMItemLiveGlobal.Click += ConfigurationSettingsMenuItemLiveGlobal_Click;
                ConfigurationSettingsButtonContextMenu.Items.Add(CTMItemLiveGlobal);
                MenuItem CTMItemLiveMachines = new MenuItem();
                CTMItemLiveMachines.Header = "Live Environment (Machines)";
                CTMItemLiveMachines.Click += ConfigurationSettingsMenuItemLiveMachines_Click;
                ConfigurationSettingsButtonContextMenu.Items.Add(CTMItemLiveMachines);
                MenuItem CTMItemLiveTooling = new MenuItem();
                CTMItemLiveTooling.Header = "Live Environment (Tooling)";
                CTMItemLiveTooling.Click += ConfigurationSettingsMenuItemLiveTooling_Click;
                ConfigurationSettingsButtonContextMenu.Items.Add(CTMItemLiveTooling);
                Configuration.ContextMenu = ConfigurationSettingsButtonContextMenu;
#endregion
#region NetUse action
                // A ContextMenu lies outside the window's visual tree and does not inherit its
                // DataContext, so the view model is set on the menu explicitly for its bindings.
                ContextMenu machineListContextMenu =
                    (ContextMenu)this.TabControl_ServerLists.TryFindResource("MachineListContextMenu");
                machineListContextMenu.DataContext = _vm;
                // Single throws unless the menu holds exactly one MenuItem named NetUseMenuItem;
                // that item becomes the submenu holding the net-use path labels.
                MenuItem netUseMenuItem = machineListContextMenu.Items.Cast<Object>()
                        .Where(i => i is MenuItem && ((MenuItem)i).Name == "NetUseMenuItem")
                        .Select(i => { return (MenuItem)i; }).Single();
                if (netUseMenuItem != null)
                {
                    // Fills both the submenu and the net-use button popup from the saved path
                    // labels.
                    this.InitializeNetUseContextMenu(netUseMenuItem, NetUseContextMenu);
                }
                // The PowerShell console entry is added only when the loaded options hold an entry
                // named after the encrypted lower-case user name. If Options is null, ?. gives
                // null and ?? false hides the entry.
                string username = Crypto.QEncryptAES(System.Environment.UserName.ToLower());
                bool? myoption = MachineFolder.Instance.Options?.Exists(o => o.Name == username);

                if (myoption ?? false)
                {
                    machineListContextMenu.Items.Add(this.CreatePowerShellConsoleMenuItem());
                }
#endregion
                // The saved tab index is applied only when it parses as an integer;
                // TabControl_ServerLists_SelectionChanged writes it back whenever the user
                // switches tabs.
                if (!String.IsNullOrEmpty(ZENNETRAOptions.GUIOptions.SelectedTab))
                {
                    int n = 0;
                    if (Int32.TryParse(ZENNETRAOptions.GUIOptions.SelectedTab, out n))
                    {
                        TabControl_ServerLists.SelectedIndex = n;
                    }
                }
                // The hotkey is skipped in RDP-hyperlink mode. If registering it throws, the
                // exception is logged; with SingleInstance set to true, the application then shuts
                // down, otherwise it runs on without the hotkey.
                if (ZENNETRAOptions.RDPSessionInfo == "")
                {
                    try
                    {
                        this.openMainWindow.KeyPressed += new EventHandler<KeyPressedEventArgs>(openMainWindow_KeyPressed);
                        this.openMainWindow.RegisterHotKey(System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Alt, System.Windows.Forms.Keys.I);
                    }
                    catch(Exception ex)
                    {
                        CLogTrace.Instance.Trace(ex.ToString());
                        if (Convert.ToBoolean(ZENNETRAOptions.GUIOptions.SingleInstance))
                        {
                            Application.Current.Shutdown();
                        }
                    }
                }
            }
        }
#endregion
#region Notification icon events
        /// <summary>
        /// Creates the tray icon and hooks state changes; it is called only from InitializeZENNETRA.
        /// </summary>
        public void UpdateIcon()
        {
            _MyNotifyIcon = new System.Windows.Forms.NotifyIcon();
            Icon ico;
            Stream iconStream;

            // The resource name of the embedded icon comes from the XAML resource appicon_ico, so
            // renaming the icon means changing that resource as well.
            iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(this.FindResource("appicon_ico").ToString());
            ico = new System.Drawing.Icon(iconStream);
            _MyNotifyIcon.Icon = ico;
            this._MyNotifyIcon.MouseClick += new
            System.Windows.Forms.MouseEventHandler(_MyNotifyIcon_MouseClick);
            // StateChanged is hooked here, after _MyNotifyIcon has been created, because
            // Window_StateChanged uses the icon.
            this.StateChanged += new EventHandler(Window_StateChanged);
        }
        /// <summary>
        /// Returns a fresh item on each call, wired to PowerShellConsoleMenuItem_Click, which opens
        /// a console for the selected machines.
        /// </summary>
        public MenuItem CreatePowerShellConsoleMenuItem()
        {
            MenuItem newMenuItem = new MenuItem { Header = "PowerShellConsole", IsCheckable = false };
            newMenuItem.Click += PowerShellConsoleMenuItem_Click;
            return newMenuItem;
        }
#endregion
#region GUI 
        /// <summary>
        /// The label strip is shown only when labels exist. ItemsSource is assigned only when it
        /// points elsewhere, so calling this again with the same list does not rebind the ListBox.
        /// </summary>
        public void UpdateLabelSelection()
        {
            if (ZENNETRAOptions.GUIOptions.ServerLabels.Count > 0)
            {
                this.SelectMachineLabelGrid.Visibility = System.Windows.Visibility.Visible;
                if (SelectMachineLabelListBox.ItemsSource != ZENNETRAOptions.GUIOptions.ServerLabels)
                {
                    SelectMachineLabelListBox.ItemsSource = ZENNETRAOptions.GUIOptions.ServerLabels;
                }
            }
            else
            {
                this.SelectMachineLabelGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// A missing ScrollableMenu option is written as "True" (the text Convert.ToString gives
        /// for true) and is persisted by the next StoreOptions; then the horizontal scroll bar of
        /// the menu area is set from it.
        /// </summary>
        public void SetMenuScrollable()
        {
            // If undefined set to true
            if (ZENNETRAOptions.GUIOptions.ScrollableMenu == null)
            {
                ZENNETRAOptions.GUIOptions.ScrollableMenu = Convert.ToString(true);
            }
            if (Convert.ToBoolean(ZENNETRAOptions.GUIOptions.ScrollableMenu))
            {
                ZENNETRAMenuScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            else
            {
                ZENNETRAMenuScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
        }
#endregion
#region quicktag actions
        /// <summary>
        /// Picking a history entry applies it as the search: server, property and tag lists are
        /// refreshed in that order, then the status line. StoreCustomTag sets
        /// IgnoreSelectionChanged while it reorders entries, so that reordering does not rerun the
        /// search.
        /// </summary>
        private void QuickTagText_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                if (QuickTagText.SelectedItem == null || IgnoreSelectionChanged == true)
                { return; }
                _CustomTag = QuickTagText.SelectedItem.ToString();
                this.MainWindowGUI.UpdateServerList(_CustomTag, this.GetActivatedLabelSelection());
                this.MainWindowGUI.UpdatePropertyList((TagValuesFolder.TagValuesByTag)TagList.SelectedItem, _CustomTag);
                this.MainWindowGUI.UpdateTagList(CurrentlySelectedTag, _CustomTag);
                this.UpdateServerListStatus();
            }
        }
#endregion
#region taglist functions
        /// <summary>
        /// Only the values shown for the chosen tag change; the server list filter is untouched
        /// until values are checked.
        /// </summary>
        private void TagList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.MainWindowGUI.UpdatePropertyList((TagValuesFolder.TagValuesByTag)TagList.SelectedItem, _CustomTag);
        }
#endregion
#region Serverlist functions
        private void ServerList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateServerListStatus();
        }
        /// <summary>
        /// Writes the status line and remembers the selection so QuickTagText_TextChanged can
        /// restore it after refiltering. The machine shown is the first selected item's, found by
        /// exact, case-sensitive name. Example: two of 15 machines selected gives "Selected 2 of 15
        /// machines" followed by that machine's address and state.
        /// </summary>
        private void UpdateServerListStatus()
        {
            lock (cynotor.ng.synchronization)
            {

                if (ServerList.SelectedItems.Count > 0)
                {
                    MachineFolder.Machine m = MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == ((TagsByMachine)ServerList.SelectedItem).MachineName);
                    this.NetUseOptionsControl.SelectedServer = m.Name;
                    SelectedIndex = ServerList.SelectedIndex;
                    // Positions of all selected items in the current list; selecting the first and
                    // fourth entries gives [0, 3].
                    SelectedIndexes = ServerList.SelectedItems.Cast<Object>().Select(o => ServerList.Items.IndexOf(o)).ToList();
                    SelectedItems.Clear();
                    foreach (TagsByMachine item in ServerList.SelectedItems)
                    {
                        SelectedItems.Add(item);
                    }
                    // The state part appears only for machines carrying a tag whose key is exactly
                    // "State".
                    MachineFolder.Tag mTag = m.Tags.FirstOrDefault(x => x.Key.Equals("State"));
                    if (mTag != null)
                    {
                        string state = mTag.Value;
                        tbServerListStatus.Text =
                        String.Format("Selected {0} of {1} machines       IP: {2}     State: {3}",
                        ServerList.SelectedItems.Count, ServerList.Items.Count, m.Address, state);
                    }
                    else
                    {
                        tbServerListStatus.Text =
                        String.Format("Selected {0} of {1} machines       IP: {2}",
                        ServerList.SelectedItems.Count, ServerList.Items.Count, m.Address);
                    }
                }
                else
                {
                    tbServerListStatus.Text =
                        String.Format("Selected {0} of {1} machines",
                        ServerList.SelectedItems.Count, ServerList.Items.Count);
                }
            }
        }
#endregion
#region Fetch+Copy+Config
        /// <summary>
        /// Maps the given path on the selected machines. Targets come from the active tab. On the
        /// bookmark tab several bookmarks can point at one machine, and the Contains check keeps
        /// that machine once. For any other tab index targets stays null and is passed to the
        /// session as is.
        /// </summary>
        private void StartNetUse(string path)
        {
            using (CLogTrace.FunctionEntry())
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                this.ResetAllOptionsButtons();
                ZENNETRASession _ZENNETRASession = new ZENNETRASession("NetUse", this);
                List<TagsByMachine> targets = null;
                switch (this.TabControl_ServerLists.SelectedIndex)
                {
                    case (int)MachineListTabs.ServerList:
                        targets = ServerList.SelectedItems.Cast<TagsByMachine>().ToList();
                        break;
                    case (int)MachineListTabs.BookmarkList:
                        var selBkm = BookmarkList.SelectedItems.Cast<IFMGUIOptions.Bookmark>().ToList();
                        if (selBkm.Count > 0)
                        {
                            if (targets == null)
                            {
                                targets = new List<TagsByMachine>();
                            }
                            foreach (IFMGUIOptions.Bookmark item in selBkm)
                            {
                                if (!targets.Contains(item.Machine))
                                {
                                    targets.Add(item.Machine);
                                }
                            }
                        }
                        break;
                }
                // History and options are saved after the session has been started; the wait
                // cursor is cleared when the session reports "NetUse" through IIFMSession_Done or
                // IIFMSession_Error.
                _ZENNETRASession.StartNetUse(targets, path);
                this.StoreCustomTag();
                this.StoreOptions();
            }
        }
        /// <summary>
        /// The wait cursor is set before collecting targets; the "RDP" branches of the session
        /// callbacks restore it. With an empty selection no session starts and no options are
        /// saved.
        /// </summary>
        private void StartRDP()
        {
            using (CLogTrace.FunctionEntry())
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                ZENNETRASession _ZENNETRASession = new ZENNETRASession("RDP", this);
                List<String> targets = new List<String>();
                switch (this.TabControl_ServerLists.SelectedIndex)
                {
                    case (int)MachineListTabs.ServerList:
                        foreach (TagsByMachine item in ServerList.SelectedItems)
                        {
                            targets.Add(item.MachineName);
                        }
                        break;
                    case (int)MachineListTabs.BookmarkList:
                        foreach (IFMGUIOptions.Bookmark item in BookmarkList.SelectedItems)
                        {
                            targets.Add(item.Machine.MachineName);
                        }
                        break;
                }
                
                if (targets.Count > 0)
                {
                    // The screen index comes from the RDP options panel's screen combo box, so a
                    // change made there applies to this launch.
                    _ZENNETRASession.StartRDP(targets, this.RDPOptionsControl.RDPScreenComboBox.SelectedIndex);
                    this.ResetAllOptionsButtons();
                    this.StoreCustomTag();
                    this.StoreOptions();
                }
            }
        }
        /// <summary>
        /// Opens a non-modal file-info window owned by this one, listing one server per selected
        /// item, with the path prefilled from the file-info options panel.
        /// </summary>
        private void StartFileInfo()
        {
            using (CLogTrace.FunctionEntry())
            {
                this.ResetAllOptionsButtons();
                FileInfoWindow Fiw = new FileInfoWindow();
                switch (this.TabControl_ServerLists.SelectedIndex)
                {
                    case (int)MachineListTabs.ServerList:
                        foreach (TagsByMachine item in ServerList.SelectedItems)
                        {
                            Fiw.Servers.Add(MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == item.MachineName).Name);
                        }
                        break;
                    case (int)MachineListTabs.BookmarkList:
                        foreach (IFMGUIOptions.Bookmark item in BookmarkList.SelectedItems)
                        {
                            Fiw.Servers.Add(MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == item.Machine.MachineName).Name);
                        }
                        break;
                }
                Fiw.FilePathTextBox.Text = this.FileInfoOptionsControl.FileLocation.Text;
                Fiw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                Fiw.Owner = this;
                Fiw.Show();
                this.StoreCustomTag();
                this.StoreOptions();
            }
        }
        /// <summary>
        /// Type selects the file manager tab: 0 for the copy button and menu, 1 for the fetch menu.
        /// The parallel session count and timeout are copied from the panel into options before the
        /// window is built.
        /// </summary>
        private void StartFileManager(int Type)
        {
            using (CLogTrace.FunctionEntry())
            {
                this.ResetAllOptionsButtons();
                ZENNETRAOptions.GUIOptions.NumberParallelFileCopySessions =
                      this.FileCopyOptionsControl.tbNrParallelFileCopySessions.Text;
                ZENNETRAOptions.GUIOptions.FileCopyTimeout =
                      this.FileCopyOptionsControl.tbFileCopyTimeout.Text;
                FileManager FetchWindow = new FileManager();
                switch (this.TabControl_ServerLists.SelectedIndex)
                {
                    case (int)MachineListTabs.ServerList:
                        foreach (TagsByMachine SelectedMachine in ServerList.SelectedItems)
                        {
                            FetchWindow.Servers.Add(MachineFolder.Instance.Machines
                                                    .FirstOrDefault(x => x.Name == SelectedMachine.MachineName).Name);
                        }
                        break;
                    case (int)MachineListTabs.BookmarkList:
                        foreach (IFMGUIOptions.Bookmark bookmark in BookmarkList.SelectedItems)
                        {
                            FetchWindow.Servers.Add(MachineFolder.Instance.Machines
                                                    .FirstOrDefault(x => x.Name == bookmark.Machine.MachineName).Name);
                        }
                        break;
                }
                FetchWindow.parentWindow = this;
                FetchWindow.InitValues();
                FetchWindow.Show();
                FetchWindow.tcFileManager.SelectedIndex = Type;
                // Post-increment: the window receives the current count and the counter moves on,
                // so windows get 0, 1, 2 in opening order.
                FetchWindow.WindowID = FileCopyWindowCount++;
                this.StoreCustomTag();
                this.StoreOptions();
            }
        }
        /// <summary>
        /// The telnet, PowerShell, SSH, VNC, WinSCP and GSI starters share one pattern. Each sets
        /// the wait cursor and collects names from the active tab. A session named after the tool
        /// starts only if something is selected. History and options are saved either way, and the
        /// session callbacks restore the cursor for the names they list.
        /// </summary>
        private void StartTelnet()
        {
            using (CLogTrace.FunctionEntry())
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                List<String> machines = new List<String>();
                switch (this.TabControl_ServerLists.SelectedIndex)
                {
                    case (int)MachineListTabs.ServerList:
                        foreach (TagsByMachine item in ServerList.SelectedItems)
                        {
                            machines.Add(item.MachineName);
                        }
                        break;
                    case (int)MachineListTabs.BookmarkList:
                        foreach (IFMGUIOptions.Bookmark item in BookmarkList.SelectedItems)
                        {
                            machines.Add(item.Machine.MachineName);
                        }
                        break;
                }
                if (machines.Count > 0)
                {
                    ZENNETRASession _ZENNETRASession = new ZENNETRASession("Telnet", this);
                    _ZENNETRASession.StartTelnet(machines);
                }
                this.StoreCustomTag();
                this.StoreOptions();
            }
        }
        /// <summary>
        /// The string "PowerShell" is both the session name and the key the IIFMSession callbacks
        /// switch on, so it must match those cases.
        /// </summary>
        private void StartPowerShell()
        {
            using (CLogTrace.FunctionEntry())
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                List<String> machines = new List<String>();
                switch (this.TabControl_ServerLists.SelectedIndex)
                {
                    case (int)MachineListTabs.ServerList:
                        foreach (TagsByMachine item in ServerList.SelectedItems)
                        {
                            machines.Add(item.MachineName);
                        }
                        break;
                    case (int)MachineListTabs.BookmarkList:
                        foreach (IFMGUIOptions.Bookmark item in BookmarkList.SelectedItems)
                        {
                            machines.Add(item.Machine.MachineName);
                        }
                        break;
                }
                if (machines.Count > 0)
                {
                    ZENNETRASession _ZENNETRASession = new ZENNETRASession("PowerShell", this);
                    _ZENNETRASession.StartPowerShell(machines);
                }
                this.StoreCustomTag();
                this.StoreOptions();
            }
        }
        /// <summary>
        /// The session name "SSH" is what IIFMSession_Done and IIFMSession_Error receive back to
        /// restore the cursor.
        /// </summary>
        private void StartSSH()
        {
            using (CLogTrace.FunctionEntry())
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                List<String> machines = new List<String>();
                switch (this.TabControl_ServerLists.SelectedIndex)
                {
                    case (int)MachineListTabs.ServerList:
                        foreach (TagsByMachine item in ServerList.SelectedItems)
                        {
                            machines.Add(item.MachineName);
                        }
                        break;
                    case (int)MachineListTabs.BookmarkList:
                        foreach (IFMGUIOptions.Bookmark item in BookmarkList.SelectedItems)
                        {
                            machines.Add(item.Machine.MachineName);
                        }
                        break;
                }
                if (machines.Count > 0)
                {
                    ZENNETRASession _ZENNETRASession = new ZENNETRASession("SSH", this);
                    _ZENNETRASession.StartSSH(machines);
                }
                this.StoreCustomTag();
                this.StoreOptions();
            }
        }
        /// <summary>
        /// "VNC" is listed in IIFMSession_Done, which restores the cursor when the session ends.
        /// </summary>
        private void StartVNC()
        {
            using (CLogTrace.FunctionEntry())
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                List<String> machines = new List<String>();
                switch (this.TabControl_ServerLists.SelectedIndex)
                {
                    case (int)MachineListTabs.ServerList:
                        foreach (TagsByMachine item in ServerList.SelectedItems)
                        {
                            machines.Add(item.MachineName);
                        }
                        break;
                    case (int)MachineListTabs.BookmarkList:
                        foreach (IFMGUIOptions.Bookmark item in BookmarkList.SelectedItems)
                        {
                            machines.Add(item.Machine.MachineName);
                        }
                        break;
                }
                if (machines.Count > 0)
                {
                    ZENNETRASession _ZENNETRASession = new ZENNETRASession("VNC", this);
                    _ZENNETRASession.StartVNC(machines);
                }
                this.StoreCustomTag();
                this.StoreOptions();
            }
        }
        /// <summary>
        /// "WinSCP" is listed in IIFMSession_Done, which restores the cursor when the session ends.
        /// </summary>
        private void StartWinSCP()
        {
            using (CLogTrace.FunctionEntry())
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                List<String> machines = new List<String>();
                switch (this.TabControl_ServerLists.SelectedIndex)
                {
                    case (int)MachineListTabs.ServerList:
                        foreach (TagsByMachine item in ServerList.SelectedItems)
                        {
                            machines.Add(item.MachineName);
                        }
                        break;
                    case (int)MachineListTabs.BookmarkList:
                        foreach (IFMGUIOptions.Bookmark item in BookmarkList.SelectedItems)
                        {
                            machines.Add(item.Machine.MachineName);
                        }
                        break;
                }
                if (machines.Count > 0)
                {
                    ZENNETRASession _ZENNETRASession = new ZENNETRASession("WinSCP", this);
                    _ZENNETRASession.StartWinSCP(machines);
                }
                this.StoreCustomTag();
                this.StoreOptions();
            }
        }
        /// <summary>
        /// "GSI" appears in both session callbacks, which restore the cursor on completion or
        /// error.
        /// </summary>
        private void StartGSI()
        {
            using (CLogTrace.FunctionEntry())
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                List<String> machines = new List<String>();
                switch (this.TabControl_ServerLists.SelectedIndex)
                {
                    case (int)MachineListTabs.ServerList:
                        foreach (TagsByMachine item in ServerList.SelectedItems)
                        {
                            machines.Add(item.MachineName);
                        }
                        break;
                    case (int)MachineListTabs.BookmarkList:
                        foreach (IFMGUIOptions.Bookmark item in BookmarkList.SelectedItems)
                        {
                            machines.Add(item.Machine.MachineName);
                        }
                        break;
                }
                if (machines.Count > 0)
                {
                    ZENNETRASession _ZENNETRASession = new ZENNETRASession("GSI", this);
                    _ZENNETRASession.StartGSI(machines);
                }
                this.StoreCustomTag();
                this.StoreOptions();
            }
        }
        
        /// <summary>
        /// At most one ping window exists; IPingWindow.Closed clears pw, so the next call builds a
        /// new one. Without a name the active tab's selection is added; with a name, that machine
        /// must exist in MachineFolder. A new window starts pinging, an existing one restarts with
        /// its enlarged list.
        /// </summary>
        private void StartPing(string sMachineName = null)
        {
            using (CLogTrace.FunctionEntry())
            {
                bool bIsNewPing = false;
                if (this.pw == null)
                {
                    bIsNewPing = true;
                    // this is a new instance
                    this.pw = new PingWindow(this);
                    this.pw.Owner = this;
                    if (pw.WindowState == WindowState.Minimized)
                    {
                        // In this case we want to start with a 'normal' window - because minimized is already satisfied
                        pw.WindowState = WindowState.Normal;
                    }
                    pw.Show();

                }
                // Null and empty names both take the GUI path, which is what PingMenuItem_Click
                // relies on when it passes null.
                if (String.IsNullOrEmpty(sMachineName))
                {
                    switch (this.TabControl_ServerLists.SelectedIndex)
                    {
                        case (int)MachineListTabs.ServerList:
                            foreach (TagsByMachine machine in ServerList.SelectedItems)
                            {
                                // The Contains check keeps each name once: pinging A, then A and
                                // B, adds only B to the running window.
                                if (!this.pw.Machines.Contains(
                                                                MachineFolder.Instance.Machines
                                                                .FirstOrDefault(x => x.Name == machine.MachineName).Name)) 
                                {
                                    this.pw.Machines.Add(
                                                        MachineFolder.Instance.Machines
                                                        .First(x => x.Name == machine.MachineName).Name);
                                }
                            }
                            break;
                        case (int)MachineListTabs.BookmarkList:
                            foreach (IFMGUIOptions.Bookmark bookmark in BookmarkList.SelectedItems)
                            {
                                if (!this.pw.Machines.Contains(
                                                                MachineFolder.Instance.Machines
                                                                .FirstOrDefault(x => x.Name == bookmark.Machine.MachineName).Name))
                                {
                                    this.pw.Machines.Add(
                                                        MachineFolder.Instance.Machines
                                                        .First(x => x.Name == bookmark.Machine.MachineName).Name);
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // An unknown name is logged and the method returns before starting or
                    // restarting anything and before history or options are saved.
                    if (MachineFolder.Instance.Machines
                                    .FirstOrDefault(x => x.Name == sMachineName) == null)
                    {
                        CLogTrace.Instance.Trace("{0} does not exist, Ping is not possible", sMachineName);
                        return;
                    }
                    if (!this.pw.Machines.Contains(
                                                MachineFolder.Instance.Machines
                                                .First(x => x.Name == sMachineName).Name))
                    {
                        this.pw.Machines.Add(MachineFolder.Instance.Machines
                                               .First(x => x.Name == sMachineName).Name);
                    }
                }
                if (bIsNewPing)
                {
                    // In this case 'pw' was being created => start pinging
                    this.pw.StartPinging();
                }
                else
                {
                    // In this case 'pw' already existed => refresh (It will not stop pinging, because that info is still valid)
                    this.pw.RestartPinging();
                }
            }
            // These run outside the logging scope, after the window has started or restarted
            // pinging.
            StoreCustomTag();
            StoreOptions();
        }
        
        /// <summary>
        /// Unlike the other starters this one sets no wait cursor; the option panels are reset
        /// whether or not a session started.
        /// </summary>
        private void StartEventLogGuard()
        {
            using (CLogTrace.FunctionEntry())
            {
                List<String> machines = new List<String>();
                switch (this.TabControl_ServerLists.SelectedIndex)
                {
                    case (int)MachineListTabs.ServerList:
                        foreach (TagsByMachine item in ServerList.SelectedItems)
                        {
                            machines.Add(item.MachineName);
                        }
                        break;
                    case (int)MachineListTabs.BookmarkList:
                        foreach (IFMGUIOptions.Bookmark item in BookmarkList.SelectedItems)
                        {
                            machines.Add(item.Machine.MachineName);
                        }
                        break;
                }
                if (machines.Count > 0)
                {
                    ZENNETRASession _ZENNETRASession = new ZENNETRASession("EventLogGuard", this);
                    _ZENNETRASession.StartEventLogGuard(machines);
                }
                this.ResetAllOptionsButtons();
                this.StoreCustomTag();
                this.StoreOptions();
            }
        }
        /// <summary>
        /// An empty selection ends here unless ManagementService is above zero, because
        /// whole-environment views need no machine. Callers from the menu handlers already hold the
        /// lock; C# locks are reentrant on the same thread, so taking it again here does not block.
        /// </summary>
        private void StartNGConfig(bool FetchAll, bool SingleView, int ManagementService = 0)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    switch (this.TabControl_ServerLists.SelectedIndex)
                    {
                        case (int)MachineListTabs.ServerList:
                            if ((ServerList.SelectedItems.Count <= 0) && (ManagementService <= 0))
                                return;
                            break;
                        case (int)MachineListTabs.BookmarkList:
                            if ((BookmarkList.SelectedItems.Count <= 0) && (ManagementService <= 0))
                                return;
                            break;
                    }
                    OpenConfigurationForSelectedMachines(FetchAll, SingleView, ManagementService);
                    this.ResetAllOptionsButtons();
                    this.StoreCustomTag();
                    this.StoreOptions();
                }
            }
        }
        /// <summary>
        /// Opens the label configuration as a non-modal window that gets a reference back to this
        /// one.
        /// </summary>
        private void StartLabelsConfiguration()
        {
            using (CLogTrace.FunctionEntry())
            {
                this.ResetAllOptionsButtons();
                LabelsConfiguration ofwin = new LabelsConfiguration();
                ofwin.parentWindow = this;
                ofwin.Show();
            }
        }
#endregion
#region GUI Updates
        /// <summary>
        /// Called by ThreadsThatAreBusy once no busy thread is left after PollForEmpty. The call
        /// may arrive off the UI thread, so closing ww is marshalled; closing it ends the
        /// ShowDialog that ZENNETRA_Closing is waiting in.
        /// </summary>
        void IThreadsThatAreBusy.Empty()
        {
            lock (cynotor.ng.synchronization)
            {
                App.ExecuteOrInvoke(new Action(() =>
                {
                    ww.Close();
                }));
            }
        }
        /// <summary>
        /// ClientReference is the name string given to each ZENNETRASession, so the cast to String
        /// throws for any other type. For "RDP" in hyperlink mode the whole application shuts down;
        /// the listed names restore the arrow cursor; any other name is ignored.
        /// </summary>
        void IIFMSession.IIFMSession_Done(object ClientReference)
        {

            switch ((String)ClientReference)
            {
                case "RDP":
                    if (ZENNETRAOptions.RDPSessionInfo != "")
                    {
                        App.ExecuteOrInvoke(new Action(() =>
                        {
                            Application.Current.Shutdown();
                        }));
                    }
                    App.ExecuteOrInvoke(new Action(() =>
                    {
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                    }));
                    break;
                case "NetUse":
                case "Telnet":
                case "PowerShell":
                case "SSH":
                case "UnmapDrive":
                case "EventLogGuard":
                case "VNC":
                case "WinSCP":
                case "GSI":
                    App.ExecuteOrInvoke(new Action(() =>
                    {
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                    }));
                    break;
            }
        }
        /// <summary>
        /// For "RDP" the error text is used as both message and caption, and in hyperlink mode the
        /// application shuts down after the box is closed. "NetUse" shows a box owned by this
        /// window. The other listed names only restore the cursor.
        /// </summary>
        void IIFMSession.IIFMSession_Error(object ClientReference, String error)
        {
            switch ((String)ClientReference)
            {
                case "RDP":
                    App.ExecuteOrInvoke(new Action(() =>
                    {
                        MessageBox.Show(error, error, MessageBoxButton.OK, MessageBoxImage.Error);
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                        if (ZENNETRAOptions.RDPSessionInfo != "")
                        {
                            Application.Current.Shutdown();
                        }
                    }));
                    break;
                case "NetUse":
                    App.ExecuteOrInvoke(new Action(() =>
                    {
                        MessageBox.Show(this, error, "NetUse failed", MessageBoxButton.OK, MessageBoxImage.Error);
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                    }));
                    break;
                case "Telnet":
                case "PowerShell":
                case "SSH":
                case "GSI": 
                    App.ExecuteOrInvoke(new Action(() =>
                    {
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                    }));
                    break;
            }

        }

        /// <summary>
        /// Called when the ping window closes; clearing pw makes the next StartPing create a new
        /// window instead of reusing the closed one.
        /// </summary>
        void IPingWindow.Closed()
        {
            pw = null;
        }
#endregion
        #region private methods
        /// <summary>
        /// Counts the selection of the active tab; any other tab index counts as zero and returns
        /// false. The toast is shown only when showMessage is true, so CopyMenuItem_Click can fail
        /// silently.
        /// </summary>
        private bool anyServerSelected(bool showMessage)
        {
            bool rval = true;
            int count = 0;
            switch (this.TabControl_ServerLists.SelectedIndex) {
                case (int)MachineListTabs.ServerList:
                    count = ServerList.SelectedItems.Count;
                    break;
                case (int)MachineListTabs.BookmarkList:
                    count = BookmarkList.SelectedItems.Count;;
                    break;
            }
            if (count <= 0)
            {
                if (showMessage)
                {
                    ErrorToaster.Toast("No server selected!");
                }
                rval = false;
            }
            return rval;
        }

        /// <summary>
        /// Plain Up or Down opens the dropdown or moves to LastSelectedPos computed in
        /// QuickTagText_PreviewKeyDown. Ctrl combinations, Ctrl itself and plain arrows then return
        /// early. Only other keys restart the 1 ms highlight timer and refresh the status line.
        /// </summary>
        private void QuickTagText_KeyUp(object sender, KeyEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                if (e.Key == Key.Up || e.Key == Key.Down)
                {
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                    {
                        if (QuickTagText.IsDropDownOpen)
                        {
                            QuickTagText.SelectedIndex = LastSelectedPos;
                        }
                        else
                        {
                            QuickTagText.IsDropDownOpen = true;
                        }
                    }
                }

                // Only startup threads on short stop, e.g. while searching, not while cycling
                // Cycling is performed by clicking arrow down or up in combo box
                // In Autocomplete-mode, up arrow is 'Shift + up'
                if (((e.Key == Key.Up || e.Key == Key.Down) && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    || (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl))
                {
                    return;
                }

                // Only startup threads on short stop, e.g. while searching, not while cycling
                // Cycling is performed by clicking arrow down or up in combo box
                // In Autocomplete-mode, up arrow is 'Shift + up'
                if (e.Key == Key.Up || e.Key == Key.Down)
                {
                    return;
                }

                // DropOpen is false here only when Return closed an open dropdown in
                // PreviewKeyDown, meaning an entry was picked; the remembered server list
                // selection is then dropped so it is not restored for the new search.
                if (e.Key == Key.Return && !DropOpen)
                {
                    SelectedIndex = 0;
                    SelectedIndexes.Clear();
                    SelectedItems.Clear();
                    DropOpen = false;
                }
                ScrollTimer.Close();
                // A 1 ms interval runs the highlight almost at once, but on a timer thread, after
                // this key handler has returned.
                ScrollTimer.Interval = 1;
                ScrollTimer.Start();
                UpdateServerListStatus();
            }
        }

        /// <summary>
        /// Applies the typed text as the search, refreshes the three lists, then reselects earlier
        /// selected machines that survive the new filter. The selection handler is detached
        /// meanwhile, because UpdateServerListStatus clears and refills SelectedItems and would
        /// overwrite the memory after the first re-added item.
        /// </summary>
        private void QuickTagText_TextChanged(object sender, TextChangedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                _CustomTag = QuickTagText.Text;
                this.MainWindowGUI.UpdateServerList(_CustomTag, this.GetActivatedLabelSelection());
                this.MainWindowGUI.UpdatePropertyList((TagValuesFolder.TagValuesByTag)TagList.SelectedItem, _CustomTag);
                this.MainWindowGUI.UpdateTagList(CurrentlySelectedTag, _CustomTag);
                ServerList.SelectionChanged -= new SelectionChangedEventHandler(ServerList_SelectionChanged);
                // A copy is iterated because SelectedItems is the field that
                // UpdateServerListStatus rebuilds.
                List<TagsByMachine> copySelectedItems = new List<TagsByMachine>(SelectedItems);

                foreach (TagsByMachine item in copySelectedItems)
                {
                    if (ServerList.Items.Contains(item))
                    {
                        // Items[foundPos] selects the list's own instance of an entry equal to the
                        // remembered one.
                        int foundPos = ServerList.Items.IndexOf(item);
                        ServerList.SelectedItems.Add(ServerList.Items[foundPos]);
                    }
                }
                ServerList.SelectionChanged += new SelectionChangedEventHandler(ServerList_SelectionChanged);
            }
        }

        /// <summary>
        /// Two sources are checked. First the clipboard text is searched for a "Main System " line,
        /// then an "Aff. Hostname " line; a found value, upper-cased, replaces the paste. Otherwise
        /// the pasted text is compared exactly with machine addresses and a match pastes that
        /// machine's name. With no match the paste goes through unchanged.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Registered on the quick-search combo box in ZENNETRA_Loaded, so the sender is always that
            // ComboBox.
            ComboBox cb = (ComboBox)sender;
            if (e.SourceDataObject.GetDataPresent(DataFormats.Text, true) == false)
                return;

            // The as cast gives null for non-string data; Equals(null) then matches no address, so
            // the paste proceeds unchanged.
            string dropText =
              e.SourceDataObject.GetData(DataFormats.Text) as string;


            // This part reads Clipboard.GetText directly, while the address lookup below uses the
            // data being pasted.
            var main_system_name = readFcr(Clipboard.GetText(), "Main System ").ToUpper();
            if (main_system_name == "")
            {
                main_system_name = readFcr(Clipboard.GetText(), "Aff. Hostname ").ToUpper();
            }
            if (!main_system_name.Equals(""))
            {
                cb.Text = main_system_name;
                e.CancelCommand();
                return;
            }
            var result = MachineFolder.Instance.Machines.FirstOrDefault(x => x.Address.Equals(dropText));
            if (result == null)
            {
                return;
            }
            var machine_name = result.Name;
            if (machine_name.Equals(""))
            {
                return;
            }

            cb.Text = machine_name;
            e.CancelCommand();
        }

        /// <summary>
        /// Returns the value after the first colon on the first line that starts with selector,
        /// with spaces and "[M]" removed, or an empty string. Text under 30 characters, no matching
        /// line, or a line without a colon all give "". For a line "Main System : ab 12[M]", the
        /// part after the colon is trimmed to "ab 12[M]" and cleaned to "ab12".
        /// </summary>
        static string readFcr(string str, string selector)
        {
            // We hebben minimaal 30 karakters nodig
            if (str.Length < 30)
                return "";

            // Removing carriage returns first lets the split on '\n' handle both CRLF and LF line
            // ends.
            str = str.Replace("\r", "");

            string[] arr = str.Split('\n');
            string main_system_name = "";
            for (int i = 0; i <= arr.GetUpperBound(0); i++)
            {
                // IndexOf(selector) == 0 requires the selector at the very start of the line; a
                // selector further along the line is not matched.
                if (arr[i].IndexOf(selector) == 0)
                {
                    // Only element 1 of the colon split is kept, so anything after a second colon
                    // on that line is dropped.
                    main_system_name = arr[i].Split(new char[] { ':' }).ElementAtOrDefault(1)?.TrimStart(new char[] { ' ' }) ?? "";
                    break;
                }
            }

            main_system_name = main_system_name.Replace(" ", "");
            main_system_name = main_system_name.Replace("[M]", "");

            return main_system_name;
        }

        /// <summary>
        /// Ctrl+Up and Ctrl+Down are left to the combo box. With the dropdown open, the arrows move
        /// LastSelectedPos one step from this window's SelectedIndex, for example Down from 2 gives
        /// 3, while Up never goes below 0. With it closed, an arrow opens it.
        /// </summary>
        private void QuickTagText_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            if ((e.Key == Key.Down) && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                return;
            }

            if ((e.Key == Key.Up) && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                return;
            }

            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                if (QuickTagText.IsDropDownOpen)
                {
                    if (e.Key == Key.Down)
                    {
                        if (SelectedIndex < QuickTagText.Items.Count)
                        {
                            LastSelectedPos = SelectedIndex + 1;
                        }
                    }
                    else if (SelectedIndex > 0)
                    {
                        LastSelectedPos = SelectedIndex - 1;
                    }
                }
                else
                {
                    QuickTagText.IsDropDownOpen = true;
                    SelectedIndex = LastSelectedPos;
                }
            }

            // Return on an open dropdown closes it, remembers the position and is marked handled,
            // and DropOpen is left false. On a closed dropdown DropOpen becomes true;
            // QuickTagText_KeyUp reads this flag on key release.
            if (e.Key == Key.Return)
            {
                if (QuickTagText.IsDropDownOpen)
                {
                    DropOpen = false;
                    QuickTagText.IsDropDownOpen = false;
                    LastSelectedPos = SelectedIndex;
                    e.Handled = true;
                }
                else
                {
                    DropOpen = true;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Selects every entry of the server list; the bookmark list is not affected.
        /// </summary>
        private void SelectAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ServerList.SelectAll();
        }

        #endregion

        /// <summary>
        /// The checked tag becomes the focused tag; tag and server lists are refreshed, then the
        /// status line is rebuilt without recording the selection. For a machine without a "State"
        /// tag, ?. yields null and the state part prints empty.
        /// </summary>
        private void check_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    CurrentlySelectedTag = ((TagValuesFolder.TagValuesByTag)TagList.SelectedItem).TagName;
                    this.MainWindowGUI.UpdateTagList(CurrentlySelectedTag, this._CustomTag);
                    this.MainWindowGUI.UpdateServerList(_CustomTag, this.GetActivatedLabelSelection());
                    if (ServerList.SelectedItem != null)
                    {
                        MachineFolder.Machine m = MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == ((TagsByMachine)ServerList.SelectedItem).MachineName);
                        string state = m.Tags.FirstOrDefault(x => x.Key.Equals("State"))?.Value.ToString();

                        tbServerListStatus.Text = String.Format("Selected {0} of {1} machines       IP: {2}     State: {3}",
                    ServerList.SelectedItems.Count, ServerList.Items.Count, m.Address, state);
                    }
                    else
                    {
                        tbServerListStatus.Text = String.Format("Selected 0 of {0} machines",
                                    ServerList.Items.Count);
                    }
                }
            }
        }

        /// <summary>
        /// Restoring the window state raises StateChanged, and Window_StateChanged then hides the
        /// tray icon and shows the taskbar entry.
        /// </summary>
        private void _MyNotifyIcon_MouseClick(object sender,
            System.Windows.Forms.MouseEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.WindowState = WindowState.Normal;
                    return;
                }
            }

        }

        /// <summary>
        /// A minimized window is restored. Any other state is set to Minimized and then Normal, so
        /// a maximized window ends up Normal, and StateChanged runs for each change. Focus then
        /// goes to the search text box.
        /// </summary>
        private void openMainWindow_KeyPressed(object sender, KeyPressedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    if (this.WindowState == WindowState.Minimized)
                    {
                        this.WindowState = WindowState.Normal;
                    }
                    else
                    {
                        this.WindowState = WindowState.Minimized;
                        this.WindowState = WindowState.Normal;
                    }
                    // QuickTagTextBox is set in ZENNETRA_Loaded.
                    this.QuickTagTextBox.Focus();
                }
            }
        }

        /// <summary>
        /// Checks every value of the selected tag and rebuilds its CheckedItems with full-opacity
        /// entries (GreyedValue 1.0), then refilters the server list. The tag is looked up by name
        /// in AllTagValues; First throws if it is missing.
        /// </summary>
        private void SelectAllTagList_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    if (TagList.SelectedItem == null)
                        return;

                    TagValuesFolder.TagValuesByTag selectedTag = (TagValuesFolder.TagValuesByTag)TagList.SelectedItem;
                    String curSelKey = selectedTag.TagName;

                    TagValuesFolder.AllTagValues.First(x => x.TagName == curSelKey).CheckedItems.Clear();
                    foreach (TagValuesFolder.CheckWrapper<string> item in TagValuesFolder.AllTagValues.First(x => x.TagName == curSelKey).Items)
                    {
                        item.IsChecked = true;
                        TagValuesFolder.TagValuesByTag.TagValueItem tagValueItem = new TagValuesFolder.TagValuesByTag.TagValueItem { Name = item.Value, GreyedValue = 1.0 };

                        TagValuesFolder.AllTagValues.First(x => x.TagName == curSelKey).CheckedItems.Add(tagValueItem);
                    }
                    this.MainWindowGUI.UpdateServerList(_CustomTag, this.GetActivatedLabelSelection());
                }
            }
        }

        /// <summary>
        /// Unchecks every value of the selected tag and empties its CheckedItems, so that tag no
        /// longer filters the server list.
        /// </summary>
        private void DeselectTagList_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    if (TagList.SelectedItem == null)
                        return;

                    TagValuesFolder.TagValuesByTag selectedTag = (TagValuesFolder.TagValuesByTag)TagList.SelectedItem;
                    String curSelKey = selectedTag.TagName;

                    foreach (TagValuesFolder.CheckWrapper<string> item in TagValuesFolder.AllTagValues.First(x => x.TagName == curSelKey).Items)
                    {
                        item.IsChecked = false;

                    }
                    TagValuesFolder.AllTagValues.First(x => x.TagName == curSelKey).CheckedItems.Clear();
                    this.MainWindowGUI.UpdateServerList(_CustomTag, this.GetActivatedLabelSelection());
                }
            }
        }

        /// <summary>
        /// Clears the checks of every tag, so only the search text and active labels still filter
        /// the server list.
        /// </summary>
        private void DeselectAllTagList_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    foreach (TagValuesFolder.TagValuesByTag item in TagValuesFolder.AllTagValues)
                    {
                        foreach (TagValuesFolder.CheckWrapper<string> item1 in item.Items)
                        {
                            item1.IsChecked = false;
                        }
                        item.CheckedItems.Clear();
                    }
                    this.MainWindowGUI.UpdateServerList(_CustomTag, this.GetActivatedLabelSelection());
                }
            }
        }

        /// <summary>
        /// Toggles the general options panel. Opening it collapses all other panels and clears
        /// their buttons' clicked state before the open storyboard starts. Closing calls
        /// ResetAllOptionsButtons, which already collapses this panel, and then plays the close
        /// storyboard.
        /// </summary>
        private void ZENNETRASettingsButton_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    if (this.ZENNETRAOptionsControl.Visibility != Visibility.Visible)
                    {
                        this.ResetAllOptionsButtons();
                        this.RDPButton.Settings.Visibility = Visibility.Collapsed;
                        this.RDPButton.HasBeenClicked = false;
                        this.FileInfoButton.Settings.Visibility = Visibility.Collapsed;
                        this.FileInfoButton.HasBeenClicked = false;
                        this.NetUseButton.Settings.Visibility = Visibility.Collapsed;
                        this.NetUseButton.HasBeenClicked = false;
                        this.FileCopyButton.Settings.Visibility = Visibility.Collapsed;
                        this.FileCopyButton.HasBeenClicked = false;
                        this.RDPOptionsControl.Visibility = Visibility.Collapsed;
                        this.FileInfoOptionsControl.Visibility = Visibility.Collapsed;
                        this.NetUseOptionsControl.Visibility = Visibility.Collapsed;
                        this.FileCopyOptionsControl.Visibility = Visibility.Collapsed;
                        this.ZENNETRAOptionsControl.Visibility = Visibility.Visible;
                        this.ZENNETRAOptionsOpenOptions.Begin();
                    }
                    else
                    {
                        this.ResetAllOptionsButtons();
                        this.ZENNETRAOptionsCloseOptions.Begin();
                    }
                }
            }
        }

        private void ServerList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.StartServerAction();
        }

        /// <summary>
        /// The tool is chosen from the focused entry's DefaultConnectionMethod, lower-cased: "SSH"
        /// becomes "ssh" and starts SSH. Empty, null or unknown values start remote desktop. The
        /// chosen starter then acts on every selected machine, not only the focused one.
        /// </summary>
        private void StartServerAction()
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    string connectionMethod = "";
                    switch (this.TabControl_ServerLists.SelectedIndex)
                    {
                        case (int)MachineListTabs.ServerList:
                            connectionMethod = ((TagsByMachine)ServerList.SelectedItem)?.DefaultConnectionMethod?.ToLower() ?? "";
                            break;
                        case (int)MachineListTabs.BookmarkList:
                            connectionMethod = ((IFMGUIOptions.Bookmark)BookmarkList.SelectedItem)?.DefaultConnectionMethod?.ToLower() ?? "";
                            break;
                    }
                    switch (connectionMethod)
                    {
                        case "powershell":
                            StartPowerShell();
                            break;
                        case "ssh":
                            StartSSH();
                            break;
                        case "telnet":
                            StartTelnet();
                            break;
                        case "vnc":
                            StartVNC();
                            break;
                        case "winscp":
                            StartWinSCP();
                            break;
                        default:
                            StartRDP();
                            break;
                    }
                }
            }
        }
        #region FileFetchMenuItem_Click, FileCopyMenuItem_Click
        /// <summary>
        /// Unlike the copy button, the menu entries do not check for a selection, so the file
        /// manager can open with an empty server list.
        /// </summary>
        private void FileCopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartFileManager(0);
                }
            }
        }
        private void FileFetchMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartFileManager(1);
                }
            }
        }
#endregion
        /// <summary>
        /// Follows the shared settings-panel toggle: only one options panel is visible at a time.
        /// Opening stops all storyboards and hides the other buttons' settings and panels before
        /// playing this panel's open animation; closing collapses it and plays the close animation.
        /// </summary>
        private void FileCopyButton_SettingsClicked(object sender, EventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    if (this.FileCopyOptionsControl.Visibility != Visibility.Visible)
                    {
                        this.StopMenuAnimations();
                        this.RDPButton.Settings.Visibility = Visibility.Collapsed;
                        this.RDPButton.HasBeenClicked = false;
                        this.FileInfoButton.Settings.Visibility = Visibility.Collapsed;
                        this.FileInfoButton.HasBeenClicked = false;
                        this.NetUseButton.Settings.Visibility = Visibility.Collapsed;
                        this.NetUseButton.HasBeenClicked = false;
                        this.RDPOptionsControl.Visibility = Visibility.Collapsed;
                        this.FileInfoOptionsControl.Visibility = Visibility.Collapsed;
                        this.FileCopyOptionsControl.Visibility = Visibility.Visible;
                        this.NetUseOptionsControl.Visibility = Visibility.Collapsed;
                        this.ZENNETRAOptionsControl.Visibility = Visibility.Collapsed;
                        this.FileManagerOpenOptions.Begin();
                    }
                    else
                    {
                        this.StopMenuAnimations();
                        this.FileCopyOptionsControl.Visibility = Visibility.Collapsed;
                        this.FileManagerCloseOptions.Begin();
                    }
                }
            }
        }
        /// <summary>
        /// The copy button refuses an empty selection with a toast before opening the file manager
        /// on its copy tab.
        /// </summary>
        private void FileCopyButton_MainClick(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    if (!anyServerSelected(true))
                        return;
                    this.StartFileManager(0);
                }
            }
        }
        private void RDPButton_MainClicked(object sender, EventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    if (!anyServerSelected(true))
                        return;
                    this.StartRDP();
                }
            }
        }
        private void RDPMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    if (!anyServerSelected(true))
                    {
                        return;
                    }
                    this.StartRDP();
                }
            }
        }
        private void PingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartPing(null);
                }
            }
        }
        private void TelnetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartTelnet();
                }
            }
        }
        private void PowerShellMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartPowerShell();
                }
            }
        }
        /// <summary>
        /// Builds the console window from the machines selected on the active tab and shows it only
        /// when at least one name was added.
        /// </summary>
        private void PowerShellConsoleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    PowerShellWindow pshw = new PowerShellWindow();
                    switch (this.TabControl_ServerLists.SelectedIndex)
                    {
                        case (int)MachineListTabs.ServerList:
                            foreach (TagsByMachine machine in ServerList.SelectedItems)
                            {
                                var fmachine = MachineFolder.Instance.Machines
                                                            .FirstOrDefault(x => x.Name == machine.MachineName);
                                pshw.Machines.Add(fmachine.Name);
                            }
                            break;
                        case (int)MachineListTabs.BookmarkList:
                            foreach (IFMGUIOptions.Bookmark bookmark in BookmarkList.SelectedItems)
                            {
                                var fmachine = MachineFolder.Instance.Machines
                                                            .FirstOrDefault(x => x.Name == bookmark.Machine.MachineName);
                                pshw.Machines.Add(fmachine.Name);
                            }
                            break;
                    }

                    if (pshw.Machines.Count > 0)
                        pshw.Show();
                }
            }

        }
        private void SSHMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartSSH();
                }
            }
        }
        private void VNCMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartVNC();
                }
            }
        }
        private void WinSCPMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartWinSCP();
                }
            }
        }
        private void GSIMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartGSI();
                }
            }
        }
        /// <summary>
        /// Joins the selected names with CRLF and removes the last two characters, for example
        /// "A\r\nB\r\n" becomes "A\r\nB". Clipboard access can fail while another program holds the
        /// clipboard; such failures are shown in a message box.
        /// </summary>
        private void CopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    if (!anyServerSelected(false))
                        return;
                    string machines = "";
                    switch (this.TabControl_ServerLists.SelectedIndex)
                    {
                        case (int)MachineListTabs.ServerList:
                            foreach (TagsByMachine machine in ServerList.SelectedItems)
                            {
                                
                                machines += machine.MachineName + "\r\n";
                            }
                            break;
                        case (int)MachineListTabs.BookmarkList:
                            foreach (IFMGUIOptions.Bookmark bookmark in BookmarkList.SelectedItems)
                            {
                                machines += bookmark.Machine.MachineName + "\r\n";
                            }
                            break;
                    }
                    machines = machines.Remove(machines.Length - 2);

                    try
                    {
                        Clipboard.SetText(machines);
                    }
                    catch (Exception except)
                    {
                        MessageBox.Show(except.Message, "Error opening clipboard",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    
                }
            }
        }
        /// <summary>
        /// Same toggle as the other settings panels: the RDP options are shown alone, or hidden
        /// with the close animation.
        /// </summary>
        private void RDPButton_SettingsClicked(object sender, EventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    if (this.RDPOptionsControl.Visibility != Visibility.Visible)
                    {
                        this.StopMenuAnimations();
                        this.NetUseButton.Settings.Visibility = Visibility.Collapsed;
                        this.NetUseButton.HasBeenClicked = false;
                        this.FileInfoButton.Settings.Visibility = Visibility.Collapsed;
                        this.FileInfoButton.HasBeenClicked = false;
                        this.FileCopyButton.Settings.Visibility = Visibility.Collapsed;
                        this.FileCopyButton.HasBeenClicked = false;
                        this.RDPOptionsControl.Visibility = Visibility.Visible;
                        this.FileInfoOptionsControl.Visibility = Visibility.Collapsed;
                        this.NetUseOptionsControl.Visibility = Visibility.Collapsed;
                        this.FileCopyOptionsControl.Visibility = Visibility.Collapsed;
                        this.ZENNETRAOptionsControl.Visibility = Visibility.Collapsed;
                        this.RemoteDesktopOpenOptions.Begin();
                    }
                    else
                    {
                        this.StopMenuAnimations();
                        this.RDPOptionsControl.Visibility = Visibility.Collapsed;
                        this.RemoteDesktopCloseOptions.Begin();
                    }
                }
            }
        }
        /// <summary>
        /// After opening the file-info window, a new non-empty path goes to the top of the location
        /// history, capped at 10. With 10 entries the tenth is dropped first, so the count stays
        /// 10.
        /// </summary>
        private void FileInfoButton_MainClicked(object sender, EventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    if (!anyServerSelected(true))
                        return;
                    StartFileInfo();
                    if (!this.FileInfoOptionsControl.FileLocation.Items.Contains(
                                        this.FileInfoOptionsControl.FileLocation.Text) &&
                                        this.FileInfoOptionsControl.FileLocation.Text != "")
                    {
                        if (this.FileInfoOptionsControl.FileLocation.Items.Count == 10)
                        {
                            this.FileInfoOptionsControl.FileLocation.Items.RemoveAt(9);
                        }
                        this.FileInfoOptionsControl.FileLocation.Items.Insert(0, this.FileInfoOptionsControl.FileLocation.Text);
                    }
                }
            }
        }
        private void FileInfoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartFileInfo();
                }
            }
        }
        /// <summary>
        /// Same settings toggle, for the file-info options panel.
        /// </summary>
        private void FileInfoButton_SettingsClicked(object sender, EventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    if (this.FileInfoOptionsControl.Visibility != Visibility.Visible)
                    {
                        this.StopMenuAnimations();
                        this.NetUseButton.Settings.Visibility = Visibility.Collapsed;
                        this.NetUseButton.HasBeenClicked = false;
                        this.RDPButton.Settings.Visibility = Visibility.Collapsed;
                        this.RDPButton.HasBeenClicked = false;                        
                        this.FileCopyButton.Settings.Visibility = Visibility.Collapsed;
                        this.FileCopyButton.HasBeenClicked = false;
                        this.RDPOptionsControl.Visibility = Visibility.Collapsed;
                        this.NetUseOptionsControl.Visibility = Visibility.Collapsed;
                        this.FileCopyOptionsControl.Visibility = Visibility.Collapsed;
                        this.FileInfoOptionsControl.Visibility = Visibility.Visible;
                        this.ZENNETRAOptionsControl.Visibility = Visibility.Collapsed;
                        this.FileInfoOpenOptions.Begin();
                    }
                    else
                    {
                        this.StopMenuAnimations();
                        this.FileInfoOptionsControl.Visibility = Visibility.Collapsed;
                        this.FileInfoCloseOptions.Begin();
                    }
                }
            }
        }
        //NetUse stuff
        public void InitializeNetUseContextMenu(MenuItem item, ContextMenu context)
        {
            this.NetUseOptionsControl.parent = this;
            foreach (IFMGUIOptions.NetUsePathLabel item2 in ZENNETRAOptions.GUIOptions.NetUseUserPaths)
            {
                MenuItem newItem = new MenuItem { Header = item2.Label };
                item.Items.Add(newItem);
                newItem = new MenuItem { Header = item2.Label };
                newItem.Click += NetUseMenuItem_Click;
                context.Items.Add(newItem);
            }
            if (ZENNETRAOptions.GUIOptions.NetUseUserPaths.Count > 0)
            {
                this.NetUseOptionsControl.PathTextBox.Text = ZENNETRAOptions.GUIOptions.NetUseUserPaths[0].Path;
                this.NetUseOptionsControl.LabelTextBox.Text = ZENNETRAOptions.GUIOptions.NetUseUserPaths[0].Label;
            }
            else
            {
                this.NetUseOptionsControl.PathTextBox.Text = @"\\[Machine]\C$";
                this.NetUseOptionsControl.LabelTextBox.Text = "C$";
                ZENNETRAOptions.GUIOptions.NetUseUserPaths.Add(new IFMGUIOptions.NetUsePathLabel { Path = "\\\\[Machine]\\C$", Label = "C$" });
                ZENNETRAOptions.GUIOptions.NetUseUserPaths.Add(new IFMGUIOptions.NetUsePathLabel { Path = "\\\\[Machine]\\D$", Label = "D$" });
                MenuItem PreConfigedItem = new MenuItem { Header = "C$" };
                item.Items.Add(PreConfigedItem);
                PreConfigedItem = new MenuItem { Header = "D$" };
                item.Items.Add(PreConfigedItem);

                PreConfigedItem = new MenuItem { Header = "C$" };
                PreConfigedItem.Click += NetUseMenuItem_Click;
                context.Items.Add(PreConfigedItem);
                PreConfigedItem = new MenuItem { Header = "D$" };
                PreConfigedItem.Click += NetUseMenuItem_Click;
                context.Items.Add(PreConfigedItem);
            }
        }
        /// <summary>
        /// Rebuilds the submenu and the popup from the current path list, clearing both first so no
        /// label appears twice.
        /// </summary>
        public void UpdateNetUseContextMenu()
        {
            ContextMenu machineListContextMenu = (ContextMenu)this.TabControl_ServerLists.TryFindResource("MachineListContextMenu");
            MenuItem netUseMenuItem = machineListContextMenu.Items.Cast<Object>()
                        .Where(i => i is MenuItem && ((MenuItem)i).Name == "NetUseMenuItem")
                        .Select(i => { return (MenuItem)i; }).Single();
            netUseMenuItem.Items.Clear();
            this.NetUseContextMenu.Items.Clear();
            foreach (IFMGUIOptions.NetUsePathLabel item in ZENNETRAOptions.GUIOptions.NetUseUserPaths)
            {
                netUseMenuItem.Items.Add(
            new MenuItem { Header = item.Label });
                MenuItem contextItem = new MenuItem { Header = item.Label };
                contextItem.Click += NetUseMenuItem_Click;
                this.NetUseContextMenu.Items.Add(contextItem);
            }
        }
        /// <summary>
        /// Opens the path popup with this window as its placement target; picking a label in it
        /// runs NetUseMenuItem_Click.
        /// </summary>
        private void NetUseButton_MainClick(object sender, RoutedEventArgs e)
        {
            if (!anyServerSelected(true))
                return;
            this.NetUseContextMenu.PlacementTarget = this;
            this.NetUseContextMenu.IsOpen = true;
        }
        /// <summary>
        /// The clicked entry's header is its label, and First returns the path of the first saved
        /// entry with that label, so duplicate labels map to the first path. With no saved paths
        /// the default C$ share path is used.
        /// </summary>
        private void NetUseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    if (ZENNETRAOptions.GUIOptions.NetUseUserPaths.Count > 0)
                    {
                        MenuItem selectedPath = (MenuItem)e.Source;
                        String headerText = selectedPath.Header.ToString();
                        StartNetUse(ZENNETRAOptions.GUIOptions.NetUseUserPaths.First(x => x.Label == headerText).Path);
                    }
                    else
                    {
                        StartNetUse(@"\\[Machine]\C$\");
                    }
                }
            }
        }
        /// <summary>
        /// Same toggle, for the net-use options panel.
        /// </summary>
        private void NetUseButton_SettingsClicked(object sender, EventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    if (this.NetUseOptionsControl.Visibility != Visibility.Visible)
                    {
                        this.StopMenuAnimations();
                        this.RDPButton.Settings.Visibility = Visibility.Collapsed;
                        this.RDPButton.HasBeenClicked = false;
                        this.FileInfoButton.Settings.Visibility = Visibility.Collapsed;
                        this.FileInfoButton.HasBeenClicked = false;
                        this.FileCopyButton.Settings.Visibility = Visibility.Collapsed;
                        this.FileCopyButton.HasBeenClicked = false;
                        this.RDPOptionsControl.Visibility = Visibility.Collapsed;
                        this.FileInfoOptionsControl.Visibility = Visibility.Collapsed;
                        this.FileCopyOptionsControl.Visibility = Visibility.Collapsed;
                        this.NetUseOptionsControl.Visibility = Visibility.Visible;
                        this.ZENNETRAOptionsControl.Visibility = Visibility.Collapsed;
                        this.NetUseOpenOptions.Begin();
                    }
                    else
                    {
                        this.StopMenuAnimations();
                        this.NetUseOptionsControl.Visibility = Visibility.Collapsed;
                        this.NetUseCloseOptions.Begin();
                    }
                }
            }
        }
        // //// //// //// NetUse Stuff end ////// ////// //////
        private void StopMenuAnimations()
        {
            this.FileInfoOpenOptions.Stop();
            this.FileInfoCloseOptions.Stop();
            this.RemoteDesktopOpenOptions.Stop();
            this.RemoteDesktopCloseOptions.Stop();
            this.NetUseOpenOptions.Stop();
            this.NetUseCloseOptions.Stop();
            this.FileManagerOpenOptions.Stop();
            this.FileManagerCloseOptions.Stop();
            this.ZENNETRAOptionsOpenOptions.Stop();
            this.ZENNETRAOptionsCloseOptions.Stop();
        }
        /// <summary>
        /// Type-ahead for the value list: key names are appended (letters as their own names, space
        /// as a blank). The 1000 ms timer is restarted, and the first value starting with the typed
        /// text, ignoring case, is selected and scrolled into view. Handled stops the list's own
        /// key navigation.
        /// </summary>
        private void PropertyList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                RecentlyTypedTagValue += " ";
            }
            else
            {
                RecentlyTypedTagValue += e.Key.ToString();
            }
            this.tmr.Close();
            this.tmr.Interval = 1000;
            this.tmr.Start();
            e.Handled = true;
            foreach (var item in PropertyList.Items)
            {
                if (((TagValuesFolder.CheckWrapper<String>)item).Value.ToLower().StartsWith(RecentlyTypedTagValue.ToLower()))
                {
                    PropertyList.SelectedItem = item;
                    PropertyList.ScrollIntoView(item);
                    return;
                }
            }
        }
        /// <summary>
        /// Scroll events less than 50 ms after the last accepted one are ignored; accepted ones
        /// restart the highlight timer at 200 ms. Events at 0, 30 and 80 ms accept 0 and 80, so
        /// highlighting runs at about 280 ms.
        /// </summary>
        private void listBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (DateTime.Now.Subtract(LastScrollTime) > TimeSpan.FromMilliseconds(50))
            {
                LastScrollTime = DateTime.Now;
            }
            else
            {
                return;
            }
            ScrollTimer.Stop();
            ScrollTimer.Close();
            ScrollTimer.Interval = 200;
            ScrollTimer.Start();


        }
        /// <summary>
        /// Acts only when the active list has keyboard focus and a selection. On the bookmark tab
        /// the selected bookmarks are removed, walking backwards so remaining indices stay valid as
        /// the selection shrinks. On the server tab one modal add-bookmark dialog opens per
        /// selected machine, one after another.
        /// </summary>
        private void AddRemoveBookmarkMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    switch (this.TabControl_ServerLists.SelectedIndex)
                    {
                        case (int)MachineListTabs.BookmarkList:
                            if ((!BookmarkList.IsKeyboardFocusWithin) || (BookmarkList.SelectedItems.Count <= 0))
                                return;
                            for (int i = BookmarkList.SelectedItems.Count - 1; i >= 0; i--)
                            {
                                IFMGUIOptions.Bookmark bm = (IFMGUIOptions.Bookmark)BookmarkList.SelectedItems[i];
                                ZENNETRAOptions.GUIOptions.Bookmarks.Remove(bm);
                            }
                            break;
                        case (int)MachineListTabs.ServerList:
                            if ((!ServerList.IsKeyboardFocusWithin) || (ServerList.SelectedItems.Count <= 0))
                                return;
                            foreach (TagsByMachine item in ServerList.SelectedItems)
                            {
                                AddBookmark addbm = new AddBookmark();
                                addbm.parentWindow = this;
                                addbm.AddMachine(item);

                                addbm.ShowDialog();
                            }
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Collapses all five options panels, hides the settings parts of four buttons, clears
        /// their clicked state and stops animations; the Start methods call this so launching an
        /// action closes any open options.
        /// </summary>
        private void ResetAllOptionsButtons()
        {
            using (CLogTrace.FunctionEntry())
            {
                this.FileInfoOptionsControl.Visibility = Visibility.Collapsed;
                this.FileInfoButton.Settings.Visibility = Visibility.Collapsed;
                this.FileInfoButton.HasBeenClicked = false;
                this.RDPOptionsControl.Visibility = Visibility.Collapsed;
                this.RDPButton.Settings.Visibility = Visibility.Collapsed;
                this.RDPButton.HasBeenClicked = false;
                this.NetUseOptionsControl.Visibility = Visibility.Collapsed;
                this.NetUseButton.Settings.Visibility = Visibility.Collapsed;
                this.NetUseButton.HasBeenClicked = false;
                this.FileCopyOptionsControl.Visibility = Visibility.Collapsed;
                this.FileCopyButton.Settings.Visibility = Visibility.Collapsed;
                this.FileCopyButton.HasBeenClicked = false;
                this.ZENNETRAOptionsControl.Visibility = Visibility.Collapsed;
                this.StopMenuAnimations();
            }
        }
        /// <summary>
        /// Reads the RDP resolution combo: "Fullscreen", "Custom" from the two text boxes, or text
        /// such as "1280x1024" split on 'x' into 1280 and 1024. It then collects paths, histories,
        /// column widths of the active layout, window position and file copy settings, and
        /// Serialize writes them all.
        /// </summary>
        private void StoreOptions()
        {
            using (CLogTrace.FunctionEntry())
            {
                ComboBoxItem ComboItem = (ComboBoxItem)this.RDPOptionsControl.RDPResolutionComboBox.SelectedItem;
                String curItem = ComboItem.Content.ToString();
                switch (curItem)
                {
                    case "Fullscreen":
                        ZENNETRAOptions.GUIOptions.IsFullScreen = true;
                        break;
                    case "Custom":
                        ZENNETRAOptions.GUIOptions.IsFullScreen = false;
                        try
                        {
                            // If the width parses but the height does not, the new width is
                            // already stored and only the height keeps its earlier value.
                            ZENNETRAOptions.GUIOptions.resWidth = Convert.ToInt32(this.RDPOptionsControl.WidthTextBox.Text);
                            ZENNETRAOptions.GUIOptions.resHeight = Convert.ToInt32(this.RDPOptionsControl.HeightTextBox.Text);
                        }
                        catch
                        {
                            MessageBox.Show("Not a number, opening RDP using previous selected resolution.");
                        }
                        break;
                    default:
                        ZENNETRAOptions.GUIOptions.IsFullScreen = false;
                        String[] splittedResolution = ComboItem.Content.ToString().Split('x');
                        ZENNETRAOptions.GUIOptions.resWidth = Convert.ToInt32(splittedResolution[0]);
                        ZENNETRAOptions.GUIOptions.resHeight = Convert.ToInt32(splittedResolution[1]);
                        break;
                }
                ZENNETRAOptions.GUIOptions.SelectedScreenIndex = this.RDPOptionsControl.RDPScreenComboBox.SelectedIndex;
                ZENNETRAOptions.GUIOptions.FileInfoPath = this.FileInfoOptionsControl.FileLocation.Text;
                ZENNETRAOptions.GUIOptions.LocalXMLPath = this.ZENNETRAOptionsControl.IFMXMLFileName.Text;
                ZENNETRAOptions.GUIOptions.NetworkXMLPath = this.ZENNETRAOptionsControl.IFMXMLNetworkPath.Text;
                ZENNETRAOptions.GUIOptions.UseNetworkXML = Convert.ToBoolean(this.ZENNETRAOptionsControl.UseNetworkPathCheckBox.IsChecked);
                // Both histories are cleared and refilled, each entry inserted at index 0, which
                // reverses the order shown in the combo boxes.
                ZENNETRAOptions.GUIOptions.QuickTagHistory.Clear();
                ZENNETRAOptions.GUIOptions.FileInfoPathHistory.Clear();
                foreach (String item in QuickTagText.Items)
                {
                    ZENNETRAOptions.GUIOptions.QuickTagHistory.Insert(0, item);
                }
                foreach (String item in this.FileInfoOptionsControl.FileLocation.Items)
                {
                    ZENNETRAOptions.GUIOptions.FileInfoPathHistory.Insert(0, item);
                }
                switch (ActiveLayout)
                {
                    case 1:
                        ZENNETRAOptions.GUIOptions.TagColumnWidth = TagColumn.Width.Value.ToString();
                        ZENNETRAOptions.GUIOptions.TagValueColumnWidth = TagValueColumn.Width.Value.ToString();
                        ZENNETRAOptions.GUIOptions.ServerColumnWidth = ServerColumn.Width.Value.ToString();
                        break;
                    case 2:
                        ZENNETRAOptions.GUIOptions.TagColumnWidthLayout2 = TagColumn.Width.Value.ToString();
                        ZENNETRAOptions.GUIOptions.TagValueColumnWidthLayout2 = TagValueColumn.Width.Value.ToString();
                        ZENNETRAOptions.GUIOptions.ServerColumnWidthLayout2 = ServerColumn.Width.Value.ToString();
                        break;
                }
                cynotor.ng.gui.windowPosition.SaveWindowSettingsWpf(this.ZENNETRA);
                ZENNETRAOptions.GUIOptions.NumberParallelFileCopySessions =
                      this.FileCopyOptionsControl.tbNrParallelFileCopySessions.Text;
                ZENNETRAOptions.GUIOptions.FileCopyTimeout =
                      this.FileCopyOptionsControl.tbFileCopyTimeout.Text;
                ZENNETRAOptions.GUIOptions.Serialize();
            }
        }
        /// <summary>
        /// Keeps the search combo as a most-recently-used list of at most 10. New non-empty text
        /// goes on top, dropping the tenth entry when full. Known text is moved to the top: items
        /// [a, b, c] with text b become [b, a, c]. The flag stops QuickTagText_SelectionChanged
        /// from rerunning the search during the reorder.
        /// </summary>
        private void StoreCustomTag()
        {
            using (CLogTrace.FunctionEntry())
            {
                IgnoreSelectionChanged = true;
                if (!QuickTagText.Items.Contains(QuickTagText.Text) && QuickTagText.Text != "")
                {
                    if (QuickTagText.Items.Count == 10)
                    {
                        QuickTagText.Items.RemoveAt(9);
                    }
                    QuickTagText.Items.Insert(0, QuickTagText.Text);
                }
                else
                {
                    if ((QuickTagTextBox != null) && (QuickTagText.Text != ""))
                    {
                        String curEntry = QuickTagText.Text;
                        int delItemIdx = QuickTagText.Items.IndexOf(curEntry);
                        QuickTagText.Items.RemoveAt(delItemIdx);
                        QuickTagText.Items.Insert(0, curEntry);
                        // After the reorder the text, caret, combo selection and LastSelectedPos
                        // are all set to the top entry.
                        QuickTagText.Text = curEntry;
                        QuickTagTextBox.SelectionStart = QuickTagTextBox.Text.Length;
                        QuickTagText.SelectedIndex = 0;
                        LastSelectedPos = 0;
                    }
                }
                IgnoreSelectionChanged = false;
            }
        }
        /// <summary>
        /// Clears the type-ahead prefix on the UI thread; the prefix is otherwise only written by
        /// PropertyList_PreviewKeyDown, also on the UI thread.
        /// </summary>
        void tmr_Elapsed(object sender, EventArgs e)
        {
            App.ExecuteOrInvoke(
                    new Action(() =>
                        {
                            RecentlyTypedTagValue = "";
                        }
                        )
                    );
        }
        /// <summary>
        /// Stops the timer first so each start gives a single pass, then highlights entries
        /// matching the current search in ServerList on the UI thread.
        /// </summary>
        void ScrollTimer_Elapsed(object sender, EventArgs e)
        {
            ScrollTimer.Stop();
            ScrollTimer.Close();
            App.ExecuteOrInvoke(new Action(() =>
                {
                    Highlighting.FindListViewItem(ServerList, _CustomTag);

                }));
        }
        /// <summary>
        /// Same refresh as typing, plus the label list and a highlight pass, but without restoring
        /// the earlier server selection; the label list handler calls this.
        /// </summary>
        public void UpdateServerlist()
        {
            _CustomTag = QuickTagText.Text;
            this.MainWindowGUI.UpdateServerList(_CustomTag, this.GetActivatedLabelSelection());
            this.MainWindowGUI.UpdatePropertyList((TagValuesFolder.TagValuesByTag)TagList.SelectedItem, _CustomTag);
            this.MainWindowGUI.UpdateTagList(CurrentlySelectedTag, _CustomTag);
            this.MainWindowGUI.UpdateLabelList();
            this.ScrollTimer.Close();
            this.ScrollTimer.Interval = 1;
            this.ScrollTimer.Start();
        }

        private void ServerList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // In WPF Key.Return and Key.Enter are the same value, so both checks match the one
            // key.
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                StartServerAction();
            }
        }

        private void NgGui_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    cynotor.ng.gui.Show();
                }
            }
        }
        /// <summary>
        /// Opens one configuration view per selected machine; NGConfigurationSingle_Click instead
        /// groups the machines into combined views.
        /// </summary>
        private void NGConfiguration_Click(object sender, RoutedEventArgs e)
        {
            this.StartNGConfig(false, false);
        }
        private void NGConfigurationSingle_Click(object sender, RoutedEventArgs e)
        {
            this.StartNGConfig(false, true);
        }

        /// <summary>
        /// Stores the configuration window's geometry as current-culture text;
        /// OpenConfigurationForSelectedMachines parses it back with Double.Parse.
        /// </summary>
        private void ConfigMainWindowInstance_Closing(object sender, CancelEventArgs e)
        {
            ZENNETRAOptions.GUIOptions.MainConfigWindowWidth = ConfigMainWindow.Instance.Width.ToString();
            ZENNETRAOptions.GUIOptions.MainConfigWindowHeight = ConfigMainWindow.Instance.Height.ToString();
            ZENNETRAOptions.GUIOptions.MainConfigWindowTop = ConfigMainWindow.Instance.Top.ToString();
            ZENNETRAOptions.GUIOptions.MainConfigWindowLeft = ConfigMainWindow.Instance.Left.ToString();
        }

        #region IMachineList Members
        /// <summary>
        /// Same case-insensitive merge as in ZENNETRA_Loaded, but a machine added here gets no
        /// Function tag.
        /// </summary>
        void IMachineList.Added(Cynotor.Config.Machines.Machine machine1)
        {
            var fm1 = MachineFolder.Instance.Machines
                                    .SingleOrDefault(x => string.Compare(x.Name, machine1.Name, true) == 0);
            if (fm1 == null)
            {
                fm1 = new ZENNETRA.Data.MachineFolder.Machine()
                {
                    Name = machine1.Name,
                    Address = machine1.Name,
                    ManagementService = machine1.ManagementService
                };
                fm1.Name = machine1.Name;
                fm1.Address = machine1.Name;
                fm1.ManagementService = machine1.ManagementService;
                MachineFolder.Instance.Machines.Add(fm1);
                return;
            }

            fm1.ManagementService = machine1.ManagementService;
        }
        #endregion

        /// <summary>
        /// Needs a selection, shown as a toast otherwise, and then opens one configuration view per
        /// selected machine.
        /// </summary>
        private void ConfigurationButton_MainClick(object sender, RoutedEventArgs e)
        {
            if (!anyServerSelected(true))
                return;

            this.StartNGConfig(false, false);
        }

        /// <summary>
        /// Opens the label configuration without needing a selection.
        /// </summary>
        private void LabelsButton_MainClick(object sender, RoutedEventArgs e)
        {
            this.StartLabelsConfiguration();
        }

        /// <summary>
        /// With FetchAll, codes 1 to 6 open fixed whole-environment trees and 0 opens nothing.
        /// Otherwise the selection's machines are opened per machine, or grouped when SingleView is
        /// set. Finally the configuration window is shown, with its saved geometry restored if it
        /// was hidden or collapsed.
        /// </summary>
        private void OpenConfigurationForSelectedMachines(bool FetchAll, bool SingleView, int ManagementService = 0)
        {
            using (CLogTrace.FunctionEntry())
            {
                if (FetchAll)
                {
                    switch (ManagementService)
                    {
                        case 0:
                            break;
                        case 1:
                            ConfigMainWindow.Instance.OpenConfig("(Live) All Config", "Live 2", new List<String> { "\\" });
                            break;
                        case 2:
                            ConfigMainWindow.Instance.OpenConfig("(Test) All Config", "Test 2", new List<String> { "\\" });
                            break;
                        case 3:
                            ConfigMainWindow.Instance.OpenConfig("(Live) All Config\\Applications", "Live 2", new List<String> { "\\Applications\\" });
                            break;
                        case 4:
                            ConfigMainWindow.Instance.OpenConfig("(Live) All Config\\Global", "Live 2", new List<String> { "\\Global\\" });
                            break;
                        case 5:
                            ConfigMainWindow.Instance.OpenConfig("(Live) All Config\\Machines", "Live 2", new List<String> { "\\Machines\\" });
                            break;
                        case 6:
                            ConfigMainWindow.Instance.OpenConfig("(Live) All Config\\Tooling", "Live 2", new List<String> { "\\Tooling\\" });
                            break;
                    }
                }
                else
                {
                    MachineFolder.Machine m = null;
                    switch (this.TabControl_ServerLists.SelectedIndex)
                    {
                        case (int)MachineListTabs.ServerList:
                            // Single with a case-insensitive comparison throws when no entry or
                            // more than one entry matches the first selected name.
                            m = MachineFolder.Instance.Machines
                                                    .Single(x => 
                                                            string.Compare(
                                                                    x.Name, 
                                                                    ((TagsByMachine)this.ServerList.SelectedItems[0]).MachineName, 
                                                                    true) == 0);
                            break;
                        case (int)MachineListTabs.BookmarkList:
                            m = MachineFolder.Instance.Machines
                                                    .Single(
                                                            x => 
                                                            string.Compare(
                                                            x.Name, 
                                                            ((IFMGUIOptions.Bookmark)this.BookmarkList.SelectedItems[0]).Machine.MachineName, 
                                                            true) == 0);
                            break;
                    }
                    // Grouped view: machines whose management service contains "Live" go into one
                    // view, all others into a second, and machines with no service are skipped.
                    // Each view takes the service of the last machine added to it: A (Live 2), B
                    // (Test 2), C (Live 2) give one view for A and C with C's service, and one for
                    // B.
                    if (SingleView)
                    {
                        List<String> strList = new List<String>();
                        String strMachineEnvType = "";
                        List<String> strList2 = new List<String>();
                        String strMachineEnvType2 = "";
                        switch (this.TabControl_ServerLists.SelectedIndex)
                        {
                            case (int)MachineListTabs.ServerList:
                                foreach (TagsByMachine machine in this.ServerList.SelectedItems)
                                {
                                    m = MachineFolder.Instance.Machines
                                                            .Single(x => string.Compare(x.Name, machine.MachineName, true) == 0);
                                    if (m.ManagementService != null)
                                    {
                                        if (m.ManagementService.Contains("Live"))
                                        {
                                            strList.Add(String.Format(@"\Machines\{0}\", m.Name));
                                            strMachineEnvType = m.ManagementService;
                                        }
                                        else
                                        {
                                            strList2.Add(String.Format(@"\Machines\{0}\", m.Name));
                                            strMachineEnvType2 = m.ManagementService;
                                        }
                                    }
                                }
                                break;
                            case (int)MachineListTabs.BookmarkList:
                                foreach (IFMGUIOptions.Bookmark bookmark in this.BookmarkList.SelectedItems)
                                {
                                    m = MachineFolder.Instance.Machines
                                                            .Single(x => string.Compare(x.Name, bookmark.Machine.MachineName, true) == 0);
                                    if (m.ManagementService != null)
                                    {
                                        if (m.ManagementService.Contains("Live"))
                                        {
                                            strList.Add(String.Format(@"\Machines\{0}\", m.Name));
                                            strMachineEnvType = m.ManagementService;
                                        }
                                        else
                                        {
                                            strList2.Add(String.Format(@"\Machines\{0}\", m.Name));
                                            strMachineEnvType2 = m.ManagementService;
                                        }
                                    }
                                }
                                break;
                        }
                        if (strList.Count > 0)
                        {
                            ConfigMainWindow.Instance.OpenConfig(@"\Machines\", strMachineEnvType, strList);
                        }
                        if (strList2.Count > 0)
                        {
                            ConfigMainWindow.Instance.OpenConfig(@"\Machines\", strMachineEnvType2, strList2);
                        }
                    }
                    else
                    {
                        // Per-machine view: a fresh one-entry path list is built for each machine
                        // and opened with that machine's own service.
                        List<String> strList2 = new List<String>();
                        switch (this.TabControl_ServerLists.SelectedIndex)
                        {
                            case (int)MachineListTabs.ServerList:
                                foreach (TagsByMachine machine in this.ServerList.SelectedItems)
                                {
                                    strList2 = new List<String>();
                                    m = MachineFolder.Instance.Machines
                                                            .Single(x => string.Compare(x.Name, machine.MachineName, true) == 0);
                                    strList2.Add(String.Format(@"\Machines\{0}\", m.Name));
                                    ConfigMainWindow.Instance.OpenConfig(m.Name, m.ManagementService, strList2);
                                }
                                break;
                            case (int)MachineListTabs.BookmarkList:
                                foreach (IFMGUIOptions.Bookmark bookmark in this.BookmarkList.SelectedItems)
                                {
                                    strList2 = new List<String>();
                                    m = MachineFolder.Instance.Machines
                                                            .Single(x => string.Compare(x.Name, bookmark.Machine.MachineName, true) == 0);
                                    strList2.Add(String.Format(@"\Machines\{0}\", m.Name));
                                    ConfigMainWindow.Instance.OpenConfig(m.Name, m.ManagementService, strList2);
                                }
                                break;
                        }
                    }
                }

                        
                // Saved geometry is applied only when the window is collapsed or hidden;
                // Double.Parse uses the current culture and throws on text it cannot read.
                if (ConfigMainWindow.Instance.Visibility == Visibility.Collapsed ||
                    ConfigMainWindow.Instance.Visibility == Visibility.Hidden)
                {
                    ConfigMainWindow.Instance.Width = Double.Parse(ZENNETRAOptions.GUIOptions.MainConfigWindowWidth);
                    ConfigMainWindow.Instance.Height = Double.Parse(ZENNETRAOptions.GUIOptions.MainConfigWindowHeight);
                    ConfigMainWindow.Instance.Top = Double.Parse(ZENNETRAOptions.GUIOptions.MainConfigWindowTop);
                    ConfigMainWindow.Instance.Left = Double.Parse(ZENNETRAOptions.GUIOptions.MainConfigWindowLeft);
                }
                ConfigMainWindow.Instance.Closing += ConfigMainWindowInstance_Closing;
                // A hidden window is just made visible; any other state, collapsed included, goes
                // through Show, Activate and un-minimizing.
                if (ConfigMainWindow.Instance.Visibility == System.Windows.Visibility.Hidden)
                {
                    ConfigMainWindow.Instance.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ConfigMainWindow.Instance.ShowInTaskbar = true;
                    ConfigMainWindow.Instance.Show();
                    ConfigMainWindow.Instance.Activate();
                    if (ConfigMainWindow.Instance.WindowState == WindowState.Minimized)
                    {
                        ConfigMainWindow.Instance.WindowState = WindowState.Normal;
                    }
                }
            }
        }
        
        private void EventLogGuardMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartEventLogGuard();
                }
            }
        }

        #region NG Config Options
        /// <summary>
        /// Code 1: the whole live configuration tree.
        /// </summary>
        private void ConfigurationSettingsMenuItemLive_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartNGConfig(true, false, 1);
                }
            }
        }

        /// <summary>
        /// Code 2: the whole test configuration tree.
        /// </summary>
        private void ConfigurationSettingsMenuItemTest_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartNGConfig(true, false, 2);
                }
            }
        }

        /// <summary>
        /// Codes 3 to 6 open single subtrees of the live configuration; this one opens the
        /// applications subtree.
        /// </summary>
        private void ConfigurationSettingsMenuItemLiveApplications_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartNGConfig(true, false, 3);
                }
            }
        }

        /// <summary>
        /// Code 4: the live global subtree.
        /// </summary>
        private void ConfigurationSettingsMenuItemLiveGlobal_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartNGConfig(true, false, 4);
                }
            }
        }

        /// <summary>
        /// Code 5: the live machines subtree.
        /// </summary>
        private void ConfigurationSettingsMenuItemLiveMachines_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartNGConfig(true, false, 5);
                }
            }
        }
        /// <summary>
        /// Code 6: the live tooling subtree.
        /// </summary>
        private void ConfigurationSettingsMenuItemLiveTooling_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.StartNGConfig(true, false, 6);
                }
            }
        }
        #endregion

        /// <summary>
        /// Middle-click opens the configuration only when MiddleClickNgConfig converts to true. The
        /// sender is the clicked list item container, so the clicked entry replaces the selection
        /// first and the per-machine view opens for it alone.
        /// </summary>
        private void ServerListItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!Convert.ToBoolean(ZENNETRAOptions.GUIOptions.MiddleClickNgConfig))
            {
                return;
            }
            if (e.ChangedButton != MouseButton.Middle)
            {
                return;
            }
            ListBoxItem lbi = (ListBoxItem)sender;
            switch (this.TabControl_ServerLists.SelectedIndex)
            {
                case (int)MachineListTabs.ServerList:
                    ServerList.SelectedItem = ServerList.ItemContainerGenerator.ItemFromContainer(lbi);
                    break;
                case (int)MachineListTabs.BookmarkList:
                    BookmarkList.SelectedItem = BookmarkList.ItemContainerGenerator.ItemFromContainer(lbi);
                    break;
            }
            this.StartNGConfig(false, false);

        }

        /// <summary>
        /// Static command; its Ctrl+Alt+T gesture is added in InitializeZENNETRA, and running it
        /// shows the test window created there.
        /// </summary>
        public static RoutedCommand ShowTestWindowCommand = new RoutedCommand();
        public void ShowTestWindowCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this._TestWindow.Show();
                }
            }
        }

        /// <summary>
        /// Static command bound to F2 in InitializeZENNETRA; running it flips between the two
        /// stored column layouts.
        /// </summary>
        public static RoutedCommand SwitchLayout = new RoutedCommand();
        private void SwitchLayoutCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    this.SwitchGUI();
                }
            }
        }
        /// <summary>
        /// StoreOptions runs first, saving the widths of the layout being left into that layout's
        /// fields. The other layout's widths are then applied, and the window position is reloaded.
        /// </summary>
        private void SwitchGUI()
        {
            switch (this.ActiveLayout)
            {
                case 1:
                    this.StoreOptions();
                    this.ActiveLayout = 2;
                    TagColumn.Width = new GridLength(Convert.ToDouble(ZENNETRAOptions.GUIOptions.TagColumnWidthLayout2), GridUnitType.Star);
                    TagValueColumn.Width = new GridLength(Convert.ToDouble(ZENNETRAOptions.GUIOptions.TagValueColumnWidthLayout2), GridUnitType.Star);
                    ServerColumn.Width = new GridLength(Convert.ToDouble(ZENNETRAOptions.GUIOptions.ServerColumnWidthLayout2), GridUnitType.Star);
                    break;
                case 2:
                    this.StoreOptions();
                    this.ActiveLayout = 1;
                    TagColumn.Width = new GridLength(Convert.ToDouble(ZENNETRAOptions.GUIOptions.TagColumnWidth), GridUnitType.Star);
                    TagValueColumn.Width = new GridLength(Convert.ToDouble(ZENNETRAOptions.GUIOptions.TagValueColumnWidth), GridUnitType.Star);
                    ServerColumn.Width = new GridLength(Convert.ToDouble(ZENNETRAOptions.GUIOptions.ServerColumnWidth), GridUnitType.Star);
                    break;
            }
            cynotor.ng.gui.windowPosition.LoadWindowSettingsWpf(this.ZENNETRA);
        }

        /// <summary>
        /// Signature used by NotifyPing to post StartPing to the dispatcher.
        /// </summary>
        public delegate void PingDelegate(string sMachine);

        /// <summary>
        /// Label status is written only after the ListBox has loaded. Deselected labels become
        /// INACTIVE and newly selected ones ACTIVE, so picking B while A is active leaves only B
        /// filtering. Selecting several clears all of them. The server list and status line are
        /// refreshed in every case.
        /// </summary>
        private void SelectMachineLabelListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                ListBox box = (ListBox)sender;
                // first time after loading make changes otherwise the changes with be made on a window without loaded info
                if (box.IsLoaded)
                {
                    if (box.SelectedItems.Count > 1)
                    {
                        // UnselectAll raises a nested SelectionChanged while this handler is still
                        // attached, and that nested call marks every removed label INACTIVE; the
                        // outer loop then finds none of the added labels still selected.
                        box.UnselectAll();
                    }
                    SelectMachineLabelListBox.SelectionChanged -= SelectMachineLabelListBox_SelectionChanged;
                    for (int i = 0; i < e.RemovedItems.Count; i++)
                    {
                        SetSelectMachineLabelListBoxItemStatus("INACTIVE", ((ZENNETRA.Data.IFMGUIOptions.ServerLabel)e.RemovedItems[i]));
                    }
                    for (int i = 0; i < e.AddedItems.Count; i++)
                    {
                        if (box.SelectedItems.Contains(e.AddedItems[i]))
                        {
                            SetSelectMachineLabelListBoxItemStatus("ACTIVE", ((ZENNETRA.Data.IFMGUIOptions.ServerLabel)e.AddedItems[i]));
                        }
                    }
                    SelectMachineLabelListBox.SelectionChanged += SelectMachineLabelListBox_SelectionChanged;
                }
                this.UpdateServerlist();
                this.UpdateServerListStatus();
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when no label is ACTIVE; status is compared ignoring
        /// case. The result goes straight to UpdateServerList as the label filter.
        /// </summary>
        private List<ZENNETRA.Data.IFMGUIOptions.ServerLabel> GetActivatedLabelSelection()
        {
            List<ZENNETRA.Data.IFMGUIOptions.ServerLabel> result = null;
            foreach (ZENNETRA.Data.IFMGUIOptions.ServerLabel item in ZENNETRAOptions.GUIOptions.ServerLabels)
            {
                if (item.status.Equals("ACTIVE", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (result == null)
                    {
                        result = new List<ZENNETRA.Data.IFMGUIOptions.ServerLabel>();
                    }
                    result.Add(item);
                }
            }
            return result;
        }
        /// <summary>
        /// Writes the status into the matching entry of the persisted label list; a label not found
        /// by IndexOf is left alone.
        /// </summary>
        private void SetSelectMachineLabelListBoxItemStatus(string status, ZENNETRA.Data.IFMGUIOptions.ServerLabel label)
        {
            int indexPos = ZENNETRAOptions.GUIOptions.ServerLabels.IndexOf(label);
            if (indexPos > -1)
            {
                ((ZENNETRA.Data.IFMGUIOptions.ServerLabel)ZENNETRAOptions.GUIOptions.ServerLabels[indexPos]).status = status;
            }
        }

        /// <summary>
        /// SelectionChanged also bubbles up from the list boxes inside the tabs, so only events
        /// raised by a TabControl save the tab index. The view model's SelectedTab is updated on
        /// every event.
        /// </summary>
        private void TabControl_ServerLists_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    if (e.Source is TabControl)
                    {
                        TabControl tab = (TabControl)sender;
                        ZENNETRAOptions.GUIOptions.SelectedTab = tab.SelectedIndex.ToString();
                    }
                    _vm.SelectedTab = (MachineListTabs)this.TabControl_ServerLists.SelectedIndex;
                }
            }
        }
    #region internals
        /// <summary>
        /// The values 0 and 1 equal the tab indexes; every switch on
        /// TabControl_ServerLists.SelectedIndex compares against these casts.
        /// </summary>
        public enum MachineListTabs
        {
            ServerList,
            BookmarkList,
        }
        /// <summary>
        /// 1 or 2; chooses which set of stored column widths StoreOptions writes and SwitchGUI
        /// reads.
        /// </summary>
        private int ActiveLayout;
        private TestWindow _TestWindow;
        /// <summary>
        /// Position in the search dropdown to select on the next arrow key; set in PreviewKeyDown
        /// and StoreCustomTag, applied in KeyUp.
        /// </summary>
        public static int LastSelectedPos = 0;
        /// <summary>
        /// Set on Return in QuickTagText_PreviewKeyDown and read in QuickTagText_KeyUp to tell
        /// whether Return picked an entry from the open dropdown.
        /// </summary>
        public static Boolean DropOpen = false;
        /// <summary>
        /// True only while StoreCustomTag reorders the history entries.
        /// </summary>
        private Boolean IgnoreSelectionChanged = false;
        /// <summary>
        /// The single ping window, or null when none is open.
        /// </summary>
        private PingWindow pw;
        /// <summary>
        /// Written by UpdateServerListStatus and KeyUp, and read by the search dropdown's arrow
        /// logic in PreviewKeyDown.
        /// </summary>
        private int SelectedIndex;
        CollectionViewSource BookmarksViewSource;
        /// <summary>
        /// Positions of the selected server entries, recorded by UpdateServerListStatus.
        /// </summary>
        List<int> SelectedIndexes = new List<int>();
        /// <summary>
        /// Remembered server selection, restored by QuickTagText_TextChanged after each refilter.
        /// </summary>
        List<TagsByMachine> SelectedItems = new List<TagsByMachine>();
        /// <summary>
        /// Type-ahead prefix for the value list, cleared by tmr_Elapsed one second after the last
        /// key.
        /// </summary>
        static String RecentlyTypedTagValue = "";
        /// <summary>
        /// Time of the last accepted scroll event, for the 50 ms throttle.
        /// </summary>
        private DateTime LastScrollTime;
        private System.Windows.Media.Animation.Storyboard FileInfoOpenOptions;
        private System.Windows.Media.Animation.Storyboard FileInfoCloseOptions;
        private System.Windows.Media.Animation.Storyboard RemoteDesktopOpenOptions;
        private System.Windows.Media.Animation.Storyboard RemoteDesktopCloseOptions;
        private System.Windows.Media.Animation.Storyboard NetUseOpenOptions;
        private System.Windows.Media.Animation.Storyboard NetUseCloseOptions;
        private System.Windows.Media.Animation.Storyboard FileManagerOpenOptions;
        private System.Windows.Media.Animation.Storyboard FileManagerCloseOptions;
        private System.Windows.Media.Animation.Storyboard ZENNETRAOptionsOpenOptions;
        private System.Windows.Media.Animation.Storyboard ZENNETRAOptionsCloseOptions;
        /// <summary>
        /// Modal wait window shown by ZENNETRA_Closing and closed by IThreadsThatAreBusy.Empty.
        /// </summary>
        private WaitingWindow ww;
        private GUI MainWindowGUI;
        private System.Windows.Forms.NotifyIcon _MyNotifyIcon;
        private ViewModel _vm;
        /// <summary>
        /// Inner text box of the search combo; null until ZENNETRA_Loaded finds it.
        /// </summary>
        private TextBox QuickTagTextBox;
    #endregion
    }
}
