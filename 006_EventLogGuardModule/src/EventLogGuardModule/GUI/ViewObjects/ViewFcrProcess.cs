/*
 * Describes an FCR process for binding: its ID, its name, and lists of errors and fields.
 * ViewSource resolves its FcrProcessID to an instance of this type, or builds one named "Unknown
 * (id)" when no entry matches. There is no constructor, so a new instance reports ProcessID -1 and
 * both collections null. ViewSource compares processes only by ProcessID.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace EventLogGuardModule.GUI.ViewObjects {
    class ViewFcrProcess : DependencyObject, INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty ProcessIDProperty =
            DependencyProperty.Register("ProcessID", typeof(int),
            typeof(ViewFcrProcess), new PropertyMetadata(-1));

        public static readonly DependencyProperty ProcessNameProperty =
            DependencyProperty.Register("ProcessName", typeof(string),
            typeof(ViewFcrProcess));

        /// <summary>
        /// Errors and Fields register no default. Reading either on a new instance returns null, so
        /// a collection must be assigned before items are added.
        /// </summary>
        public static readonly DependencyProperty ErrorsProperty =
            DependencyProperty.Register("Errors", typeof(ObservableCollection<ViewFcrError>),
            typeof(ViewFcrProcess));

        public static readonly DependencyProperty FieldsProperty =
            DependencyProperty.Register("Fields", typeof(ObservableCollection<ViewFcrField>),
            typeof(ViewFcrProcess));

        public int ProcessID {
            get { return (int)GetValue(ProcessIDProperty); }
            set { SetValue(ProcessIDProperty, value); OnPropertyChanged("ProcessID"); }
        }

        public string ProcessName {
            get { return (string)GetValue(ProcessNameProperty); }
            set { SetValue(ProcessNameProperty, value); OnPropertyChanged("ProcessName"); }
        }

        public ObservableCollection<ViewFcrError> Errors {
            get { return (ObservableCollection<ViewFcrError>)GetValue(ErrorsProperty); }
            set { SetValue(ErrorsProperty, value); OnPropertyChanged("Errors"); }
        }

        public ObservableCollection<ViewFcrField> Fields {
            get { return (ObservableCollection<ViewFcrField>)GetValue(FieldsProperty); }
            set { SetValue(FieldsProperty, value); OnPropertyChanged("Fields"); }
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
