/*
 * Holds an FCR field definition's ID and display name for binding. It is the type
 * ViewEventFcrField resolves FcrFieldID to, and the type of the "Unknown (id)" placeholders it
 * creates. FieldID reads -1 until it is assigned. Callers compare definitions only by FieldID, so
 * FieldName never affects equality.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace EventLogGuardModule.GUI.ViewObjects {
    class ViewFcrField : DependencyObject, INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty FieldIDProperty =
            DependencyProperty.Register("FieldID", typeof(int),
            typeof(ViewFcrField), new PropertyMetadata(-1));

        public static readonly DependencyProperty FieldNameProperty =
            DependencyProperty.Register("FieldName", typeof(string),
            typeof(ViewFcrField));

        public int FieldID {
            get { return (int)GetValue(FieldIDProperty); }
            set { SetValue(FieldIDProperty, value); OnPropertyChanged("FieldID"); }
        }

        public string FieldName {
            get { return (string)GetValue(FieldNameProperty); }
            set { SetValue(FieldNameProperty, value); OnPropertyChanged("FieldName"); }
        }

        /// <summary>
        /// The handler is copied to a local so an unsubscribe between the check and the call cannot
        /// cause a NullReferenceException.
        /// </summary>
        private void OnPropertyChanged(string PropertyName) {
            PropertyChangedEventHandler PCHandler = PropertyChanged;
            if (PCHandler != null) {
                PCHandler(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
    }
}
