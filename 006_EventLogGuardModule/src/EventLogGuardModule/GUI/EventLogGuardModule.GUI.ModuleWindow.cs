/*
 * Edits an event-log guard configuration in a WPF window where event logs hold sources, sources
 * hold events, and events hold Fcrs, each level picked in its own list. Selecting an item at one
 * level points the next level's CollectionViewSource at that item's child collection, enables that
 * level's controls and clears its selection, so changes cascade downward. The module supplies the
 * configuration, and Module_ConfigLoaded rebinds the window and rebuilds the Show Events menu each
 * time it fires. Add and remove buttons change the bound collections directly. File commands load,
 * create and save through the module, and closing offers to save when the configuration differs
 * from the original.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using EventLogGuardModule.GUI.ViewObjects;

namespace EventLogGuardModule.GUI {
    #pragma warning disable 1591
    
    
    /// <summary>
    /// ModuleWindow
    /// </summary>
    public class ModuleWindow : global::MahApps.Metro.Controls.MetroWindow, global::System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// View sources looked up from the window resources in the constructor. Each one feeds one
        /// list; its Source is swapped as the parent selection changes and set to null when nothing
        /// is selected above it.
        /// </summary>
        private readonly CollectionViewSource EventLogsViewSource;
        private readonly CollectionViewSource SourcesViewSource;
        private readonly CollectionViewSource EventsViewSource;
        private readonly CollectionViewSource EventFcrsViewSource;
        private readonly CollectionViewSource FcrProcessesViewSource;
        /// <summary>
        /// Owner of the configuration, the current file path and the load, save and new operations;
        /// the window only edits the objects the module exposes.
        /// </summary>
        private readonly EventLogGuardModule Module;
        /// <summary>
        /// Caption format with a {0} placeholder for string.Format.
        /// </summary>
        public const string WindowText = "EventLogGuard Configuration - {0}";
        /// <summary>
        /// The single help window, or null when none is open. HelpWindow_Closed resets it because a
        /// closed WPF window cannot be shown again.
        /// </summary>
        private HelpWindow HelpWindow;
        /// <summary>
        /// Open event viewer windows keyed by event log name, so a second click on the same menu
        /// entry reuses the open window instead of creating another.
        /// </summary>
        private readonly Dictionary<string, ShowEventsWindow> EventsWindows = new Dictionary<string, ShowEventsWindow>();
        
        
        #line 568 "../../../../GUI/ModuleWindow.xaml"
        /// <summary>
        /// Control fields filled in by Connect according to the connection id of the matching XAML
        /// element. They are null until InitializeComponent has run.
        /// </summary>
        internal global::System.Windows.Controls.Menu MenuStrip;
        
        #line default
        #line hidden
        
        
        #line 571 "../../../../GUI/ModuleWindow.xaml"
        /// <summary>
        /// Parent menu whose children are rebuilt from the configuration's event logs, one child
        /// per log with the log object in its Tag.
        /// </summary>
        internal global::System.Windows.Controls.MenuItem itShowEvents;
        
        #line default
        #line hidden
        
        
        #line 576 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.CheckBox ckTraceEnabled;
        
        #line default
        #line hidden
        
        
        #line 579 "../../../../GUI/ModuleWindow.xaml"
        /// <summary>
        /// Container toggled by Enable so that all editing controls inside it can be turned on or
        /// off together.
        /// </summary>
        internal global::System.Windows.Controls.Grid gdMain;
        
        #line default
        #line hidden
        
        
        #line 582 "../../../../GUI/ModuleWindow.xaml"
        /// <summary>
        /// Top level of the cascade; its selection drives the sources list.
        /// </summary>
        internal global::System.Windows.Controls.ComboBox cbEventLogs;
        
        #line default
        #line hidden
        
        
        #line 587 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.Button btAddEventLog;
        
        #line default
        #line hidden
        
        
        #line 588 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.Button btRemoveEventLog;
        
        #line default
        #line hidden
        
        
        #line 595 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.ComboBox cbSources;
        
        #line default
        #line hidden
        
        
        #line 600 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.Button btAddSource;
        
        #line default
        #line hidden
        
        
        #line 601 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.Button btRemoveSource;
        
        #line default
        #line hidden
        
        
        #line 603 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.CheckBox ckSourceDisabled;
        
        #line default
        #line hidden
        
        
        #line 605 "../../../../GUI/ModuleWindow.xaml"
        /// <summary>
        /// Bound to whatever DataContext cbSources_SelectionChanged assigns, which is the selected
        /// source or null.
        /// </summary>
        internal global::System.Windows.Controls.ComboBox cbSourceFcrProcess;
        
        #line default
        #line hidden
        
        
        #line 609 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.GroupBox gbAllEvents;
        
        #line default
        #line hidden
        
        
        #line 611 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.CheckBox ckAllEventsError;
        
        #line default
        #line hidden
        
        
        #line 613 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.CheckBox ckAllEventsWarning;
        
        #line default
        #line hidden
        
        
        #line 615 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.CheckBox ckAllEventsInformation;
        
        #line default
        #line hidden
        
        
        #line 618 "../../../../GUI/ModuleWindow.xaml"
        /// <summary>
        /// Third level of the cascade; its selection drives the Fcr list and the event's disabled
        /// checkbox.
        /// </summary>
        internal global::System.Windows.Controls.ComboBox cbEvents;
        
        #line default
        #line hidden
        
        
        #line 623 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.Button btAddEvent;
        
        #line default
        #line hidden
        
        
        #line 624 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.Button btRemoveEvent;
        
        #line default
        #line hidden
        
        
        #line 626 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.CheckBox ckEventDisabled;
        
        #line default
        #line hidden
        
        
        #line 630 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.GroupBox gbFcrs;
        
        #line default
        #line hidden
        
        
        #line 632 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.Button btAddFcr;
        
        #line default
        #line hidden
        
        
        #line 633 "../../../../GUI/ModuleWindow.xaml"
        internal global::System.Windows.Controls.Button btRemoveFcr;
        
        #line default
        #line hidden
        
        
        #line 634 "../../../../GUI/ModuleWindow.xaml"
        /// <summary>
        /// Despite its prefix this is a ListView. Its selection enables the remove button, and
        /// double-clicking it opens the Fcr editor.
        /// </summary>
        internal global::System.Windows.Controls.ListView cbFcrs;
        
        #line default
        #line hidden
        
        /// <summary>
        /// Set on the first InitializeComponent call so the XAML is loaded only once per instance.
        /// </summary>
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent has to run first, because FindResource can only see the resources
        /// after the XAML is loaded, and FindResource throws if a key is missing. The Fcr process
        /// list is bound once here from the module's store, while the event log list is bound later
        /// in Module_ConfigLoaded each time a configuration arrives.
        /// </summary>
        public ModuleWindow(EventLogGuardModule Module) {
            InitializeComponent();
            this.Module = Module;
            // Subscribed before any configuration is loaded, so the first load also populates the
            // window.
            this.Module.ConfigLoaded += Module_ConfigLoaded;
            // Hooked here rather than in XAML; the prompt to save and the cleanup of child windows
            // depend on it.
            Closing += Window_Closing;
            EventLogsViewSource = (CollectionViewSource)FindResource("EventLogsViewSource");
            SourcesViewSource = (CollectionViewSource)FindResource("SourcesViewSource");
            EventsViewSource = (CollectionViewSource)FindResource("EventsViewSource");
            EventFcrsViewSource = (CollectionViewSource)FindResource("EventFcrsViewSource");
            FcrProcessesViewSource = (CollectionViewSource)FindResource("FcrProcessesViewSource");
            FcrProcessesViewSource.Source = Module.SrConfigStore.FcrProcesses;
        }
        
        /// <summary>
        /// Rebinds the window to the module's current configuration. The DataContext serves the
        /// window-level bindings, EventLogsViewSource feeds the top list, and clearing the
        /// selection resets the lower levels.
        /// </summary>
        private void Module_ConfigLoaded(object sender, EventArgs e) {
            DataContext = Module.Config;
            EventLogsViewSource.Source = Module.Config.EventLogs;
            // If a log was selected, this fires cbEventLogs_SelectionChanged, which unbinds the
            // sources and in turn clears the events and Fcrs. If nothing was selected, no event
            // fires and the lower levels keep their current state.
            cbEventLogs.SelectedItem = null;
            // The menu is rebuilt from scratch on each load, so logs from a previous configuration
            // do not remain. Example: a configuration with two logs yields exactly two entries.
            itShowEvents.Items.Clear();
            foreach (ViewEventLog eventLog in Module.Config.EventLogs) {
                MenuItem item = new MenuItem();
                item.Header = eventLog.Name;
                item.Click += ShowEventLog_Click;
                // The Tag carries the log object itself. ShowEventLog_Click reads it back, and
                // btRemoveEventLog_Click matches on it by reference.
                item.Tag = eventLog;
                itShowEvents.Items.Add(item);
            }
        }
        
        /// <summary>
        /// Opens the viewer for the log stored in the clicked item's Tag, creating it only when no
        /// window for that log name is in EventsWindows.
        /// </summary>
        private void ShowEventLog_Click(object sender, RoutedEventArgs e) {
            ViewEventLog eventLog = (ViewEventLog)((MenuItem)sender).Tag;
            ShowEventsWindow eventsWindow;
            if (!EventsWindows.TryGetValue(eventLog.Name, out eventsWindow)) {
                eventsWindow = new ShowEventsWindow(Module, this, eventLog);
                // The Closed handler removes the dictionary entry, so a later click builds a fresh
                // window instead of calling Show on a closed one.
                eventsWindow.Closed += ShowEventsWindow_Closed;
                EventsWindows.Add(eventLog.Name, eventsWindow);
            }
            // For a window that already exists this shows it again without creating a second one.
            eventsWindow.Show();
        }
        
        /// <summary>
        /// Drops the closed viewer from EventsWindows by its log name and detaches the handler so
        /// the window object holds no reference back to this one.
        /// </summary>
        private void ShowEventsWindow_Closed(object sender, EventArgs e) {
            ShowEventsWindow eventsWindow = (ShowEventsWindow)sender;
            EventsWindows.Remove(eventsWindow.EventLog.Name);
            eventsWindow.Closed -= ShowEventsWindow_Closed;
        }
        
        /// <summary>
        /// Enables or disables gdMain and with it every control inside that grid.
        /// </summary>
        public void Enable(bool Enabled) {
            gdMain.IsEnabled = Enabled;
        }
        
        /// <summary>
        /// First step of the cascade. A selected log binds its Sources and enables the source
        /// controls; no selection unbinds them and disables removal of the log.
        /// </summary>
        private void cbEventLogs_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (cbEventLogs.SelectedItem != null) {
                SourcesViewSource.Source = ((ViewEventLog)cbEventLogs.SelectedItem).Sources;
                btRemoveEventLog.IsEnabled = true;
                btAddSource.IsEnabled = true;
                cbSources.IsEnabled = true;
            } else {
                SourcesViewSource.Source = null;
                btRemoveEventLog.IsEnabled = false;
                btAddSource.IsEnabled = false;
                cbSources.IsEnabled = false;
            }
            // Clearing the source selection pushes the reset down through
            // cbSources_SelectionChanged to the events and Fcrs whenever a source was selected.
            cbSources.SelectedItem = null;
        }
        
        /// <summary>
        /// Gives the source-level checkboxes, the process combo and the all-events group the
        /// selected source as their DataContext, so their bindings edit that source directly. It
        /// also binds the events list to the source's Events.
        /// </summary>
        private void cbSources_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (cbSources.SelectedItem != null) {
                cbSourceFcrProcess.IsEnabled = true;
                cbSourceFcrProcess.DataContext = cbSources.SelectedItem;
                ckSourceDisabled.IsEnabled = true;
                ckSourceDisabled.DataContext = cbSources.SelectedItem;
                gbAllEvents.DataContext = cbSources.SelectedItem;
                ckAllEventsWarning.DataContext = cbSources.SelectedItem;
                ckAllEventsInformation.DataContext = cbSources.SelectedItem;
                EventsViewSource.Source = ((ViewSource)cbSources.SelectedItem).Events;
                btRemoveSource.IsEnabled = true;
                btAddEvent.IsEnabled = true;
                cbEvents.IsEnabled = true;
                gbAllEvents.IsEnabled = true;
            } else {
                cbSourceFcrProcess.IsEnabled = false;
                cbSourceFcrProcess.DataContext = null;
                ckSourceDisabled.IsEnabled = false;
                ckSourceDisabled.DataContext = null;
                EventsViewSource.Source = null;
                btRemoveSource.IsEnabled = false;
                btAddEvent.IsEnabled = false;
                cbEvents.IsEnabled = false;
                gbAllEvents.IsEnabled = false;
                gbAllEvents.DataContext = null;
            }
            // Continues the cascade to the event level; cbEvents_SelectionChanged fires only if an
            // event was selected.
            cbEvents.SelectedItem = null;
        }
        
        /// <summary>
        /// Binds the Fcr list to the selected event's Fcrs and enables the event checkbox, event
        /// removal and Fcr adding. With no selection these are unbound and disabled.
        /// </summary>
        private void cbEvents_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (cbEvents.SelectedItem != null) {
                ckEventDisabled.IsEnabled = true;
                ckEventDisabled.DataContext = cbEvents.SelectedItem;
                EventFcrsViewSource.Source = ((ViewEvent)cbEvents.SelectedItem).Fcrs;
                btRemoveEvent.IsEnabled = true;
                btAddFcr.IsEnabled = true;
            } else {
                ckEventDisabled.IsEnabled = false;
                ckEventDisabled.DataContext = null;
                EventFcrsViewSource.Source = null;
                btRemoveEvent.IsEnabled = false;
                btAddFcr.IsEnabled = false;
            }
            // Clears the Fcr selection, which disables btRemoveFcr through
            // cbFcrs_SelectionChanged.
            cbFcrs.SelectedItem = null;
        }
        
        private void cbFcrs_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Removing an Fcr is allowed only while one is selected.
            btRemoveFcr.IsEnabled = cbFcrs.SelectedItem != null;
        }
        
        /// <summary>
        /// Asks for a log name in a modal dialog and adds a new log unless the dialog is cancelled
        /// or the name already exists.
        /// </summary>
        private void btAddEventLog_Click(object sender, RoutedEventArgs e) {
            AddEventLogWindow Window = new AddEventLogWindow(Module) { Owner = this };
            if (Window.ShowDialog() != true) {
                return;
            }
            // The comparison ignores case. Example: entering "application" while "Application"
            // exists makes the count 1, and the method returns without adding anything or saying
            // why.
            if (Module.Config.EventLogs.Count(existing => string.Compare(existing.Name, Window.EventLogName, true) == 0) != 0) {
                return;
            }
            ViewEventLog eventLog = new ViewEventLog(Module.Config) { Name = Window.EventLogName };
            Module.Config.EventLogs.Add(eventLog);
            // Selecting the new log triggers the cascade, which enables its source controls at
            // once.
            cbEventLogs.SelectedItem = eventLog;
            // Adds the same kind of menu entry that Module_ConfigLoaded builds, so the viewer menu
            // stays in step with the list without a reload.
            MenuItem item = new MenuItem();
            item.Header = eventLog.Name;
            item.Click += ShowEventLog_Click;
            item.Tag = eventLog;
            itShowEvents.Items.Add(item);
        }
        
        /// <summary>
        /// After a Yes answer, removes the selected log together with its viewer menu entry; any
        /// other answer leaves everything unchanged.
        /// </summary>
        private void btRemoveEventLog_Click(object sender, RoutedEventArgs e) {
            if (CYNOTOR.CustomControls.MessageBox.Show("Are you sure you want to delete this EventLog?", "Delete EventLog", CYNOTOR.CustomControls.MessageBoxButtons.YesNo, this, null) != CYNOTOR.CustomControls.MessageBoxResult.Yes) {
                return;
            }
            ViewEventLog eventLog = (ViewEventLog)cbEventLogs.SelectedItem;
            MenuItem found = null;
            // Finds the entry by reference equality on the Tag, which holds the exact log object
            // assigned when the entry was created.
            foreach (MenuItem item in itShowEvents.Items) {
                if (item.Tag == eventLog) {
                    found = item;
                    break;
                }
            }
            if (found != null) {
                // The click handler is detached before the entry is dropped from the menu.
                found.Click -= ShowEventLog_Click;
                itShowEvents.Items.Remove(found);
            }
            Module.Config.EventLogs.Remove(eventLog);
        }
        
        /// <summary>
        /// Adds a source to the selected log. Per-source settings come from the dialog, and the new
        /// source starts with Disabled set to false.
        /// </summary>
        private void btAddSource_Click(object sender, RoutedEventArgs e) {
            ViewEventLog eventLog = (ViewEventLog)cbEventLogs.SelectedItem;
            AddEventSourceWindow window = new AddEventSourceWindow(Module, eventLog, null) { Owner = this };
            if (window.ShowDialog() != true) {
                return;
            }
            ViewSource source = new ViewSource(eventLog) { Name = window.SourceName, Disabled = false, FcrProcess = window.FcrProcess, AllEvents = string.Empty };
            eventLog.Sources.Add(source);
            // Selecting the new source binds its empty Events list and enables the event controls.
            cbSources.SelectedItem = source;
        }
        
        /// <summary>
        /// Removes the selected source from the selected log only after a Yes answer. The button is
        /// enabled only while a source is selected.
        /// </summary>
        private void btRemoveSource_Click(object sender, RoutedEventArgs e) {
            if (CYNOTOR.CustomControls.MessageBox.Show("Are you sure you want to delete this Source?", "Delete Source", CYNOTOR.CustomControls.MessageBoxButtons.YesNo, this, null) == CYNOTOR.CustomControls.MessageBoxResult.Yes) {
                ((ViewEventLog)cbEventLogs.SelectedItem).Sources.Remove((ViewSource)cbSources.SelectedItem);
            }
        }
        
        /// <summary>
        /// Adds an event with the ID entered in the dialog to the selected source; the new event
        /// starts enabled and becomes the selection.
        /// </summary>
        private void btAddEvent_Click(object sender, RoutedEventArgs e) {
            ViewSource source = (ViewSource)cbSources.SelectedItem;
            AddEventWindow window = new AddEventWindow() { Owner = this };
            if (window.ShowDialog() != true) {
                return;
            }
            ViewEvent newEvent = new ViewEvent(source) { Disabled = false, EventID = window.EventID };
            source.Events.Add(newEvent);
            cbEvents.SelectedItem = newEvent;
        }
        
        /// <summary>
        /// Removes the selected event from the selected source after a Yes answer.
        /// </summary>
        private void btRemoveEvent_Click(object sender, RoutedEventArgs e) {
            if (CYNOTOR.CustomControls.MessageBox.Show("Are you sure you want to delete this Event?", "Delete Event", CYNOTOR.CustomControls.MessageBoxButtons.YesNo, this, null) == CYNOTOR.CustomControls.MessageBoxResult.Yes) {
                ((ViewSource)cbSources.SelectedItem).Events.Remove((ViewEvent)cbEvents.SelectedItem);
            }
        }
        
        /// <summary>
        /// The Fcr object is created before the dialog opens and handed to it for editing. It joins
        /// the event's Fcrs only when the dialog returns true, so a cancelled dialog leaves the
        /// configuration unchanged.
        /// </summary>
        private void btAddFcr_Click(object sender, RoutedEventArgs e) {
            ViewSource source = (ViewSource)cbSources.SelectedItem;
            ViewEvent selectedEvent = (ViewEvent)cbEvents.SelectedItem;
            ViewEventFcr fcr = new ViewEventFcr(selectedEvent);
            // The last argument is true here and in the clone path, and false in EditFcr.
            Window window = new AddEventFcrWindow(Module, source, selectedEvent, fcr, true);
            window.Owner = this;
            if (window.ShowDialog() != true) {
                return;
            }
            selectedEvent.Fcrs.Add(fcr);
            // Runs after the add so the configuration-wide check sees the new Fcr. The jump
            // command later reads AttachedFcrs on each Fcr.
            Module.Config.CheckAttachedFcrs();
        }
        
        /// <summary>
        /// Removes the selected Fcr from the selected event after a Yes answer. Unlike adding or
        /// cloning, no CheckAttachedFcrs call follows.
        /// </summary>
        private void btRemoveFcr_Click(object sender, RoutedEventArgs e) {
            if (CYNOTOR.CustomControls.MessageBox.Show("Are you sure you want to delete this FCR?", "Delete FCR", CYNOTOR.CustomControls.MessageBoxButtons.YesNo, this, null) == CYNOTOR.CustomControls.MessageBoxResult.Yes) {
                ((ViewEvent)cbEvents.SelectedItem).Fcrs.Remove((ViewEventFcr)cbFcrs.SelectedItem);
            }
        }
        
        /// <summary>
        /// Open is always available. Marking the event handled stops it from routing further.
        /// </summary>
        private void CommandOpen_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        /// <summary>
        /// Chooses the starting folder for the file dialogs in three steps: the target machine's
        /// admin share c$ with a fixed subfolder, then the share root, then the process's current
        /// directory.
        /// </summary>
        private string GetDefaultPath() {
            // Example: MachineName "SRV01" gives \\SRV01\c$. If that path does not exist or cannot
            // be reached, Directory.Exists returns false and the current directory is used.
            string adminShare = string.Format("\\\\{0}\\c$", Module.MachineName);
            if (!System.IO.Directory.Exists(adminShare)) {
                return Environment.CurrentDirectory;
            }
            if (!System.IO.Directory.Exists(string.Format("{0}\\opentsp", adminShare))) {
                return adminShare;
            }
            return string.Format("{0}\\opentsp", adminShare);
        }
        
        /// <summary>
        /// Lets the user pick an XML file and hands its path to the module to load. The window
        /// rebinds only through Module_ConfigLoaded.
        /// </summary>
        private void CommandOpen_Executed(object sender, ExecutedRoutedEventArgs e) {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "EventLogGuard Configuration|*.xml";
            dialog.FileName = "EventLogGuard.xml";
            dialog.InitialDirectory = GetDefaultPath();
            if (dialog.ShowDialog(this) == true) {
                // The busy cursor is shown while the load runs on the UI thread, and the previous
                // cursor is put back afterwards.
                Cursor previousCursor = Cursor;
                Cursor = Cursors.AppStarting;
                Module.LoadConfig(dialog.FileName);
                Cursor = previousCursor;
            }
            e.Handled = true;
        }
        
        private void CommandSave_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        /// <summary>
        /// Called both by the command binding and directly from Window_Closing with e set to null,
        /// which is why e is checked before use. The save runs under the shared lock that
        /// cynotor.ng.synchronization returns.
        /// </summary>
        private void CommandSave_Executed(object sender, ExecutedRoutedEventArgs e) {
            // Saving to the current file holds the same shared lock as the Save As path, so
            // neither save overlaps other code that locks the same object.
            lock (cynotor.ng.synchronization) {
                Module.SaveConfig();
                if (e != null) {
                    e.Handled = true;
                }
            }
        }
        
        private void CommandSaveAs_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        /// <summary>
        /// Saves to a path the user picks, starting in the same default folder as Open. Nothing is
        /// saved if the dialog is cancelled.
        /// </summary>
        private void CommandSaveAs_Executed(object sender, ExecutedRoutedEventArgs e) {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "EventLogGuard Configuration|*.xml";
            dialog.InitialDirectory = GetDefaultPath();
            dialog.FileName = "EventLogGuard.xml";
            if (dialog.ShowDialog() == true) {
                // The busy cursor is switched inside the lock, so it stays visible while the save
                // waits for the lock and while it runs.
                lock (cynotor.ng.synchronization) {
                    Cursor previousCursor = Cursor;
                    Cursor = Cursors.AppStarting;
                    Module.SaveConfig(dialog.FileName);
                    Cursor = previousCursor;
                }
            }
            // Checked in the same way as CommandSave_Executed, so e may be null.
            if (e != null) {
                e.Handled = true;
            }
        }
        
        private void CommandNew_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        /// <summary>
        /// Clears the module's current file path, then has it build an empty configuration, so the
        /// previous path no longer remains on the module.
        /// </summary>
        private void CommandNew_Executed(object sender, ExecutedRoutedEventArgs e) {
            Module.CurrentFile = null;
            Module.NewConfig();
            e.Handled = true;
        }
        
        /// <summary>
        /// Shows the help window modelessly, creating it only when none is open. Giving it this
        /// window as Owner makes CloseWindows close it on exit.
        /// </summary>
        private void CommandHelp_Executed(object sender, ExecutedRoutedEventArgs e) {
            if (this.HelpWindow == null) {
                this.HelpWindow = new HelpWindow() { Owner = this };
                this.HelpWindow.Closed += HelpWindow_Closed;
            }
            this.HelpWindow.Show();
        }
        
        /// <summary>
        /// Moves the selection to the Fcr attached to the selected one. The log, source, event and
        /// Fcr are set in that order because each parent's SelectionChanged rebinds the child list
        /// and clears its selection; setting a child first would be wiped out.
        /// </summary>
        private void CommandJumpToAttachedFcr_Executed(object sender, ExecutedRoutedEventArgs e) {
            ViewEventFcr fcr = (ViewEventFcr)cbFcrs.SelectedItem;
            // With exactly one attached Fcr no choice is needed, so it is selected directly
            // through its parent chain.
            if (fcr.AttachedFcrs.Count == 1) {
                ViewEventFcr attached = fcr.AttachedFcrs[0];
                cbEventLogs.SelectedItem = attached.ViewEvent.ViewSource.ViewEventLog;
                cbSources.SelectedItem = attached.ViewEvent.ViewSource;
                cbEvents.SelectedItem = attached.ViewEvent;
                cbFcrs.SelectedItem = attached;
                return;
            }
            // With several attached Fcrs the user picks one in a dialog; cancelling leaves the
            // current selection. A count of zero does nothing, and CanExecute already blocks that
            // case.
            if (fcr.AttachedFcrs.Count > 1) {
                SelectAttachedFcrWindow window = new SelectAttachedFcrWindow(fcr.AttachedFcrs) { Owner = this };
                if (window.ShowDialog() == true) {
                    cbEventLogs.SelectedItem = window.SelectedFcr.ViewEvent.ViewSource.ViewEventLog;
                    cbSources.SelectedItem = window.SelectedFcr.ViewEvent.ViewSource;
                    cbEvents.SelectedItem = window.SelectedFcr.ViewEvent;
                    cbFcrs.SelectedItem = window.SelectedFcr;
                }
            }
        }
        
        /// <summary>
        /// The jump command is enabled only when an Fcr is selected and its AttachedFcrs list
        /// exists and is not empty.
        /// </summary>
        private void CommandJumpToAttachedFcr_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            ViewEventFcr fcr = (ViewEventFcr)cbFcrs.SelectedItem;
            e.CanExecute = fcr != null && fcr.AttachedFcrs != null && fcr.AttachedFcrs.Count > 0;
        }
        
        /// <summary>
        /// Resets the field so the next help command creates a new window.
        /// </summary>
        private void HelpWindow_Closed(object sender, EventArgs e) {
            this.HelpWindow = null;
        }
        
        /// <summary>
        /// Double-clicking the list opens the editor for the selected Fcr.
        /// </summary>
        private void FcrDoubleClickedHandler(object sender, MouseButtonEventArgs e) {
            EditFcr((ViewEventFcr)cbFcrs.SelectedItem);
        }
        
        private void itEditFcr_Click(object sender, RoutedEventArgs e) {
            EditFcr((ViewEventFcr)cbFcrs.SelectedItem);
        }
        
        /// <summary>
        /// Copies the selected Fcr, opens the copy in the add dialog, and adds it to the selected
        /// event only when the dialog returns true.
        /// </summary>
        private void itCloneFcr_Click(object sender, RoutedEventArgs e) {
            ViewEventFcr original = (ViewEventFcr)cbFcrs.SelectedItem;
            ViewSource source = (ViewSource)cbSources.SelectedItem;
            ViewEvent selectedEvent = (ViewEvent)cbEvents.SelectedItem;
            // The clone gets the original's ViewEvent as its parent and copies the scalar
            // properties; AttachedFcrs is not copied.
            ViewEventFcr clone = new ViewEventFcr(original.ViewEvent) {
                Comment = original.Comment,
                Description = original.Description,
                Disabled = original.Disabled,
                EventType = original.EventType,
                FcrError = original.FcrError,
                FcrType = original.FcrType
            };
            // Each field is rebuilt with the clone as its parent, so editing the clone's fields in
            // the dialog does not change the original's field objects.
            foreach (ViewEventFcrField field in original.FcrFields) {
                clone.FcrFields.Add(new ViewEventFcrField(clone) { FcrField = field.FcrField, IsKeyField = field.IsKeyField, Value = field.Value });
            }
            Window window = new AddEventFcrWindow(Module, source, selectedEvent, clone, true);
            window.Owner = this;
            if (window.ShowDialog() != true) {
                return;
            }
            selectedEvent.Fcrs.Add(clone);
            // Rechecks attachments after the clone joins the event, as in btAddFcr_Click.
            Module.Config.CheckAttachedFcrs();
        }
        
        /// <summary>
        /// Opens the dialog on the existing Fcr object rather than a copy. The dialog result is
        /// ignored, nothing is added, and CheckAttachedFcrs is not called.
        /// </summary>
        private void EditFcr(ViewEventFcr Fcr) {
            ViewSource source = (ViewSource)cbSources.SelectedItem;
            ViewEvent selectedEvent = (ViewEvent)cbEvents.SelectedItem;
            Window window = new AddEventFcrWindow(Module, source, selectedEvent, Fcr, false);
            window.Owner = this;
            window.ShowDialog();
        }
        
        /// <summary>
        /// Offers to save when a configuration is loaded and ConfigEquals reports a difference from
        /// OriginalConfig. Yes saves and then closes, No closes without saving, and Cancel keeps
        /// the window open.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e) {
            if (Module.Config != null && !Module.Config.ConfigEquals(Module.OriginalConfig)) {
                switch (CYNOTOR.CustomControls.MessageBox.Show("Do you want to save the configuration?", "Save changes", CYNOTOR.CustomControls.MessageBoxButtons.YesNoCancel, this, null)) {
                case CYNOTOR.CustomControls.MessageBoxResult.Yes:
                    // Passing null for e is supported, because CommandSave_Executed checks it
                    // before use.
                    CommandSave_Executed(this, null);
                    break;
                case CYNOTOR.CustomControls.MessageBoxResult.Cancel:
                    e.Cancel = true;
                    break;
                }
            }
            // Cleanup runs only when the close goes ahead, so a cancelled close leaves the child
            // windows open.
            if (!e.Cancel) {
                // Owned windows, such as the help window and any open dialog owners, are closed
                // recursively before this window finishes closing.
                CloseWindows(this);
                foreach (ShowEventsWindow eventsWindow in EventsWindows.Values) {
                    // The Closed handler is detached first because it removes entries from
                    // EventsWindows. Running it here would change the dictionary during the
                    // foreach and throw an InvalidOperationException.
                    eventsWindow.Closed -= ShowEventsWindow_Closed;
                    eventsWindow.Close();
                }
                // The dictionary is emptied once all viewers are closed.
                EventsWindows.Clear();
            }
        }
        
        /// <summary>
        /// Depth-first: each owned window first closes its own owned windows and is then closed
        /// itself.
        /// </summary>
        private void CloseWindows(Window Window) {
            foreach (Window owned in Window.OwnedWindows) {
                CloseWindows(owned);
                owned.Close();
            }
        }
        
        /// <summary>
        /// Close raises Closing, so the menu command goes through the same save prompt and cleanup
        /// as closing the window directly.
        /// </summary>
        private void CommandClose_Executed(object sender, ExecutedRoutedEventArgs e) {
            Close();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/EventLogGuardModule;component/gui/modulewindow.xaml", System.UriKind.Relative);
            
            #line 1 "../../../../GUI/ModuleWindow.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Called while the XAML loads, once per element that has a connection id. It wires each id
        /// to a field, an event handler, or both.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            // Ids 1 and 2 are the Edit and Clone menu items, probably in the Fcr list's context
            // menu, and are wired to their click handlers.
            case 1:
            
            #line 524 "../../../../GUI/ModuleWindow.xaml"
            ((global::System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.itEditFcr_Click);
            
            #line default
            #line hidden
            return;
            case 2:
            
            #line 525 "../../../../GUI/ModuleWindow.xaml"
            ((global::System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.itCloneFcr_Click);
            
            #line default
            #line hidden
            return;
            // Ids 3 to 9 are command bindings. Help (7) and Close (9) get only an Executed
            // handler, and WPF treats a binding that has an Executed handler but no CanExecute
            // handler as executable.
            case 3:
            
            #line 461 "../../../../GUI/ModuleWindow.xaml"
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CommandNew_Executed);
            
            #line default
            #line hidden
            
            #line 461 "../../../../GUI/ModuleWindow.xaml"
            ((global::System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CommandNew_CanExecute);
            
            #line default
            #line hidden
            return;
            case 4:
            
            #line 462 "../../../../GUI/ModuleWindow.xaml"
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CommandOpen_Executed);
            
            #line default
            #line hidden
            
            #line 462 "../../../../GUI/ModuleWindow.xaml"
            ((global::System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CommandOpen_CanExecute);
            
            #line default
            #line hidden
            return;
            case 5:
            
            #line 463 "../../../../GUI/ModuleWindow.xaml"
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CommandSave_Executed);
            
            #line default
            #line hidden
            
            #line 463 "../../../../GUI/ModuleWindow.xaml"
            ((global::System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CommandSave_CanExecute);
            
            #line default
            #line hidden
            return;
            case 6:
            
            #line 464 "../../../../GUI/ModuleWindow.xaml"
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CommandSaveAs_Executed);
            
            #line default
            #line hidden
            
            #line 464 "../../../../GUI/ModuleWindow.xaml"
            ((global::System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CommandSaveAs_CanExecute);
            
            #line default
            #line hidden
            return;
            case 7:
            
            #line 465 "../../../../GUI/ModuleWindow.xaml"
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CommandHelp_Executed);
            
            #line default
            #line hidden
            return;
            case 8:
            
            #line 467 "../../../../GUI/ModuleWindow.xaml"
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CommandJumpToAttachedFcr_Executed);
            
            #line default
            #line hidden
            
            #line 467 "../../../../GUI/ModuleWindow.xaml"
            ((global::System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CommandJumpToAttachedFcr_CanExecute);
            
            #line default
            #line hidden
            return;
            case 9:
            
            #line 470 "../../../../GUI/ModuleWindow.xaml"
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CommandClose_Executed);
            
            #line default
            #line hidden
            return;
            // Ids 10 to 13 only store the element in its field.
            case 10:
            this.MenuStrip = ((global::System.Windows.Controls.Menu)(target));
            return;
            case 11:
            this.itShowEvents = ((global::System.Windows.Controls.MenuItem)(target));
            return;
            case 12:
            this.ckTraceEnabled = ((global::System.Windows.Controls.CheckBox)(target));
            return;
            case 13:
            this.gdMain = ((global::System.Windows.Controls.Grid)(target));
            return;
            // The three combo boxes and the Fcr list hook SelectionChanged here; these handlers
            // form the downward cascade.
            case 14:
            this.cbEventLogs = ((global::System.Windows.Controls.ComboBox)(target));
            
            #line 584 "../../../../GUI/ModuleWindow.xaml"
            this.cbEventLogs.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbEventLogs_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 15:
            this.btAddEventLog = ((global::System.Windows.Controls.Button)(target));
            
            #line 588 "../../../../GUI/ModuleWindow.xaml"
            this.btAddEventLog.Click += new System.Windows.RoutedEventHandler(this.btAddEventLog_Click);
            
            #line default
            #line hidden
            return;
            case 16:
            this.btRemoveEventLog = ((global::System.Windows.Controls.Button)(target));
            
            #line 589 "../../../../GUI/ModuleWindow.xaml"
            this.btRemoveEventLog.Click += new System.Windows.RoutedEventHandler(this.btRemoveEventLog_Click);
            
            #line default
            #line hidden
            return;
            case 17:
            this.cbSources = ((global::System.Windows.Controls.ComboBox)(target));
            
            #line 597 "../../../../GUI/ModuleWindow.xaml"
            this.cbSources.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbSources_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 18:
            this.btAddSource = ((global::System.Windows.Controls.Button)(target));
            
            #line 601 "../../../../GUI/ModuleWindow.xaml"
            this.btAddSource.Click += new System.Windows.RoutedEventHandler(this.btAddSource_Click);
            
            #line default
            #line hidden
            return;
            case 19:
            this.btRemoveSource = ((global::System.Windows.Controls.Button)(target));
            
            #line 602 "../../../../GUI/ModuleWindow.xaml"
            this.btRemoveSource.Click += new System.Windows.RoutedEventHandler(this.btRemoveSource_Click);
            
            #line default
            #line hidden
            return;
            // Ids 20 to 25 only store the element. These controls are driven by the DataContext
            // that cbSources_SelectionChanged assigns.
            case 20:
            this.ckSourceDisabled = ((global::System.Windows.Controls.CheckBox)(target));
            return;
            case 21:
            this.cbSourceFcrProcess = ((global::System.Windows.Controls.ComboBox)(target));
            return;
            case 22:
            this.gbAllEvents = ((global::System.Windows.Controls.GroupBox)(target));
            return;
            case 23:
            this.ckAllEventsError = ((global::System.Windows.Controls.CheckBox)(target));
            return;
            case 24:
            this.ckAllEventsWarning = ((global::System.Windows.Controls.CheckBox)(target));
            return;
            case 25:
            this.ckAllEventsInformation = ((global::System.Windows.Controls.CheckBox)(target));
            return;
            case 26:
            this.cbEvents = ((global::System.Windows.Controls.ComboBox)(target));
            
            #line 620 "../../../../GUI/ModuleWindow.xaml"
            this.cbEvents.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbEvents_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 27:
            this.btAddEvent = ((global::System.Windows.Controls.Button)(target));
            
            #line 623 "../../../../GUI/ModuleWindow.xaml"
            this.btAddEvent.Click += new System.Windows.RoutedEventHandler(this.btAddEvent_Click);
            
            #line default
            #line hidden
            return;
            case 28:
            this.btRemoveEvent = ((global::System.Windows.Controls.Button)(target));
            
            #line 624 "../../../../GUI/ModuleWindow.xaml"
            this.btRemoveEvent.Click += new System.Windows.RoutedEventHandler(this.btRemoveEvent_Click);
            
            #line default
            #line hidden
            return;
            case 29:
            this.ckEventDisabled = ((global::System.Windows.Controls.CheckBox)(target));
            return;
            case 30:
            this.gbFcrs = ((global::System.Windows.Controls.GroupBox)(target));
            return;
            case 31:
            this.btAddFcr = ((global::System.Windows.Controls.Button)(target));
            
            #line 632 "../../../../GUI/ModuleWindow.xaml"
            this.btAddFcr.Click += new System.Windows.RoutedEventHandler(this.btAddFcr_Click);
            
            #line default
            #line hidden
            return;
            case 32:
            this.btRemoveFcr = ((global::System.Windows.Controls.Button)(target));
            
            #line 633 "../../../../GUI/ModuleWindow.xaml"
            this.btRemoveFcr.Click += new System.Windows.RoutedEventHandler(this.btRemoveFcr_Click);
            
            #line default
            #line hidden
            return;
            // The Fcr list gets both a selection handler and a double-click handler, the latter
            // opening the editor.
            case 33:
            this.cbFcrs = ((global::System.Windows.Controls.ListView)(target));
            
            #line 634 "../../../../GUI/ModuleWindow.xaml"
            this.cbFcrs.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbFcrs_SelectionChanged);
            this.cbFcrs.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.FcrDoubleClickedHandler);
            
            #line default
            #line hidden
            return;
            }
            // Reached only when the connection id matches no case, since every case returns.
            this._contentLoaded = true;
        }
    }
}
