using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Threading;

namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Opens a PowerShell remoting runspace (WinRM, http port 5985) to a machine with the given
    /// credentials on a new thread. Done hands the open runspace to the caller, who closes it. After
    /// Cancel the result is dropped and a runspace that still opens is closed again.
    /// </summary>
    internal class InitPowerShell
    {
        private volatile bool _Canceled;

        public void Start(string HostAddress, string UserName, string Password, IInitPowerShell iInitPowerShell)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, HostAddress))
            {
                new Thread(() => DoWork(HostAddress, UserName, Password, iInitPowerShell)).Start();
            }
        }

        public void Cancel()
        {
            _Canceled = true;
        }

        private void DoWork(string HostAddress, string UserName, string Password, IInitPowerShell iInitPowerShell)
        {
            Runspace runspace = null;
            string error = null;
            try
            {
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri(String.Format("http://{0}:5985/wsman", HostAddress)), "http://schemas.microsoft.com/powershell/Microsoft.PowerShell", Credential(UserName, Password));
                connectionInfo.OpenTimeout = 10000;
                runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                runspace.Open();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                runspace = null;
            }

            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, HostAddress))
                {
                    if (_Canceled)
                    {
                        if (runspace != null)
                            runspace.Close();
                        return;
                    }
                    if (error == null)
                        iInitPowerShell.IInitPowerShell_Done(runspace);
                    else
                        iInitPowerShell.IInitPowerShell_Error(error);
                }
            }
        }

        /// <summary>
        /// Empty credentials leave the current user's.
        /// </summary>
        internal static PSCredential Credential(string UserName, string Password)
        {
            if (String.IsNullOrEmpty(UserName))
                return PSCredential.Empty;
            SecureString password = new SecureString();
            foreach (char c in Password ?? "")
                password.AppendChar(c);
            password.MakeReadOnly();
            return new PSCredential(UserName, password);
        }

        /// <summary>
        /// Runs a script in the runspace and gives its output objects as text; an error record
        /// throws with its message.
        /// </summary>
        internal static List<string> Run(Runspace remoteRunspace, string script)
        {
            using (PowerShell powerShell = PowerShell.Create())
            {
                powerShell.Runspace = remoteRunspace;
                powerShell.AddScript(script);
                List<string> output = powerShell.Invoke().Where(o => o != null).Select(o => o.ToString()).ToList();
                if (powerShell.HadErrors && powerShell.Streams.Error.Count > 0)
                    throw new Exception(powerShell.Streams.Error[0].ToString());
                return output;
            }
        }
    }
}
