using System;
using System.Diagnostics;
using System.Threading;

namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Opens the system information of a remote machine (msinfo32 /computer name) on a new thread
    /// and reports Done once the program has started, Error if it could not be started.
    /// </summary>
    internal class GSI
    {
        public void Start(string NameOrIpAddress, IGSI iGSI)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, NameOrIpAddress))
            {
                new Thread(() => DoWork(NameOrIpAddress, iGSI)).Start();
            }
        }

        private static void DoWork(string NameOrIpAddress, IGSI iGSI)
        {
            bool OK = true;
            try
            {
                Process.Start(new ProcessStartInfo("msinfo32.exe", "/computer " + PuttySSH.QuoteArgument(NameOrIpAddress)));
            }
            catch (Exception ex)
            {
                OK = false;
                cynotor.ng.logtrace.Log("Could not start msinfo32 for {0}: {1}", NameOrIpAddress, ex.Message);
            }

            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, NameOrIpAddress))
                {
                    if (OK)
                        iGSI.IGSI_Done();
                    else
                        iGSI.IGSI_Error();
                }
            }
        }
    }
}
