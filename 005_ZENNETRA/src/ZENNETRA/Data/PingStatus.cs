/*
 * Holds one ping target's address, machine name, status text, result, attempt count and status
 * icon, and raises PropertyChanged after each setter stores its value, even when the value did not
 * change.
 */
using System.ComponentModel;

namespace ZENNETRA.Data
{
    /// <summary>
    /// One row of the ping window; every change is notified so the grid follows the pinging.
    /// </summary>
    public class PingStatus : INotifyPropertyChanged
    {
        private string _ip, _machine, _status, _result;
        private int _nrAttempts;
        private StatusImages _image;

        /// <summary>
        /// A new row's Image is notset, since that is the enum's zero value and the field is never
        /// initialised.
        /// </summary>
        public enum StatusImages
        {
            notset,
            check,
            close,
            busy
        }

        /// <summary>
        /// Each setter passes its own property name; a misspelt name would leave bindings on that
        /// property stale.
        /// </summary>
        public string IP { get { return _ip; } set { _ip = value; OnPropertyChanged("IP"); } }
        public string Machine { get { return _machine; } set { _machine = value; OnPropertyChanged("Machine"); } }
        public string Status { get { return _status; } set { _status = value; OnPropertyChanged("Status"); } }
        public string Result { get { return _result; } set { _result = value; OnPropertyChanged("Result"); } }
        public int NrAttempts { get { return _nrAttempts; } set { _nrAttempts = value; OnPropertyChanged("NrAttempts"); } }
        public StatusImages Image { get { return _image; } set { _image = value; OnPropertyChanged("Image"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            // With no handler attached, the change is simply not announced.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
