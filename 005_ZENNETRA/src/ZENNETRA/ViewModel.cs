/*
 * Holds the window's title and selected tab, and raises PropertyChanged so bound views refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZENNETRA
{
    public class ViewModel : INotifyPropertyChanged
    {
        private string _appTitle = "ZENNETRA";

        public event PropertyChangedEventHandler PropertyChanged;

        public string AppTitle
        {
            get { return _appTitle; }
            set
            {
                // An equal title returns early, so no event fires. SelectedTab, by contrast,
                // raises its event on every set, even with the same value.
                if (_appTitle == value) return;
                _appTitle = value;
                OnPropertyChanged("AppTitle");
            }
        }
        /// <summary>
        /// The name passed must match the property exactly, because listeners compare it to tell
        /// what changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        private MainWindow.MachineListTabs _selectedTab;

        public MainWindow.MachineListTabs SelectedTab 
        { get { return _selectedTab; } set { _selectedTab = value; OnPropertyChanged("SelectedTab"); } }
    }
}
