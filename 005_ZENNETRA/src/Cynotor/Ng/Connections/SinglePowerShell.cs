using System;
using System.Diagnostics;
using System.Threading;

namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Opens a PowerShell window with an interactive remote session, on a new thread.
    /// </summary>
    internal class SinglePowerShell
    {
        public void Start(string IPAddress, string UserName, string Password, ISinglePowerShell iSinglePowerShell)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
            {
                new Thread(() => DoWork(IPAddress, UserName, Password, iSinglePowerShell)).Start();
            }
        }

        private void DoWork(string IPAddress, string UserName, string Password, ISinglePowerShell iSinglePowerShell)
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.FileName = "powershell.exe";
                // Host and user name go in single quotes with embedded single quotes doubled, so
                // O'Neil becomes 'O''Neil'. Null becomes an empty string. -NoExit keeps the window
                // open. The password is not put on the command line, where other processes can
                // read it: PowerShell takes it from its environment.
                proc.StartInfo.EnvironmentVariables["SessionPassword"] = Password ?? "";
                proc.StartInfo.Arguments = @"-NoExit –Command Enter-PSSession -ComputerName '" + (IPAddress ?? "").Replace("'", "''") + "' -Credential (New-Object System.Management.Automation.PSCredential -ArgumentList @('" + (UserName ?? "").Replace("'", "''") + @"',(ConvertTo-SecureString -String $env:SessionPassword -AsPlainText -Force)))";    
                using (var process = proc)
                {
                    process.Start();
                    // Close releases only this handle. The PowerShell window keeps running, and
                    // Done follows right after start.
                    process.Close();
                    lock (cynotor.ng.synchronization)
                    {
                        using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
                        {
                            iSinglePowerShell.ISinglePowerShell_Done();
                        }
                    }
                }

            }
            catch
            {
                lock (cynotor.ng.synchronization)
                {
                    using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
                    {
                        iSinglePowerShell.ISinglePowerShell_Error();
                    }
                }
            }
        }
    }
}
