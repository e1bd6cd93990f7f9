/*
 * Maps the share \\HostnameOrAddress\DriveLetter through cNetworkDrive with the given credentials
 * on a worker thread, and reports the result through IMapDrive. A successful mapping produces
 * IMapDrive_Done(true). A failure produces IMapDrive_Error with the exception's message, followed
 * by IMapDrive_Done(false).
 */
using System;
using System.Threading;
using aejw;

namespace Cynotor.Ng.Connections
{
    internal class MapDrive
    {
        public void Start(string HostnameOrAddress, string DriveLetter, String UserName, string PassWord, IMapDrive iMapDrive)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, HostnameOrAddress))
            {
                new Thread(() => DoWork(HostnameOrAddress, DriveLetter, UserName, PassWord, iMapDrive)).Start();
            }          
        }

        private void DoWork(string HostnameOrAddress, string DriveLetter, string UserName, string PassWord, IMapDrive iMapDrive)
        {
            bool OK = true;
            cNetworkDrive oMapDrive = new cNetworkDrive();

            try
            {
                // The DriveLetter value is used as the share name, so "srv1" and "d$" give
                // \\srv1\d$.
                string temp = String.Format("\\\\{0}\\{1}", HostnameOrAddress, DriveLetter);
                oMapDrive.ShareName = temp;
                oMapDrive.MapDrive(UserName, PassWord);
            }
            catch (System.Exception ex)
            {
                OK = false;
                lock (cynotor.ng.synchronization)
                {
                    using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, HostnameOrAddress))
                    {
                        iMapDrive.IMapDrive_Error(ex.Message);
                    }
                }
            }

            // This block runs in both cases, so the caller always gets Done, even after an Error.
            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, HostnameOrAddress))
                {
                    iMapDrive.IMapDrive_Done(OK);
                }
            }
        }
    }
}
