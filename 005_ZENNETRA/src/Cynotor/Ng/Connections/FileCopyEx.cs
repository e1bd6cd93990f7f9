using System;
using System.IO;
using System.Threading;

namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Progress of the file that FileCopyEx is copying, 0 to 100.
    /// </summary>
    internal class CopyEventArgs : EventArgs
    {
        public double Percent;
    }

    /// <summary>
    /// Copies one file in blocks on a new thread, raising EventCopyHandler with the percentage after
    /// each block, and reports Done or Error once. Cancel stops the running copy, which then
    /// reports an error and removes the partial file.
    /// </summary>
    internal class FileCopyEx
    {
        public delegate void CopyEventHandler(FileCopyEx sender, CopyEventArgs e);
        public event CopyEventHandler EventCopyHandler;

        /// <summary>
        /// Volatile because Cancel runs on the caller's thread while the copy loop reads the flag
        /// on the worker thread.
        /// </summary>
        private volatile bool _Canceled;

        public void Start(string Source, string Destination, IFileCopyEx iFileCopyEx, bool OverwriteFiles)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, Destination))
            {
                // Reset so the same instance can copy again after a cancelled run.
                _Canceled = false;
                new Thread(() => DoWork(Source, Destination, iFileCopyEx, OverwriteFiles)).Start();
            }
        }

        public void Cancel()
        {
            _Canceled = true;
        }

        private void DoWork(string Source, string Destination, IFileCopyEx iFileCopyEx, bool OverwriteFiles)
        {
            string error = null;
            try
            {
                // Without OverwriteFiles an existing destination is left alone and reported.
                if (File.Exists(Destination) && !OverwriteFiles)
                {
                    error = "File already exists";
                }
                else
                {
                    // 1 MiB blocks, one progress event per block: a 4 MiB file reports 25, 50, 75
                    // and 100.
                    byte[] buffer = new byte[1024 * 1024];
                    using (FileStream source = new FileStream(Source, FileMode.Open, FileAccess.Read))
                    using (FileStream destination = new FileStream(Destination, FileMode.Create, FileAccess.Write))
                    {
                        long length = source.Length;
                        long done = 0;
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // Checked before the write, so no block is written after a cancel. A
                            // Cancel that comes after the last block still counts, and the
                            // complete copy is then deleted below.
                            if (_Canceled)
                                break;
                            destination.Write(buffer, 0, read);
                            done += read;
                            // Copied to a local so an unsubscribe between the null check and the
                            // call cannot leave a null handler.
                            CopyEventHandler handler = EventCopyHandler;
                            if (handler != null)
                                handler(this, new CopyEventArgs() { Percent = length == 0 ? 100 : done * 100.0 / length });
                        }
                    }
                    // Runs after both streams are closed, so the delete is not blocked by this
                    // process's own handle.
                    if (_Canceled)
                    {
                        File.Delete(Destination);
                        error = "Cancelled";
                    }
                    else
                    {
                        // Set after the destination stream is closed, so a flush on close cannot
                        // overwrite the copied time.
                        File.SetLastWriteTime(Destination, File.GetLastWriteTime(Source));
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            // Exactly one callback per copy, on the copy thread and under the shared lock.
            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, Destination))
                {
                    if (error == null)
                        iFileCopyEx.IFileCopyEx_Done();
                    else
                        iFileCopyEx.IFileCopyEx_Error(error);
                }
            }
        }
    }
}
