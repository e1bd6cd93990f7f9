using System;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Threading;

namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Resolves, on the remote machine, the host name of the remote desktop client at the given
    /// address; the name is what the connection dialog shows.
    /// </summary>
    internal class GetRDPUserName
    {
        private volatile bool _Canceled;

        public void Start(Runspace remoteRunspace, string IP, IGetRDPUserName iGetRDPUserName)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, IP))
            {
                new Thread(() => DoWork(remoteRunspace, IP, iGetRDPUserName)).Start();
            }
        }

        public void Cancel()
        {
            _Canceled = true;
        }

        private void DoWork(Runspace remoteRunspace, string IP, IGetRDPUserName iGetRDPUserName)
        {
            string name = null;
            string error = null;
            try
            {
                // Single quotes are doubled so the address stays one PowerShell literal, for
                // example a'b becomes 'a''b'. The lookup runs on the remote machine, so it uses
                // that machine's name resolution.
                name = InitPowerShell.Run(remoteRunspace, String.Format("[System.Net.Dns]::GetHostEntry('{0}').HostName", (IP ?? "").Replace("'", "''"))).FirstOrDefault();
                // Empty output counts as an error, so Done is only called with a non-empty name.
                if (String.IsNullOrEmpty(name))
                    error = "No host name for " + IP;
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, IP))
                {
                    // Same rule as in GetRDPUserIP: after a Cancel made under the shared lock,
                    // neither callback runs.
                    if (_Canceled)
                        return;
                    if (error == null)
                        iGetRDPUserName.IGetRDPUserName_Done(name);
                    else
                        iGetRDPUserName.IGetRDPUserName_Error(error);
                }
            }
        }
    }
}
