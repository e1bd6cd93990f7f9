/*
 * Shows the entries of one remote event log, lets the user filter them and turns a chosen entry
 * into a configured FCR. Once the window has loaded, a short delayed thread posts StartDoingStuff
 * back to the UI thread, which starts a GetEventLogEntries request with this window as its
 * callback. The callbacks post their work through the Dispatcher, where entries are appended and
 * distinct source names are collected. A CollectionViewSource filter keeps only the selected
 * source's entries and applies the configured, level, event ID and message filters, and each
 * filter control's change handler refreshes the view. Closing cancels a request that is still
 * running.
 */
using EventLogGuardModule.GUI.ViewObjects;
using EventLogGuardModule.Portal.Sessions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using CYNOTOR.CustomControls;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.LogTrace;
using MessageBox = CYNOTOR.CustomControls.MessageBox;
using EventLogEntry = EventLogGuardModule.Portal.Sessions.GetEventLogEntries.EventLogEntry;

namespace EventLogGuardModule.GUI
{
    /// <summary>
    /// Interaction logic for ShowEventsWindow.xaml
    /// </summary>

    public partial class ShowEventsWindow : MahApps.Metro.Controls.MetroWindow, IGetEventLogEntries
    {
        /// <summary>
        /// Splits a configured message into %...% placeholders and runs of text without %; for
        /// "Service %1% stopped" it yields "Service ", "%1%" and " stopped", plus empty matches
        /// that EntryMatches drops.
        /// </summary>
        private static readonly Regex MainSearchRegex = new Regex(@"(%(.+?)%)|(([^%](.*?))*)", RegexOptions.Compiled);

        private readonly EventLogGuardModule Module;

        internal readonly ViewEventLog EventLog;

        /// <summary>
        /// EventLogSources holds each distinct source name seen, in arrival order, and feeds
        /// cbSources; both view sources are taken from the window resources in the constructor.
        /// </summary>
        private readonly ObservableCollection<string> EventLogSources;
        private readonly ObservableCollection<EventLogEntry> EventLogEntries;
        private readonly CollectionViewSource EventLogSourcesViewSource;
        private readonly CollectionViewSource EventLogEntriesViewSource;

        /// <summary>
        /// Configured source whose name matches the chosen source ignoring case; null when that
        /// source has no configuration, which makes the configured filter treat every entry as not
        /// configured.
        /// </summary>
        private ViewSource SelectedSource;

        /// <summary>
        /// Request in progress; it is cleared when it succeeds, fails or cannot start, so it is
        /// non-null only while entries may still arrive.
        /// </summary>
        private GetEventLogEntries GetEventLogEntries;

        internal ShowEventsWindow(EventLogGuardModule Module, ModuleWindow Window, ViewEventLog EventLog)
        {
            InitializeComponent();
            Loaded += Window_Loaded;
            Closing += Window_Closing;

            this.Module = Module;
            this.EventLog = EventLog;

            Icon = Window.Icon;

            EventLogSources = new ObservableCollection<string>();
            EventLogEntries = new ObservableCollection<EventLogEntry>();
            EventLogSourcesViewSource = (CollectionViewSource)FindResource("EventLogSourcesViewSource");
            EventLogEntriesViewSource = (CollectionViewSource)FindResource("EventLogEntriesViewSource");
            EventLogSourcesViewSource.Source = EventLogSources;
            EventLogEntriesViewSource.Source = EventLogEntries;

            // For machine SRV1 and log Application the title reads "Remote Events (SRV1 /
            // Application)".
            Title = string.Format("Remote Events ({0} / {1})", Module.MachineName, EventLog.Name);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The AppStarting cursor stays until GetEventLogEntriesDone sets the arrow again.
            Cursor = Cursors.AppStarting;

            lock (cynotor.ng.synchronization)
            {
                // Run on different thread; don't know why
                cynotor.ng.threadpool.StartThread("Do Stuff", () =>
                {
                    Thread.Sleep(250);
                    // StartDoingStuff runs on the UI thread because it may show a message box and
                    // close the window.
                    Dispatcher.BeginInvoke((Action)StartDoingStuff);
                });
            }
        }

