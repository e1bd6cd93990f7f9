/*
 * Represents one event source inside a ViewEventLog for binding: its name, disabled flag, resolved
 * FCR process, its list of ViewEvent entries and three event-type flags. The config constructor
 * copies an EventLogGuard.Config.EventSource and resolves FcrProcessID against
 * SrConfigStore.FcrProcesses, using a placeholder when nothing matches. It then builds one
 * ViewEvent per config event. The flags travel in and out as one comma-separated string through
 * AllEvents but are stored as three private boolean dependency properties. ConfigEquals compares
 * the whole source, including its events, with another.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using EventLogGuard.Config;

namespace EventLogGuardModule.GUI.ViewObjects {

    class ViewSource : DependencyObject, INotifyPropertyChanged, IConfig<ViewSource> {

        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty DisabledProperty =
            DependencyProperty.Register("Disabled", typeof(bool),
            typeof(ViewSource), new PropertyMetadata(false));

        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string),
            typeof(ViewSource));

        public static readonly DependencyProperty FcrProcessProperty =
            DependencyProperty.Register("FcrProcess", typeof(ViewFcrProcess),
            typeof(ViewSource));

        public static readonly DependencyProperty EventsProperty =
            DependencyProperty.Register("Events", typeof(ObservableCollection<ViewEvent>),
            typeof(ViewSource));

        /// <summary>
        /// The three flags default to false, which AllEvents reads back as an empty string.
        /// </summary>
        public static readonly DependencyProperty AllEventsErrorProperty =
            DependencyProperty.Register("AllEventsError", typeof(bool),
            typeof(ViewSource), new PropertyMetadata(false));

        public static readonly DependencyProperty AllEventsWarningProperty =
            DependencyProperty.Register("AllEventsWarning", typeof(bool),
            typeof(ViewSource), new PropertyMetadata(false));

        public static readonly DependencyProperty AllEventsInformationProperty =
            DependencyProperty.Register("AllEventsInformation", typeof(bool),
            typeof(ViewSource), new PropertyMetadata(false));

        public static readonly DependencyProperty ViewEventLogProperty =
                    DependencyProperty.Register("ViewEventLog", typeof(ViewEventLog),
                    typeof(ViewSource));

        /// <summary>
        /// Only Events is created here; FcrProcess stays null and the flags stay false until they
        /// are set.
        /// </summary>
        public ViewSource(ViewEventLog ViewEventLog) {
            Events = new ObservableCollection<ViewEvent>();
            this.ViewEventLog = ViewEventLog;
        }

        /// <summary>
        /// The parent-only constructor runs first, so Events exists before the loop below adds to
        /// it.
        /// </summary>
        public ViewSource(ViewEventLog ViewEventLog, SrConfigStore SrConfigStore, EventLogGuard.Config.EventSource Source)
            : this(ViewEventLog) {
            Disabled = Source.Disabled;
            Name = Source.Name;
            // The first process with a matching ProcessID wins. No match gives null.
            FcrProcess = SrConfigStore.FcrProcesses.Where(p => p.ProcessID == Source.FcrProcessID).FirstOrDefault();
            // An unmatched ID becomes a placeholder that is not added to the store. For example,
            // FcrProcessID 3 gives ProcessID 3 and ProcessName "Unknown (3)", and its Errors and
            // Fields stay null.
            if (FcrProcess == null) {
                FcrProcess = new ViewFcrProcess() {
                    ProcessID = Source.FcrProcessID,
                    ProcessName = String.Format("Unknown ({0})", Source.FcrProcessID)
                };
            }
            // This goes through the AllEvents setter, which splits the string into the three
            // flags.
            this.AllEvents = Source.AllEvents;
            // A null Events list in the config leaves Events empty.
            if (Source.Events != null) {
                foreach (var Evt in Source.Events) {
                    Events.Add(new ViewEvent(this, SrConfigStore, Evt));
                }
            }
        }

        public bool Disabled {
            get { return (bool)GetValue(DisabledProperty); }
            set { SetValue(DisabledProperty, value); OnPropertyChanged("Disabled"); }
        }

        public string Name {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); OnPropertyChanged("Name"); }
        }

        public ViewFcrProcess FcrProcess {
            get { return (ViewFcrProcess)GetValue(FcrProcessProperty); }
            set { SetValue(FcrProcessProperty, value); OnPropertyChanged("FcrProcess"); }
        }

        public ObservableCollection<ViewEvent> Events {
            get { return (ObservableCollection<ViewEvent>)GetValue(EventsProperty); }
            set { SetValue(EventsProperty, value); OnPropertyChanged("Events"); }
        }

        /// <summary>
        /// Builds the string in the fixed order Error, Warning, Information and trims the trailing
        /// comma. For example, Error and Information set gives "Error,Information," and then
        /// "Error,Information". No flags set gives an empty string.
        /// </summary>
        public string AllEvents {
            get {
                String EventTypes = String.Empty;
                if (AllEventsError) {
                    EventTypes = "Error,";
                }
                if (AllEventsWarning) {
                    EventTypes += "Warning,";
                }
                if (AllEventsInformation) {
                    EventTypes += "Information,";
                }
                return EventTypes.TrimEnd(',');
            }
            // Each flag is set when its word appears anywhere in the string, by case-sensitive
            // substring match, so order and separators don't matter. For example,
            // "Information,Error" sets Error and Information, and reading it back yields
            // "Error,Information". A null or empty string clears all three flags.
            set {
                if (value != null) {
                    AllEventsError = value.Contains("Error");
                    AllEventsWarning = value.Contains("Warning");
                    AllEventsInformation = value.Contains("Information");
                }
                else {
                    AllEventsError = false;
                    AllEventsWarning = false;
                    AllEventsInformation = false;
                }
            }
        }

        /// <summary>
        /// These wrappers are private, so other classes read and write the flags through AllEvents.
        /// </summary>
        private bool AllEventsError {
            get { return (bool)GetValue(AllEventsErrorProperty); }
            set { SetValue(AllEventsErrorProperty, value); OnPropertyChanged("AllEventsError"); }
        }

        private bool AllEventsWarning {
            get { return (bool)GetValue(AllEventsWarningProperty); }
            set { SetValue(AllEventsWarningProperty, value); OnPropertyChanged("AllEventsWarning"); }
        }

        private bool AllEventsInformation {
            get { return (bool)GetValue(AllEventsInformationProperty); }
            set { SetValue(AllEventsInformationProperty, value); OnPropertyChanged("AllEventsInformation"); }
        }

        public ViewEventLog ViewEventLog {
            get { return (ViewEventLog)GetValue(ViewEventLogProperty); }
            set { SetValue(ViewEventLogProperty, value); OnPropertyChanged("ViewEventLog"); }
        }

        private void OnPropertyChanged(string PropertyName) {
            PropertyChangedEventHandler PCHandler = PropertyChanged;
            if (PCHandler != null) {
                PCHandler(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        /// <summary>
        /// Stops at the first difference. Other must not be null, and the parent ViewEventLog is
        /// not compared.
        /// </summary>
        public bool ConfigEquals(ViewSource Other) {
            if (this.Disabled != Other.Disabled) {
                return false;
            }
            if (this.Name != Other.Name) {
                return false;
            }
            // Processes match when both are null or both share a ProcessID. ProcessName is
            // ignored, so a placeholder equals a real process with the same ID.
            if (this.FcrProcess != null) {
                if (Other.FcrProcess == null) {
                    return false;
                }
                if (this.FcrProcess.ProcessID != Other.FcrProcess.ProcessID) {
                    return false;
                }
            }
            else {
                if (Other.FcrProcess != null) {
                    return false;
                }
            }
            // The getter always emits the same order, so this string comparison amounts to
            // comparing the three flags.
            if (this.AllEvents != Other.AllEvents) {
                return false;
            }
            if (!this.Events.CollectionEquals(Other.Events)) {
                return false;
            }
            return true;
        }
    }
}
