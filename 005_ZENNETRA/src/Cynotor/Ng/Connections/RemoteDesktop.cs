/*
 * Opens a Remote Desktop session on a worker thread and then reports IRemoteDesktop_Done("ok").
 * Fullscreen or windowed mode, and the window size, come from the global GUI options. In windowed
 * mode, if DNS resolves MachineName, the name is used as the address. The session opens on the
 * given screen. No Error callback is made from this class.
 */
using System.Net;
using System;
using System.Threading;
using System.Windows.Forms;

namespace Cynotor.Ng.Connections
{
    internal class RemoteDesktop
    {
        public void Start(string MachineName, string IPAddress, string UserName, string Password, Screen Screen, IRemoteDesktop iRemoteDesktop)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
            {
                new Thread(() => DoWork(MachineName, IPAddress, UserName, Password, Screen, iRemoteDesktop)).Start();
            }
        }

        private void DoWork(string MachineName, string IPAddress, string UserName, string Password, Screen Screen, IRemoteDesktop iRemoteDesktop)
        {
            // In windowed mode the size is taken from resWidth and resHeight. In fullscreen mode
            // no size is passed.
            ZENNETRA.RDP.Connection.ScreenSettings screenSettings =
                            (ZENNETRA.Data.ZENNETRAOptions.GUIOptions.IsFullScreen
                            ? ZENNETRA.RDP.Connection.ScreenSettings.Fullscreen
                            : ZENNETRA.RDP.Connection.ScreenSettings.Windowed(ZENNETRA.Data.ZENNETRAOptions.GUIOptions.resWidth, ZENNETRA.Data.ZENNETRAOptions.GUIOptions.resHeight));
            
                try
                {
                    // GetHostEntry throws when the name cannot be resolved, rather than returning
                    // null. In fullscreen mode IPAddress is kept even when the name resolves.
                    if ((System.Net.Dns.GetHostEntry(MachineName) != null) && (screenSettings.Mode == ZENNETRA.RDP.Connection.ScreenMode.Windowed))
                    {
                        IPAddress = MachineName;
                    }
                }
                catch (Exception)
                {
                    // The message box blocks this worker thread until it is dismissed, and the
                    // connection starts only after that.
                    MessageBox.Show("Dns Resolve Failed, Connecting via IP Address.");
                }
                finally
                {
                    // Placed in finally, the connection is attempted whether the DNS lookup
                    // succeeded or failed.
                    ZENNETRA.RDP.Connection.Start(MachineName, IPAddress, UserName, Password, screenSettings, new ZENNETRA.RDP.OpenOnScreen(Screen));                   
                }

                lock (cynotor.ng.synchronization)
                {
                    using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
                    {
                        iRemoteDesktop.IRemoteDesktop_Done("ok");
                    }
                }
            }
        }    
}
