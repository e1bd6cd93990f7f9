/*
 * Disconnects from a server on a worker thread. When DriveLetter is not empty, it first unmaps
 * \\Destination\DriveLetter through cNetworkDrive. It then runs net use with /delete on
 * \\Destination in a hidden window and waits for it. Finally it reports IUMapDrive_Done(OK). OK is
 * true only when every step finished without an exception. Exceptions are written to the console,
 * and no Error callback is made.
 */
using System;
using System.Diagnostics;
using aejw;

namespace Cynotor.Ng.Connections
{
    internal class UMapDrive
    {
        public void Start(string Destination, string DriveLetter, IUMapDrive iUMapDrive)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, Destination))
            {
                new System.Threading.Thread(() => DoWork(Destination, DriveLetter, iUMapDrive)).Start();
            }
        }

        private void DoWork(string Destination, string DriveLetter, IUMapDrive iUMapDrive)
        {
            bool OK = false;
            cNetworkDrive oUMapDrive = new cNetworkDrive();

            try
            {
                if (DriveLetter != "")
                {
                    string temp = String.Format("\\\\{0}\\{1}", Destination, DriveLetter);
                    oUMapDrive.ShareName = temp;
                    oUMapDrive.UnMapDrive();
                }

                Process nprocess = new Process();
                ProcessStartInfo info = new ProcessStartInfo("net.exe");
                // Example: net use "\\srv1" /delete /y. Quotes are stripped so Destination stays one
                // argument. This runs even when the share step was skipped.
                info.Arguments = String.Format("use \"\\\\{0}\" /delete /y", (Destination ?? "").Replace("\"", ""));
                info.WindowStyle = ProcessWindowStyle.Hidden;
                nprocess.StartInfo = info;
                nprocess.Start();
                // The exit code of net.exe is not read, so OK shows only that no exception
                // occurred.
                nprocess.WaitForExit();

                OK = true;
            }
            catch (System.Exception ex)
            {
                // A failure in any step leaves OK false, but Done is still sent below.
                Console.Out.WriteLine(ex);
            }

            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, Destination))
                {
                    iUMapDrive.IUMapDrive_Done(OK);
                }
            }
        }
    }
}