        private void StartDoingStuff()
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    // The window itself is the IGetEventLogEntries callback that receives entries,
                    // success and failure.
                    GetEventLogEntries = new GetEventLogEntries(Module, this, EventLog.Name, null);
                    // On a failed start the UI is restored and the reference dropped, so
                    // Window_Closing will not cancel it, and the window closes after the message.
                    if (!GetEventLogEntries.Start())
                    {
                        GetEventLogEntriesDone();
                        GetEventLogEntries = null;

                        MessageBox.Show("Could not get events from the remote EventLog", "Unable to get events", MessageBoxButtons.Ok, this);
                        Close();
                    }
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    // Success and failure clear this reference, so only a request still running
                    // is cancelled here.
                    if (GetEventLogEntries != null)
                    {
                        GetEventLogEntries.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Runs for each entry whenever the view is refreshed. Entries whose source differs from
        /// the one in cbSources are always rejected; the rest must pass each filter in turn, and a
        /// later filter is only evaluated while Accept is still true.
        /// </summary>
        private void EventLogEntriesViewSource_Filter(object sender, FilterEventArgs e)
        {
            EventLogEntry Entry = (EventLogEntry)e.Item;
            if (Entry.SourceName == (string)cbSources.SelectedItem)
            {
                bool Accept = true; // Matches all entries from now on

                // With neither radio button checked, configuration is ignored. Found is true when
                // the configured event with this EventID has an FCR of the entry's type whose
                // description matches the message; "Configured" keeps those entries and "Not
                // configured" keeps the rest.
                if ((rdConfiguredFilterConfigured.IsChecked == true) || (rdConfiguredFilterNotConfigured.IsChecked == true))
                {
                    bool Found = false;
                    if (SelectedSource != null)
                    {
                        // Only the first configured event with this EventID is consulted.
                        ViewEvent ViewEvent = SelectedSource.Events.FirstOrDefault((ViewEvent a) => { return a.EventID == Entry.EventID; });
                        if (ViewEvent != null)
                        {
                            foreach (ViewEventFcr Fcr in ViewEvent.Fcrs)
                            {
                                if (Fcr.EventType == Entry.EntryType)
                                {
                                    Found = EntryMatches(Entry.EventID, Fcr.Description, Entry.Message);
                                    if (Found)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    Accept = (rdConfiguredFilterConfigured.IsChecked == true) ? Found : !Found;
                }

                if (Accept)
                {
                    // The combo item's text is compared with the entry type, so every item other
                    // than "All Levels" must read exactly like an EntryType value.
                    string Level = ((ComboBoxItem)cbLevel.SelectedItem).Content.ToString();
                    Accept &= (Level == "All Levels") || (Entry.EntryType == Level);
                }

                if (Accept && !string.IsNullOrEmpty(tbEventID.Text))
                {
                    // Include keeps only the listed IDs; any other choice hides them, so with
                    // "100, 200" events 100 and 200 disappear.
                    bool Include = ((ComboBoxItem)cbEventID.SelectedItem).Content.ToString() == "Include EventIDs";
                    // Each item is compared trimmed, so "100, 200" matches 200. Empty items never
                    // match.
                    string[] EventIDs = tbEventID.Text.Split(new char[] { ',' });
                    bool Found = false;
                    foreach (string EventID in EventIDs)
                    {
                        if (Entry.EventID.ToString() == EventID.Trim())
                        {
                            Found = true;
                            break;
                        }
                    }
                    Accept = Include ? Found : !Found;
                }

                if (Accept)
                {
                    // Case-insensitive substring test; an empty box accepts every entry.
                    Accept = string.IsNullOrEmpty(tbMessage.Text) || Entry.Message.ToLower().Contains(tbMessage.Text.ToLower());
                }

                e.Accepted = Accept;
            }
            else
            {
                e.Accepted = false;
            }
        }


        /// <summary>
        /// SelectedSource is resolved again for the newly chosen name before the refresh, since the
        /// filter reads it. The View check skips selection changes raised before the view exists.
        /// </summary>
        private void cbSources_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EventLogEntriesViewSource.View != null)
            {
                string SourceName = (string)cbSources.SelectedItem;
                SelectedSource = EventLog.Sources.FirstOrDefault((ViewSource s) => { return string.Compare(s.Name, SourceName, true) == 0; });
                EventLogEntriesViewSource.View.Refresh();
            }
        }

        void IGetEventLogEntries.IGetEventLogEntriesSuccess()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                // Dropping the reference means a later close will not cancel a finished request;
                // restoring the UI is posted to the window's thread.
                GetEventLogEntries = null;
                Dispatcher.BeginInvoke((Action)GetEventLogEntriesDone);
            }
        }

        void IGetEventLogEntries.IGetEventLogEntriesEntries(IEnumerable<EventLogEntry> Entries)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                // Each batch is handed to the UI thread, where EventLogEntries, EventLogSources
                // and the controls are updated.
                Dispatcher.BeginInvoke((Action<IEnumerable<EventLogEntry>>)AddEventLogEntries, Entries);
            }
        }

