using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Starts PuTTY for SSH on a new thread and reports Done once the process starts. A password is
    /// handed over in a temporary file, removed once PuTTY exits.
    /// </summary>
    internal class PuttySSH
    {
        public void Start(string IPAddress, string UserName, string PassWord, string PuttyLocation, IPuttySSH iPuttySSH)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
            {
                // A background thread, as it waits for PuTTY and must not keep the program running.
                new Thread(() => DoWork(IPAddress, UserName, PassWord, PuttyLocation, iPuttySSH)) { IsBackground = true }.Start();
            }
        }

        private void DoWork(string IPAddress, string UserName, string PassWord, string PuttyLocation, IPuttySSH iPuttySSH)
        {
            try
            {
                ProcessStartInfo pro = new ProcessStartInfo();
                pro.FileName = PuttyLocation;
                String args = "";
                String pwfile = null;
                // Credentials are passed only when both user and password are set. Otherwise only
                // the host is given.
                if (!String.IsNullOrEmpty(UserName) && !String.IsNullOrEmpty(PassWord))
                {
                    // user@host is quoted as one argument. The password is not put on the command
                    // line, where other processes can read it: PuTTY reads it from the first line
                    // of a temporary file given with -pwfile.
                    pwfile = Path.GetTempFileName();
                    File.WriteAllText(pwfile, PassWord);
                    args = "-ssh " + QuoteArgument(UserName + "@" + IPAddress) + " -pwfile " + QuoteArgument(pwfile);
                }
                else
                {
                    args = "-ssh " + QuoteArgument(IPAddress);
                }

                pro.Arguments = args;
                Process p;
                try
                {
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
                        iPuttySSH.IPuttySSH_Done();
                    }
                }

                // The file holds the password, so it is removed once PuTTY exits.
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
                        iPuttySSH.IPuttySSH_Error();
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a value in double quotes using Windows command-line escaping rules. Examples: a\"b
        /// becomes "a\\\"b", dir\ becomes "dir\\", and null becomes "".
        /// </summary>
        internal static string QuoteArgument(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value ?? "")
            {
                // Backslashes are held back because their meaning depends on the character that
                // follows.
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, 2n+1 backslashes parse back to n backslashes and a literal
                // quote. Elsewhere they stay literal.
                sb.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(ch);
            }
            // Trailing backslashes are doubled so they cannot escape the closing quote.
            sb.Append('\\', backslashes * 2);
            return sb.Append('"').ToString();
        }
    }
}
