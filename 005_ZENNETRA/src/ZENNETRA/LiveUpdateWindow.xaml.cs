/*
 * Shows the change notes for an update and passes the user's choice to an ILiveUpdate. The Update
 * button starts the update, and picking an interval passes that delay in milliseconds to PostPone.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.IO;

namespace ZENNETRA
{
    /// <summary>
    /// Interaction logic for LiveUpdateWindow.xaml
    /// </summary>
    public partial class LiveUpdateWindow : MahApps.Metro.Controls.MetroWindow
    { 
        private ILiveUpdate _iLiveUpdate;
        public LiveUpdateWindow(ILiveUpdate iLiveUpdate)
        {
            InitializeComponent();

            _iLiveUpdate = iLiveUpdate;

            // Any failure to read the notes file shows a fallback text instead of ending the
            // window.
            try
            {
                tbVersionChanges.Text = File.ReadAllText(@"\\fileserver.example\VersionServer\Liveupdate\VendorSoftware\ZENNETRALiveUpdate\VersionChanges.txt");
            }
            catch (Exception)
            {
                tbVersionChanges.Text = "Failed to retrieve version file.";
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled first so repeated clicks cannot call Update more than once.
            btnUpdate.IsEnabled = false;

            _iLiveUpdate.Update();
        }

        private void cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selected = ((ComboBoxItem)((ComboBox)sender).SelectedItem).Content.ToString(); ;

            // The text of the chosen item is mapped to milliseconds; for example "4 hours" gives
            // 4*60*60*1000 = 14,400,000. Text not listed leaves 0, which is still passed to
            // PostPone.
            int time = 0;
            switch (selected)
            {
                case "10 minutes":
                    time = 10 * 60 * 1000;
                    break;
                case "1 hour":
                    time = 60 * 60 * 1000;
                    break;
                case "4 hours":
                    time = 4*60 * 60 * 1000;
                    break;
                case "1 day":
                    time = 24*60 * 60 * 1000;
                    break;
                default:
                    break;
            }

            _iLiveUpdate.PostPone(time);
        }
    }
}
