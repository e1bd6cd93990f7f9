namespace Cynotor.Ng.Job
{
    using System;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Callbacks of CreateLog.
    /// </summary>
    public interface ICreateLog
    {
        void ICreateLog_Done();
        void ICreateLog_Error();
    }

    /// <summary>
    /// Writes a text to a new file "yyyyMMdd-HHmmss-MACHINE&lt;suffix&gt;" in a directory (for example
    /// the PowerShell log share) on a new thread, MACHINE being this computer's name.
    /// </summary>
    public class CreateLog
    {
        public void Start(string Directory, string Text, string Suffix, ICreateLog iCreateLog)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, Directory))
            {
                new Thread(() => DoWork(Directory, Text, Suffix, iCreateLog)).Start();
            }
        }

        private static void DoWork(string Directory, string Text, string Suffix, ICreateLog iCreateLog)
        {
            bool OK = true;
            try
            {
                string name = String.Format("{0:yyyyMMdd-HHmmss}-{1}{2}", DateTime.Now, Environment.MachineName, Suffix);
                File.WriteAllText(Directory.TrimEnd('\\') + "\\" + name, Text);
            }
            catch (Exception ex)
            {
                OK = false;
                cynotor.ng.logtrace.Log("Could not write log to {0}: {1}", Directory, ex.Message);
            }

            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, Directory))
                {
                    if (OK)
                        iCreateLog.ICreateLog_Done();
                    else
                        iCreateLog.ICreateLog_Error();
                }
            }
        }
    }
}
