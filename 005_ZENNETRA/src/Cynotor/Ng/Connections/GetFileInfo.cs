/*
 * Looks up a file on a remote share on a worker thread and reports its FileInfo and version to the
 * caller through IGetFileInfo. Start returns at once, and DoWork delivers the result later from
 * that thread. Every callback is made while holding the lock on cynotor.ng.synchronization, so
 * callbacks run one at a time with those of the other connection helpers.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace Cynotor.Ng.Connections
{
    internal class GetFileInfo
    {
        public void Start(string Destination, string file, IGetFileInfo iGetFileInfo)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, Destination))
            {
                new Thread(() => DoWork(Destination, file, iGetFileInfo)).Start();
            }
        }

        private static void DoWork(string Destination, string file, IGetFileInfo iGetFileInfo)
        {
            // For example, Destination "srv1" and file "c$\app\x.exe" give \\srv1\c$\app\x.exe.
            string destpath = String.Format("\\\\{0}\\{1}", Destination, file);
            Cynotor.Ng.Zennetra.Session.FileInfoEx fi = new Cynotor.Ng.Zennetra.Session.FileInfoEx();

            try
            {
                if (File.Exists(destpath))
                {
                    FileInfo info = new FileInfo(destpath);
                    // FileVersion is null for a file that carries no version resource, and that
                    // null is passed on in fi.version.
                    FileVersionInfo inf = FileVersionInfo.GetVersionInfo(destpath);
                    fi.info = info;
                    fi.version = inf.FileVersion;

                    lock (cynotor.ng.synchronization)
                    {
                        using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, Destination))
                        {
                            iGetFileInfo.IGetFileInfo_Done(fi);
                        }
                        // Returning here skips the "File does not exist" report below.
                        return;
                    }
                }

                // File.Exists also returns false for a malformed path or a path the process may
                // not read, so those cases are reported as a missing file too.
                lock (cynotor.ng.synchronization)
                {
                    using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, Destination))
                    {
                        iGetFileInfo.IGetFileInfo_Error("File does not exist");
                    }
                }
            }
            catch (Exception ex)
            {
                lock (cynotor.ng.synchronization)
                {
                    using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
                    {
                        iGetFileInfo.IGetFileInfo_Error(ex.Message);
                    }
                }
            }
        }
    }
}