        void IGetEventLogEntries.IGetEventLogEntriesFailed(string Description)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                // Failure drops the reference just as success does, so closing afterwards cancels
                // nothing.
                GetEventLogEntries = null;
                // The grid is enabled again and the message shown on the UI thread.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    GetEventLogEntriesDone();
                    MessageBox.Show(string.Format("Failed to retrieve EventLog entries: {0}", Description), "Error", MessageBoxButtons.Ok, this);
                }));
            }
        }

        /// <summary>
        /// Common end state for success, failure and a failed start: the main grid is enabled
        /// again, the progress bar hidden and the cursor restored.
        /// </summary>
        private void GetEventLogEntriesDone()
        {
            gdMain.IsEnabled = true;
            ProgressBar.Visibility = Visibility.Collapsed;
            Cursor = Cursors.Arrow;
        }

        private void AddEventLogEntries(IEnumerable<EventLogEntry> Entries)
        {
            // Both refreshes wait until the whole batch is in, so the filter runs once per batch
            // rather than once per entry.
            using (EventLogSourcesViewSource.DeferRefresh())
            {
                using (EventLogEntriesViewSource.DeferRefresh())
                {
                    foreach (EventLogEntry Entry in Entries)
                    {
                        EventLogEntries.Add(Entry);

                        // Contains compares case-sensitively, so names that differ only by case
                        // are listed separately.
                        if (!EventLogSources.Contains(Entry.SourceName))
                        {
                            EventLogSources.Add(Entry.SourceName);
                            // Only the first source ever seen is selected automatically, which
                            // sets SelectedSource through cbSources_SelectionChanged; later
                            // sources only join the list.
                            if (EventLogSources.Count == 1)
                            {
                                cbSources.SelectedItem = Entry.SourceName;
                            }
                        }
                    }
                }
            }
        }

        private void EventDoubleClickedHandler(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Builds a new FCR from the selected entry: it finds or creates the entry's source and
        /// event, fills the FCR with the entry's message and type, and lets AddEventFcrWindow edit
        /// it. Anything created here is removed again if a dialog is cancelled, so the
        /// configuration stays as it was.
        /// </summary>
        private void ConfigureEvent_Click(object sender, RoutedEventArgs e)
        {
            EventLogEntry Entry = (EventLogEntry)lbEvents.SelectedItem;
            // Exact, case-sensitive name match here, unlike the case-insensitive lookup in
            // cbSources_SelectionChanged.
            ViewSource Source = EventLog.Sources.Where(s => s.Name == Entry.SourceName).FirstOrDefault();

            bool SourceAdded = false;
            bool EventAdded = false;

            if (Source == null)
            {
                AddEventSourceWindow Dialog = new AddEventSourceWindow(Module, EventLog, Entry.SourceName) { Owner = this };
                bool? Result = Dialog.ShowDialog();
                if (Result == true)
                {
                    // The source takes its name from the dialog, which may differ from the entry's
                    // source name; AllEvents is left null.
                    Source = new ViewSource(EventLog) { Disabled = false, Name = Dialog.SourceName, AllEvents = null, FcrProcess = Dialog.FcrProcess };
                    EventLog.Sources.Add(Source);
                    SourceAdded = true;
                }
                else
                {
                    MessageBox.Show("Cannot continue with configuration without a source.", "Unknown Source", MessageBoxButtons.Ok, this);
                    return;
                }
            }

            ViewEvent Event = Source.Events.Where(v => v.EventID == Entry.EventID).FirstOrDefault();
            if (Event == null)
            {
                Event = new ViewEvent(Source) { Disabled = false, EventID = Entry.EventID };
                Source.Events.Add(Event);
                EventAdded = true;
            }

            // The FCR is only added to Event.Fcrs after the dialog returns true, so a cancelled
            // edit leaves nothing behind.
            ViewEventFcr ViewEventFcr = new ViewEventFcr(Event) { Disabled = false, Description = Entry.Message, EventType = Entry.EntryType };
            Window AddEventFcrWindow = new AddEventFcrWindow(Module, Source, Event, ViewEventFcr, true) { Owner = this };
            bool? Result2 = AddEventFcrWindow.ShowDialog();
            if (Result2 == true)
            {
                Event.Fcrs.Add(ViewEventFcr);
            }
            else
            {
                // Undoes creation in reverse order: first the event, then the source it was added
                // to.
                if (EventAdded)
                {
                    Source.Events.Remove(Event);
                }

                if (SourceAdded)
                {
                    EventLog.Sources.Remove(Source);
                }
            }
        }

        private void tbEventID_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null check covers handlers raised before the constructor assigns the view
            // source, such as while InitializeComponent sets initial control values.
            if (EventLogEntriesViewSource != null)
            {
                EventLogEntriesViewSource.View.Refresh();
            }
        }

        private void tbMessage_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (EventLogEntriesViewSource != null)
            {
                EventLogEntriesViewSource.View.Refresh();
            }
        }

        private void cbLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EventLogEntriesViewSource != null)
            {
                EventLogEntriesViewSource.View.Refresh();
            }
        }

        private void cbEventID_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EventLogEntriesViewSource != null)
            {
                EventLogEntriesViewSource.View.Refresh();
            }
        }

        /// <summary>
        /// Shared handler for the configured and not-configured radio buttons.
        /// </summary>
        private void rdConfiguredFilter(object sender, RoutedEventArgs e)
        {
            if (EventLogEntriesViewSource != null)
            {
                EventLogEntriesViewSource.View.Refresh();
            }
        }

        /// <summary>
        /// Tests whether an entry message fits a configured message whose %...% parts act as
        /// wildcards. Both texts are flattened to one line, and the literal parts of the configured
        /// text must then appear in the entry in order and without overlap, ignoring case. With no
        /// literal parts at all the result is true.
        /// </summary>
        private bool EntryMatches(int EventID, string ConfiguredMessage, string EntryMessage)
        {
            // The text is split at line breaks, and non-empty lines are trimmed and joined with
            // spaces, so "A\r\n  B" becomes "A B".
            string[] ConfiguredMessageLines = ConfiguredMessage.Split(new char[] { '\r', '\n' });
            string ConfiguredMessageClean = string.Empty;
            for (int y = 0; y < ConfiguredMessageLines.Length; y++)
            {
                if (!string.IsNullOrEmpty(ConfiguredMessageLines[y]))
                {
                    if (y > 0)
                    {
                        ConfiguredMessageClean += " ";
                    }
                    ConfiguredMessageClean += ConfiguredMessageLines[y].Trim();
                }
            }

            string[] EntryMessageLines = EntryMessage.Split(new char[] { '\r', '\n' });
            string EntryMessageClean = string.Empty;
            for (int y = 0; y < EntryMessageLines.Length; y++)
            {
                if (!string.IsNullOrEmpty(EntryMessageLines[y]))
                {
                    if (y > 0)
                    {
                        EntryMessageClean += " ";
                    }
                    EntryMessageClean += EntryMessageLines[y].Trim();
                }
            }

            string EntryMessageCleanLower = EntryMessageClean.ToLower();

            MatchCollection Matches = MainSearchRegex.Matches(ConfiguredMessageClean);
            List<string> MatchStringsLower = new List<string>(Matches.Count);
            List<string> MatchStrings = new List<string>(Matches.Count);
            foreach (Match Match in Matches)
            {
                // Empty matches are dropped, and kept values are trimmed, so the literal "
                // stopped" is searched for as "stopped".
                if (!string.IsNullOrEmpty(Match.Value))
                {
                    MatchStringsLower.Add(Match.Value.ToLower().Trim());
                    MatchStrings.Add(Match.Value.Trim());
                }
            }

            // Worked example with "Service %1% stopped" against "The service Foo stopped":
            // "service" is found at 4, which moves LastPosition to 11; "stopped", the last part,
            // is searched from the end and found at 16, past 11, so the entry matches.
            int LastPosition = 0;
            bool Matched = true;
            for (int Loop = 0; Loop < MatchStringsLower.Count; Loop++)
            {
                string MatchString = MatchStringsLower[Loop];
                // Placeholder parts are skipped; they only let any text lie between the literals
                // around them.
                if (!string.IsNullOrEmpty(MatchString) && MatchString[0] != '%')
                {
                    int NewPosition = -1;
                    if (Loop == MatchStringsLower.Count - 1)
                    {
                        // Last match doesn't have to be the exact same string position after position
                        NewPosition = EntryMessageCleanLower.LastIndexOf(MatchString);
                    }
                    else
                    {
                        NewPosition = EntryMessageCleanLower.IndexOf(MatchString, LastPosition);
                    }

                    // A part must start after the previous one ends; position 0 is allowed only
                    // for the part at index 0, since LastPosition starts at 0. A part that is not
                    // found gives -1 and fails.
                    if (((NewPosition == 0) && (Loop == 0)) || (NewPosition > LastPosition))
                    {
                        LastPosition = NewPosition + MatchString.Length;
                    }
                    else
                    {
                        Matched = false;
                        break;
                    }
                }
            }

            return Matched;
        }
    }
}
