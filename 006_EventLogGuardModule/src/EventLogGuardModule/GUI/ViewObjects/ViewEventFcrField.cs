/*
 * Represents one field value inside an FCR rule for binding, linking a parent ViewEventFcr, a
 * resolved ViewFcrField definition, a value string and a key-field flag. The config constructor
 * copies an EventLogGuard.Config.EventFcrField and resolves its FcrFieldID against
 * SrConfigStore.FcrFields, falling back to a placeholder when the ID is missing. ConfigEquals
 * compares the flag, the value and the definition by FieldID.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using EventLogGuard.Config;

namespace EventLogGuardModule.GUI.ViewObjects {

    class ViewEventFcrField : DependencyObject, INotifyPropertyChanged, IConfig<ViewEventFcrField> {

        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty ViewEventFcrProperty =
            DependencyProperty.Register("ViewEventFcr", typeof(ViewEventFcr),
            typeof(ViewEventFcrField));

        public static readonly DependencyProperty IsKeyFieldProperty =
            DependencyProperty.Register("IsKeyField", typeof(bool),
            typeof(ViewEventFcrField), new PropertyMetadata(false));

        public static readonly DependencyProperty FcrFieldProperty =
            DependencyProperty.Register("FcrField", typeof(ViewFcrField),
            typeof(ViewEventFcrField));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string),
            typeof(ViewEventFcrField));

        /// <summary>
        /// This type holds no collection, so the parent-only constructor only sets the back
        /// reference and leaves FcrField null.
        /// </summary>
        public ViewEventFcrField(ViewEventFcr ViewEventFcr) {
            this.ViewEventFcr = ViewEventFcr;
        }

        /// <summary>
        /// The parent-only constructor runs first, so ViewEventFcr is set before the config values
        /// are copied.
        /// </summary>
        public ViewEventFcrField(ViewEventFcr ViewEventFcr, SrConfigStore SrConfigStore, EventLogGuard.Config.EventFcrField Field)
            : this(ViewEventFcr) {
            IsKeyField = Field.IsKeyField;
            // The first definition with a matching FieldID wins. No match gives null, which is
            // handled below.
            FcrField = SrConfigStore.FcrFields.Where(f => f.FieldID == Field.FcrFieldID).FirstOrDefault();
            // An unmatched ID becomes a placeholder that is not added to the store. For example,
            // FcrFieldID 7 gives FieldID 7 and FieldName "Unknown (7)".
            if (FcrField == null) {
                FcrField = new ViewFcrField() {
                    FieldID = Field.FcrFieldID,
                    FieldName = String.Format("Unknown ({0})", Field.FcrFieldID)
                };
            }
            Value = Field.Value;
        }

        public ViewEventFcr ViewEventFcr {
            get { return (ViewEventFcr)GetValue(ViewEventFcrProperty); }
            set { SetValue(ViewEventFcrProperty, value); OnPropertyChanged("ViewEventFcr"); }
        }

        public bool IsKeyField {
            get { return (bool)GetValue(IsKeyFieldProperty); }
            set { SetValue(IsKeyFieldProperty, value); OnPropertyChanged("IsKeyField"); }
        }

        public ViewFcrField FcrField {
            get { return (ViewFcrField)GetValue(FcrFieldProperty); }
            set { SetValue(FcrFieldProperty, value); OnPropertyChanged("FcrField"); }
        }

        public string Value {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); OnPropertyChanged("Value"); }
        }

        private void OnPropertyChanged(string PropertyName) {
            PropertyChangedEventHandler PCHandler = PropertyChanged;
            if (PCHandler != null) {
                PCHandler(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        /// <summary>
        /// Other must not be null. Value compares by string content, and the parent ViewEventFcr is
        /// not compared.
        /// </summary>
        public bool ConfigEquals(ViewEventFcrField Other) {
            if (this.IsKeyField != Other.IsKeyField) {
                return false;
            }
            if (this.Value != Other.Value) {
                return false;
            }
            // Definitions match when both are null or both share a FieldID. FieldName is ignored,
            // so a placeholder equals a real definition with the same ID.
            if (this.FcrField != null) {
                if (Other.FcrField == null) {
                    return false;
                }
                if (this.FcrField.FieldID != Other.FcrField.FieldID) {
                    return false;
                }
            }
            else {
                if (Other.FcrField != null) {
                    return false;
                }
            }
            return true;
        }
    }
}
