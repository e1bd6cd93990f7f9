using System;
using System.Diagnostics;
using System.IO;
using System.Threading;


namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Starts WinSCP on a new thread and reports Done once the process starts. A password is
    /// handed over in a temporary file, removed once WinSCP exits.
    /// </summary>
    internal class WinSCP
    {
        public void Start(string ServerName, string UserName, string PassWord, string PuttyLocation, IWinSCP iWinSCP)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
            {
                // A background thread, as it waits for WinSCP and must not keep the program running.
                new Thread(() => DoWork(ServerName, UserName, PassWord, PuttyLocation, iWinSCP)) { IsBackground = true }.Start();
            }
        }

        private void DoWork(string ServerName, string UserName, string PassWord, string WinSCPLocation, IWinSCP iWinSCP)
        {
            try
            {         
                ProcessStartInfo pro = new ProcessStartInfo();
                pro.FileName         = WinSCPLocation;
                string       args    = "";
                string       pwfile  = null;

                // If either credential is empty, args stays empty and WinSCP starts with no
                // session.
                if (!String.IsNullOrEmpty(UserName) && !String.IsNullOrEmpty(PassWord))
                {
                    // The password is not put on the command line, where other processes can read
                    // it: it is written to a temporary file, and /passwordsfromfiles makes WinSCP
                    // read it from the file whose path stands in the URL in its place.
                    pwfile = Path.GetTempFileName();
                    File.WriteAllText(pwfile, PassWord);
                    // Escaping stops ':', '@' or '/' in the user name and the file's path from
                    // breaking the URL. The server name is not escaped and gets a fixed domain
                    // suffix and port 22.
                    args = "/passwordsfromfiles scp://" + Uri.EscapeDataString(UserName) + ":" + Uri.EscapeDataString(pwfile) + "@" + ServerName + ".corp.example:22";
                }

                Process p;
                try
                {
                    // args is parsed as a format string. A brace in it throws FormatException,
                    // which is reported as Error.
                    pro.Arguments        = String.Format(args);
                    p = Process.Start(pro);
                }
                catch
                {
                    if (pwfile != null)
                        File.Delete(pwfile);
                    throw;
                }

                lock (cynotor.ng.synchronization)
                {
                    using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
                    {
                        iWinSCP.IWinSCP_Done();
                    }
                }

                // The file holds the password, so it is removed once WinSCP exits.
                if (p != null && pwfile != null)
                {
                    try
                    {
                        p.WaitForExit();
                        File.Delete(pwfile);
                    }
                    catch
                    {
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
