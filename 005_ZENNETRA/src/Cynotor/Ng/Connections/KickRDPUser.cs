using System;
using System.Management.Automation.Runspaces;
using System.Threading;

namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Logs off, through a remote runspace, every active remote desktop session (rdp-tcp#n) of the
    /// machine, so that a new connection can take it over.
    /// </summary>
    internal class KickRDPUser
    {
        private const string Script =
            "foreach ($l in (query session)) { if ($l -match 'rdp-tcp#\\d+\\s+\\S+\\s+(\\d+)\\s+Active') { logoff $matches[1] } }";

        public void Start(Runspace remoteRunspace, IKickRDPUser iKickRDPUser)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
            {
                new Thread(() => DoWork(remoteRunspace, iKickRDPUser)).Start();
            }
        }

        private static void DoWork(Runspace remoteRunspace, IKickRDPUser iKickRDPUser)
        {
            string error = null;
            try
            {
                InitPowerShell.Run(remoteRunspace, Script);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
                {
                    if (error == null)
                        iKickRDPUser.IKickRDPUser_Done(remoteRunspace);
                    else
                        iKickRDPUser.IKickRDPUser_Error(remoteRunspace, error);
                }
            }
        }
    }
}
