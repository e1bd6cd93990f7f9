/*
 * Holds one FCR rule attached to a ViewEvent for WPF binding: description, disabled flag, event
 * type, FCR error and type, a comment and a list of field entries. The config constructor copies
 * an EventLogGuard.Config.EventFcr, resolves its FcrErrorID against SrConfigStore.FcrErrors, and
 * wraps each config field in a ViewEventFcrField that points back to this object. Each property
 * lives in a dependency property, and its setter also raises PropertyChanged, even when the value
 * is unchanged. ConfigEquals compares two instances field by field, matching the error by ID and
 * the field entries through CollectionEqualsFCR.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using EventLogGuard.Config;

namespace EventLogGuardModule.GUI.ViewObjects {

    class ViewEventFcr : DependencyObject, INotifyPropertyChanged, IConfig<ViewEventFcr> {

        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty ViewEventProperty =
            DependencyProperty.Register("ViewEvent", typeof(ViewEvent),
            typeof(ViewEventFcr));

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string),
            typeof(ViewEventFcr));

        public static readonly DependencyProperty DisabledProperty =
            DependencyProperty.Register("Disabled", typeof(bool),
            typeof(ViewEventFcr), new PropertyMetadata(false));

        public static readonly DependencyProperty EventTypeProperty =
            DependencyProperty.Register("EventType", typeof(string),
            typeof(ViewEventFcr));

        public static readonly DependencyProperty FcrErrorProperty =
            DependencyProperty.Register("FcrError", typeof(ViewFcrError),
            typeof(ViewEventFcr));

        /// <summary>
        /// A new instance reports -1 here until FcrType is assigned, as with the parent-only
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty FcrTypeProperty =
            DependencyProperty.Register("FcrType", typeof(int),
            typeof(ViewEventFcr), new PropertyMetadata(-1));

        public static readonly DependencyProperty FcrFieldsProperty =
                    DependencyProperty.Register("FcrFields", typeof(ObservableCollection<ViewEventFcrField>),
                    typeof(ViewEventFcr));

        public static readonly DependencyProperty CommentProperty =
            DependencyProperty.Register("Comment", typeof(string),
            typeof(ViewEventFcr));

        /// <summary>
        /// ConfigEquals doesn't compare this collection, so a difference here alone doesn't make
        /// two instances unequal.
        /// </summary>
        public static readonly DependencyProperty AttachedFcrsProperty =
            DependencyProperty.Register("AttachedFcrs", typeof(ObservableCollection<ViewEventFcr>),
            typeof(ViewEventFcr));

        /// <summary>
        /// Both collections are created per instance because neither property registers a default
        /// value.
        /// </summary>
        public ViewEventFcr(ViewEvent ViewEvent) {
            FcrFields = new ObservableCollection<ViewEventFcrField>();
            AttachedFcrs = new ObservableCollection<ViewEventFcr>();
            this.ViewEvent = ViewEvent;
        }

        /// <summary>
        /// The parent-only constructor runs first, so FcrFields exists before config fields are
        /// added below.
        /// </summary>
        public ViewEventFcr(ViewEvent ViewEvent, SrConfigStore SrConfigStore, EventLogGuard.Config.EventFcr Fcr)
            : this(ViewEvent) {
            Description = Fcr.Description;
            Disabled = Fcr.Disabled;
            EventType = Fcr.EventType;
            // Takes the first store entry whose ErrorID matches. If IDs repeat, the later entries
            // are never picked, and if nothing matches the result is null.
            FcrError = SrConfigStore.FcrErrors.Where(e => e.ErrorID == Fcr.FcrErrorID).FirstOrDefault();
            // An ID missing from the store gets a placeholder so the UI still has a name to show.
            // For example, FcrErrorID 42 with no store match yields ErrorID 42 and ErrorName
            // "Unknown (42)". The placeholder is not added to the store.
            if (FcrError == null) {
                FcrError = new ViewFcrError() {
                    ErrorID = Fcr.FcrErrorID,
                    ErrorName = String.Format("Unknown ({0})", Fcr.FcrErrorID)
                };
            }
            FcrType = Fcr.FcrType;
            // A null Fields list in the config leaves FcrFields empty.
            if (Fcr.Fields != null) {
                foreach (var field in Fcr.Fields) {
                    FcrFields.Add(new ViewEventFcrField(this, SrConfigStore, field));
                }
            }
            Comment = Fcr.Comment;
        }

        public ViewEvent ViewEvent {
            get { return (ViewEvent)GetValue(ViewEventProperty); }
            set { SetValue(ViewEventProperty, value); OnPropertyChanged("ViewEvent"); }
        }

        public string Description {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); OnPropertyChanged("Description"); }
        }

        public bool Disabled {
            get { return (bool)GetValue(DisabledProperty); }
            set { SetValue(DisabledProperty, value); OnPropertyChanged("Disabled"); }
        }

        public string EventType {
            get { return (string)GetValue(EventTypeProperty); }
            set { SetValue(EventTypeProperty, value); OnPropertyChanged("EventType"); }
        }

        public ViewFcrError FcrError {
            get { return (ViewFcrError)GetValue(FcrErrorProperty); }
            set { SetValue(FcrErrorProperty, value); OnPropertyChanged("FcrError"); }
        }

        public int FcrType {
            get { return (int)GetValue(FcrTypeProperty); }
            set { SetValue(FcrTypeProperty, value); OnPropertyChanged("FcrType"); }
        }

        public ObservableCollection<ViewEventFcrField> FcrFields {
            get { return (ObservableCollection<ViewEventFcrField>)GetValue(FcrFieldsProperty); }
            set { SetValue(FcrFieldsProperty, value); OnPropertyChanged("FcrFields"); }
        }

        public string Comment {
            get { return (string)GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); OnPropertyChanged("Comment"); }
        }

        public ObservableCollection<ViewEventFcr> AttachedFcrs {
            get { return (ObservableCollection<ViewEventFcr>)GetValue(AttachedFcrsProperty); }
            set { SetValue(AttachedFcrsProperty, value); OnPropertyChanged("AttachedFcrs"); }
        }

        /// <summary>
        /// Copying the handler to a local first means a subscriber that unsubscribes on another
        /// thread between the null check and the call cannot cause a NullReferenceException.
        /// </summary>
        private void OnPropertyChanged(string PropertyName) {
            PropertyChangedEventHandler PCHandler = PropertyChanged;
            if (PCHandler != null) {
                PCHandler(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        /// <summary>
        /// Returns false at the first differing value. Strings compare by content, with null equal
        /// only to null. Other must not be null, and the parent ViewEvent is not compared.
        /// </summary>
        public bool ConfigEquals(ViewEventFcr Other) {
            if (this.Description != Other.Description) {
                return false;
            }
            if (this.Disabled != Other.Disabled) {
                return false;
            }
            if (this.EventType != Other.EventType) {
                return false;
            }
            // Errors match when both are null or both share an ErrorID. ErrorName is ignored, so
            // an "Unknown (42)" placeholder equals a store entry whose ErrorID is 42.
            if (this.FcrError != null) {
                if (Other.FcrError == null) {
                    return false;
                }
                if (this.FcrError.ErrorID != Other.FcrError.ErrorID) {
                    return false;
                }
            }
            else {
                if (Other.FcrError != null) {
                    return false;
                }
            }            
            if (this.FcrType != Other.FcrType) {
                return false;
            }
            if (this.Comment != Other.Comment) {
                return false;
            }
            if (!this.FcrFields.CollectionEqualsFCR(Other.FcrFields)) {
                return false;
            }
            return true;
        }
    }

}
