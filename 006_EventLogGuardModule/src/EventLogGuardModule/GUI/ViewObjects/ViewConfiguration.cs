/*
 * Holds the editable view of the whole configuration: the trace switch and the list of event logs,
 * exposed as dependency properties that also raise PropertyChanged. When built from a stored
 * configuration it creates one ViewEventLog per configured log and then links FCRs to their
 * counterparts. CheckAttachedFcrs rebuilds each FCR's AttachedFcrs list from FindAttachedFcr,
 * which searches all event logs, so it must run after all logs exist, and the lists are a snapshot
 * taken when it runs. ConfigEquals compares two configurations by trace setting and unordered
 * event logs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace EventLogGuardModule.GUI.ViewObjects
{
    internal class ViewConfiguration : DependencyObject, INotifyPropertyChanged, IConfig<ViewConfiguration>
    {
        public static readonly DependencyProperty EventLogsProperty = DependencyProperty.Register("EventLogs",
            typeof(ObservableCollection<ViewEventLog>), typeof(ViewConfiguration), new PropertyMetadata(null));
        public static readonly DependencyProperty EnableTraceProperty = DependencyProperty.Register("EnableTrace",
            typeof(bool), typeof(ViewConfiguration), new PropertyMetadata(false));
        /// <summary>
        /// Each instance gets its own empty collection; the registered default for EventLogs is
        /// null.
        /// </summary>
        public ViewConfiguration()
        {
            EventLogs = new ObservableCollection<ViewEventLog>();
        }

        public ViewConfiguration(SrConfigStore SrConfigStore, EventLogGuard.Config.Configuration Config) : this()
        {
            EnableTrace = Config.EnableTrace;
            // Without event logs the attached-FCR check is skipped, as there is nothing to link.
            if (Config.EventLogs != null)
            {
                foreach (EventLogGuard.Config.EventLog EventLog in Config.EventLogs)
                {
                    EventLogs.Add(new ViewEventLog(this, SrConfigStore, EventLog));
                }

                // Do this at the end since all event logs have to be there
                CheckAttachedFcrs();
            }
        }

        public ObservableCollection<ViewEventLog> EventLogs
        {
            get
            {
                return (ObservableCollection<ViewEventLog>)GetValue(EventLogsProperty);
            }

            set
            {
                // A binding that writes the property calls SetValue directly and skips this
                // setter, so PropertyChanged fires only for sets made through the property in
                // code, and then on every set even if the value is unchanged.
                SetValue(EventLogsProperty, value);
                OnPropertyChanged("EventLogs");
            }
        }

        public bool EnableTrace
        {
            get
            {
                return (bool)GetValue(EnableTraceProperty);
            }

            set
            {
                SetValue(EnableTraceProperty, value);
                OnPropertyChanged("EnableTrace");
            }
        }

        private void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each list is cleared first so links from an earlier run do not remain; FCRs of types
        /// other than 1 and 2 end up with an empty list.
        /// </summary>
        public void CheckAttachedFcrs()
        {
            foreach (ViewEventLog EventLog in EventLogs)
            {
                foreach (ViewSource Source in EventLog.Sources)
                {
                    foreach (ViewEvent Event in Source.Events)
                    {
                        foreach (ViewEventFcr FCR in Event.Fcrs)
                        {
                            FCR.AttachedFcrs.Clear();
                            IEnumerable<ViewEventFcr> AttachedFcrs = FindAttachedFcr(Source, FCR);
                            if (AttachedFcrs != null)
                            {
                                foreach (ViewEventFcr AttachedFcr in AttachedFcrs)
                                {
                                    FCR.AttachedFcrs.Add(AttachedFcr);
                                }
                            }
                        }
                    }
                }
            }
        }

        private IEnumerable<ViewEventFcr> FindAttachedFcr(ViewSource Source, ViewEventFcr Fcr)
        {
            // Type 1 pairs with type 2 and type 2 with type 1; any other type has no counterpart,
            // and null is returned.
            int AttachedFcrType = -1;
            switch (Fcr.FcrType)
            {
                case 1:
                    AttachedFcrType = 2;
                    break;
                case 2:
                    AttachedFcrType = 1;
                    break;
            }

            if (AttachedFcrType != -1)
            {
                List<ViewEventFcr> AttachedFcrs = new List<ViewEventFcr>();

                int FcrKeyFieldCount = Fcr.FcrFields.Count(f => f.IsKeyField);
                foreach (ViewEventLog EventLog in EventLogs)
                {
                    foreach (ViewSource OtherSource in EventLog.Sources)
                    {
                        if (OtherSource.FcrProcess == Source.FcrProcess)
                        {
                            // FCRs in this source are handled by Source.FcrProcess, since FCRs always take
                            // the FCRProcess of the source they're in.
                            foreach (ViewEvent OtherEvent in OtherSource.Events)
                            {
                                foreach (ViewEventFcr OtherFcr in OtherEvent.Fcrs)
                                {
                                    // Candidates must be of the opposite type, carry the same
                                    // FcrError and have as many key fields as this FCR; they may
                                    // sit in any event log, including this same source.
                                    if ((OtherFcr.FcrType == AttachedFcrType) && (OtherFcr.FcrError == Fcr.FcrError))
                                    {
                                        int OtherKeyFieldCount = OtherFcr.FcrFields.Count(f => f.IsKeyField);
                                        if (FcrKeyFieldCount == OtherKeyFieldCount)
                                        {
                                            // Counts this FCR's key fields that have a key field
                                            // with the same FieldID in the other FCR. Keys {3, 7}
                                            // against {7, 3} count 2, equal to the 2 keys, so that
                                            // FCR is attached; against {3, 8} the count is 1 and
                                            // it is not.
                                            int AttachedKeyFieldCount = 0;
                                            foreach (ViewEventFcrField OurFcrField in Fcr.FcrFields)
                                            {
                                                if (OurFcrField.IsKeyField)
                                                {
                                                    foreach (ViewEventFcrField OtherFcrField in OtherFcr.FcrFields)
                                                    {
                                                        if (OtherFcrField.IsKeyField && OurFcrField.FcrField.FieldID == OtherFcrField.FcrField.FieldID)
                                                        {
                                                            AttachedKeyFieldCount++;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }

                                            if (AttachedKeyFieldCount == FcrKeyFieldCount)
                                            {
                                                AttachedFcrs.Add(OtherFcr);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return AttachedFcrs;
            }

            return null;
        }

        /// <summary>
        /// Event logs are compared without regard to order, through CollectionEquals.
        /// </summary>
        public bool ConfigEquals(ViewConfiguration Other)
        {
            if (EnableTrace != Other.EnableTrace)
            {
                return false;
            }

            if (!EventLogs.CollectionEquals(Other.EventLogs))
            {
                return false;
            }

            return true;
        }
    }
}
