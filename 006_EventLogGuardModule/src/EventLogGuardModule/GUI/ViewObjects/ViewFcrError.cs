/*
 * Holds an FCR error's ID and display name for binding. It is the type ViewEventFcr resolves
 * FcrErrorID to, and the type of the placeholders it builds for unknown IDs. ErrorID reads -1
 * until it is assigned. There is no ConfigEquals here; callers compare errors only by ErrorID.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace EventLogGuardModule.GUI.ViewObjects {
    class ViewFcrError: DependencyObject, INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty ErrorIDProperty =
            DependencyProperty.Register("ErrorID", typeof(int),
            typeof(ViewFcrError), new PropertyMetadata(-1));

        public static readonly DependencyProperty ErrorNameProperty =
            DependencyProperty.Register("ErrorName", typeof(string),
            typeof(ViewFcrError));

        public int ErrorID {
            get { return (int)GetValue(ErrorIDProperty); }
            set { SetValue(ErrorIDProperty, value); OnPropertyChanged("ErrorID"); }
        }

        public string ErrorName {
            get { return (string)GetValue(ErrorNameProperty); }
            set { SetValue(ErrorNameProperty, value); OnPropertyChanged("ErrorName"); }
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
