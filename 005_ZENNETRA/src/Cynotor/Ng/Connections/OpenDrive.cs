using System;
using System.Diagnostics;
using System.Threading;

namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Opens \\host\share\path in Windows Explorer on a new thread, once net use has connected the
    /// host. Done follows whether or not Explorer could be started.
    /// </summary>
    internal class OpenDrive
    {
        public void Start(string HostnameOrAddress, string ShareName, string Path, IOpenDrive iOpenDrive)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, HostnameOrAddress))
            {
                new Thread(() => DoWork(HostnameOrAddress, ShareName, Path, iOpenDrive)).Start();
            }
        }

        private static void DoWork(string HostnameOrAddress, string ShareName, string Path, IOpenDrive iOpenDrive)
        {
            try
            {
                // Example: "srv1", "c$" and "logs\app\" give \\srv1\c$\logs\app\.
                string unc = String.Format("\\\\{0}\\{1}\\{2}", HostnameOrAddress, ShareName, Path ?? "");
                Process.Start(new ProcessStartInfo("explorer.exe", PuttySSH.QuoteArgument(unc)));
            }
            catch (Exception ex)
            {
                cynotor.ng.logtrace.Log("Could not open {0}: {1}", HostnameOrAddress, ex.Message);
            }

            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, HostnameOrAddress))
                {
                    iOpenDrive.IOpenDrive_Done();
                }
            }
        }
    }
}
