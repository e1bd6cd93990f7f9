using System;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Threading;

namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Finds, through a remote runspace, the address of the client connected to the machine's
    /// remote desktop port 3389. Done gives "" when nobody is connected.
    /// </summary>
    internal class GetRDPUserIP
    {
        private const string Script =
            "$m = netstat -n | Select-String ':3389\\s+\\[?([0-9a-fA-F:.]+?)\\]?:\\d+\\s+ESTABLISHED' | Select-Object -First 1; if ($m) { $m.Matches[0].Groups[1].Value } else { '' }";

        private volatile bool _Canceled;

        public void Start(Runspace remoteRunspace, IGetRDPUserIP iGetRDPUserIP)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
            {
                new Thread(() => DoWork(remoteRunspace, iGetRDPUserIP)).Start();
            }
        }

        public void Cancel()
        {
            _Canceled = true;
        }

        private void DoWork(Runspace remoteRunspace, IGetRDPUserIP iGetRDPUserIP)
        {
            string ip = null;
            string error = null;
            try
            {
                // No output means nobody is connected and maps to "" rather than null.
                ip = InitPowerShell.Run(remoteRunspace, Script).FirstOrDefault() ?? "";
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, ip))
                {
                    // Checked under the lock, so after a Cancel made by a caller holding
                    // cynotor.ng.synchronization no callback follows. The runspace stays with the
                    // caller either way.
                    if (_Canceled)
                        return;
                    if (error == null)
                        iGetRDPUserIP.IGetRDPUserIP_Done(remoteRunspace, ip.Trim());
                    else
                        iGetRDPUserIP.IGetRDPUserIP_Error(remoteRunspace, error);
                }
            }
        }
    }
}
