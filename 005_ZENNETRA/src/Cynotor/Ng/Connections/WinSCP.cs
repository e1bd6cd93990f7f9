using System;
using System.Diagnostics;
using System.Threading;


namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Starts WinSCP on a new thread and reports Done once the process starts.
    /// </summary>
    internal class WinSCP
    {
        public void Start(string ServerName, string UserName, string PassWord, string PuttyLocation, IWinSCP iWinSCP)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
            {
                new Thread(() => DoWork(ServerName, UserName, PassWord, PuttyLocation, iWinSCP)).Start();
            }
        }

        private void DoWork(string ServerName, string UserName, string PassWord, string WinSCPLocation, IWinSCP iWinSCP)
        {
            try
            {         
                ProcessStartInfo pro = new ProcessStartInfo();
                pro.FileName         = WinSCPLocation;
                string       args    = "";

                // If either credential is empty, args stays empty and WinSCP starts with no
                // session.
                if (!String.IsNullOrEmpty(UserName) && !String.IsNullOrEmpty(PassWord))
                {
                    // Escaping stops ':', '@' or '/' in credentials from breaking the URL, so
                    // "p@ss" becomes "p%40ss". The server name is not escaped and gets a fixed
                    // domain suffix and port 22.
                    args = "scp://" + Uri.EscapeDataString(UserName) + ":" + Uri.EscapeDataString(PassWord) + "@" + ServerName + ".corp.example:22";
                }

                // args is parsed as a format string. A brace in it throws FormatException, which
                // is reported as Error.
                pro.Arguments        = String.Format(args);
                Process.Start(pro);

                lock (cynotor.ng.synchronization)
                {
                    using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
                    {
                        iWinSCP.IWinSCP_Done();
                    }
                }
            }
            catch
            {
                lock (cynotor.ng.synchronization)
                {
                    using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
                    {
                        iWinSCP.IWinSCP_Error();
                    }
                }
            }
        }
    }
}
