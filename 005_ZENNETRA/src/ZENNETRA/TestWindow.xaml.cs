/*
 * A manual test window. Its buttons start a terminal-server status query and a ping against fixed
 * host names. UnitTestHelper receives the callbacks for both; each of its handlers only opens and
 * closes a trace scope, so results show up only as function entries in the trace. The out client
 * reference from each Start call is not read afterwards, and Button_Click has an empty body.
 */
using Cynotor.Ng.LogTrace;
using ZENNETRA.Portal.PControl;
using Cynotor.Ng.Connections;
using System.Windows;
using System.Windows.Controls;

namespace ZENNETRA
{
    public partial class TestWindow : Window
    {
        public TestWindow()
        {
            InitializeComponent();
        }

        private void btnGetTerminalServerStatus_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
                using (CLogTrace.FunctionEntry())
                {
                    object clientReference;
                    // The shared UnitTestHelper instance is passed as the callback receiver.
                    GetTerminalServerStatus.Start(UnitTestHelper.Instance, null, out clientReference, "testserver.example");
                }
        }

        private void btnPing_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
                using (CLogTrace.FunctionEntry())
                {
                    object clientReference;
                    PingV2.Start(UnitTestHelper.Instance, null, out clientReference, "testpc.example", 3);
                }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }

    /// <summary>
    /// A single shared instance; the private constructor stops others from being created.
    /// </summary>
    internal class UnitTestHelper : IGetTerminalServerStatus, IPingV2
    {
        internal static readonly UnitTestHelper Instance = new UnitTestHelper();
        private UnitTestHelper()
        {
        }

        /// <summary>
        /// This and the other callbacks below do nothing beyond trace entry and exit.
        /// </summary>
        void IGetTerminalServerStatus.Failed(object systemReference, object clientReference)
        {
            using (CLogTrace.FunctionEntry())
            {
            }
        }

        void IGetTerminalServerStatus.SuccessNoRemoteSession(object systemReference, object clientReference)
        {
            using (CLogTrace.FunctionEntry())
            {
            }
        }

        void IGetTerminalServerStatus.SuccessRemoteSession(object systemReference, object clientReference, string username, string clientname, string clientaddress, uint sessionID)
        {
            using (CLogTrace.FunctionEntry())
            {
            }
        }


        void IPingV2.IPing_Success(object systemReference, object clientReference, System.Net.NetworkInformation.PingCompletedEventArgs e)
        {
            using (CLogTrace.FunctionEntry())
            {
            }
        }
        void IPingV2.IPing_Error(object systemReference, object clientReference)
        {
            using (CLogTrace.FunctionEntry())
            {
            }
        }
    }
}
