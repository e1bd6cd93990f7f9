/*
 * Wraps one configured event entry, with its EventID and disabled flag, for WPF binding, sitting
 * between a parent ViewSource and a list of ViewEventFcr children. The config constructor copies
 * Disabled and EventID from an EventLogGuard.Config.Event and builds one ViewEventFcr per config
 * FCR, passing SrConfigStore down so each child can resolve its IDs. Every property is a
 * dependency property whose setter also raises PropertyChanged, so the object must be read and
 * written on the thread that created it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using EventLogGuard.Config;

namespace EventLogGuardModule.GUI.ViewObjects {
    class ViewEvent : DependencyObject, INotifyPropertyChanged, IConfig<ViewEvent> {

        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty DisabledProperty =
            DependencyProperty.Register("Disabled", typeof(bool),
            typeof(ViewEvent), new PropertyMetadata(false));

        public static readonly DependencyProperty EventIDProperty =
            DependencyProperty.Register("EventID", typeof(int),
            typeof(ViewEvent), new PropertyMetadata(-1));

        /// <summary>
        /// No default value is registered, so Fcrs is null until the constructor assigns a new
        /// collection; assigning it per instance also keeps instances from sharing one collection
        /// object.
        /// </summary>
        public static readonly DependencyProperty FcrsProperty =
            DependencyProperty.Register("Fcrs", typeof(ObservableCollection<ViewEventFcr>),
            typeof(ViewEvent));

        public static readonly DependencyProperty ViewSourceProperty =
                    DependencyProperty.Register("ViewSource", typeof(ViewSource),
                    typeof(ViewEvent));

        public ViewEvent(ViewSource ViewSource) {
            Fcrs = new ObservableCollection<ViewEventFcr>();
            this.ViewSource = ViewSource;
        }

        /// <summary>
        /// Chaining to the parent-only constructor runs first, so Fcrs already exists when the loop
        /// below adds to it.
        /// </summary>
        public ViewEvent(ViewSource ViewSource, SrConfigStore SrConfigStore, EventLogGuard.Config.Event Event)
            : this(ViewSource) {
            Disabled = Event.Disabled;
            EventID = Event.EventID;
            // A null Fcrs list in the config leaves the collection empty instead of failing in the
            // loop.
            if (Event.Fcrs != null) {
                foreach (var fcr in Event.Fcrs) {
                    Fcrs.Add(new ViewEventFcr(this, SrConfigStore, fcr));
                }
            }
        }

        public bool Disabled {
            get { return (bool)GetValue(DisabledProperty); }
            set { SetValue(DisabledProperty, value); OnPropertyChanged("Disabled"); }
        }

        public int EventID {
            get { return (int)GetValue(EventIDProperty); }
            set { SetValue(EventIDProperty, value); OnPropertyChanged("EventID"); }
        }

        public ObservableCollection<ViewEventFcr> Fcrs {
            get { return (ObservableCollection<ViewEventFcr>)GetValue(FcrsProperty); }
            set { SetValue(FcrsProperty, value); OnPropertyChanged("Fcrs"); }
        }

        public ViewSource ViewSource {
            get { return (ViewSource)GetValue(ViewSourceProperty); }
            set { SetValue(ViewSourceProperty, value); OnPropertyChanged("ViewSource"); }
        }

        private void OnPropertyChanged(string PropertyName) {
            PropertyChangedEventHandler PCHandler = PropertyChanged;
            if (PCHandler != null) {
                PCHandler(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        /// <summary>
        /// Stops at the first difference. Other must not be null, and the parent ViewSource is not
        /// compared.
        /// </summary>
        public bool ConfigEquals(ViewEvent Other) {
            if (this.Disabled != Other.Disabled) {
                return false;
            }
            if (this.EventID != Other.EventID) {
                return false;
            }
            if (!this.Fcrs.CollectionEqualsFCR(Other.Fcrs)) {
                return false;
            }
            return true;
        }

    }

}
