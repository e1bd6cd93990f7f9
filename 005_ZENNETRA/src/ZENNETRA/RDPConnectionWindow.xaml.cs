/*
 * Asks whether to take over an existing remote session, and reports the answer through
 * IRDPConnectionWindow_Done. Yes reports true, sets hasBeenKicked, then closes. No and the
 * title-bar close just close the window, and the Closing handler reports false. The flag stops a
 * second report after Yes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cynotor.Ng.LogTrace;

namespace ZENNETRA
{
    public partial class RDPConnectionWindow : MahApps.Metro.Controls.MetroWindow
    {
        private IRDPConnectionWindow _iRDPConnectionWindow;
        private bool hasBeenKicked = false;

        public RDPConnectionWindow(IRDPConnectionWindow iRDPConnectionWindow)
        {
            _iRDPConnectionWindow = iRDPConnectionWindow;

            InitializeComponent();
        }

        /// <summary>
        /// Runs on every close, whether by a button or the title bar, so false is reported here
        /// unless Yes already reported true.
        /// </summary>
        private void KickAndConnectButton_Closing(object sender, CancelEventArgs e)
        {
            lock (cynotor.ng.synchronization)
                using (CLogTrace.FunctionEntry())
                {
                    if (!hasBeenKicked)
                        _iRDPConnectionWindow.IRDPConnectionWindow_Done(false);
                }
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
                using (CLogTrace.FunctionEntry())
                {
                    _iRDPConnectionWindow.IRDPConnectionWindow_Done(true);
                    hasBeenKicked = true;
                    this.Close();
                }
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            // Only closes; the Closing handler sends the false answer.
            hasBeenKicked = false;
            this.Close();
        }

    }
}
