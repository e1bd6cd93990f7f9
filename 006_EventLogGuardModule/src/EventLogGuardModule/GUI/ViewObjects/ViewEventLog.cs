/*
 * Holds one named event log with its list of ViewSource entries and a back reference to a
 * ViewConfiguration. ViewSource, ViewEvent, ViewEventFcr and ViewEventFcrField are built from it
 * in turn. The config constructor copies the name from an EventLogGuard.Config.EventLog and builds
 * a ViewSource for each config source. It hands SrConfigStore down so every level below resolves
 * its IDs against the same store. ConfigEquals compares the name and the sources.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using EventLogGuard.Config;

namespace EventLogGuardModule.GUI.ViewObjects {
    class ViewEventLog : DependencyObject, INotifyPropertyChanged, IConfig<ViewEventLog> {

        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string),
            typeof(ViewEventLog));

        /// <summary>
        /// No default is registered here. The constructor assigns a fresh collection, so each log
        /// has its own.
        /// </summary>
        public static readonly DependencyProperty SourcesProperty =
            DependencyProperty.Register("Sources", typeof(ObservableCollection<ViewSource>),
            typeof(ViewEventLog));

        public static readonly DependencyProperty ViewConfigurationProperty =
                    DependencyProperty.Register("ViewConfiguration", typeof(ViewConfiguration),
                    typeof(ViewEventLog));


        public ViewEventLog(ViewConfiguration ViewConfiguration) {
            Sources = new ObservableCollection<ViewSource>();
            this.ViewConfiguration = ViewConfiguration;
        }

        /// <summary>
        /// The parent-only constructor runs first, so Sources exists before the loop adds to it. A
        /// null Sources list in the config leaves the collection empty.
        /// </summary>
        public ViewEventLog(ViewConfiguration ViewConfiguration, SrConfigStore SrConfigStore, EventLogGuard.Config.EventLog EventLog)
            : this(ViewConfiguration) {
            this.Name = EventLog.Name;
            if (EventLog.Sources != null) {
                foreach (var source in EventLog.Sources) {
                    Sources.Add(new ViewSource(this, SrConfigStore, source));
                }
            }
        }

        public string Name {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); OnPropertyChanged("Name"); }
        }

        public ObservableCollection<ViewSource> Sources {
            get { return (ObservableCollection<ViewSource>)GetValue(SourcesProperty); }
            set { SetValue(SourcesProperty, value); OnPropertyChanged("Sources"); }
        }

        public ViewConfiguration ViewConfiguration {
            get { return (ViewConfiguration)GetValue(ViewConfigurationProperty); }
            set { SetValue(ViewConfigurationProperty, value); OnPropertyChanged("ViewConfiguration"); }
        }

        private void OnPropertyChanged(string PropertyName) {
            PropertyChangedEventHandler PCHandler = PropertyChanged;
            if (PCHandler != null) {
                PCHandler(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        /// <summary>
        /// Other must not be null, and ViewConfiguration is not compared. Sources go through
        /// CollectionEquals, while the levels below use CollectionEqualsFCR.
        /// </summary>
        public bool ConfigEquals(ViewEventLog Other) {
            if (this.Name != Other.Name) {
                return false;
            }
            if (!this.Sources.CollectionEquals(Other.Sources)) {
                return false;
            }
            return true;
        }

    }

}
