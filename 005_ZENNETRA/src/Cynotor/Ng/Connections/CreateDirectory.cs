/*
 * Creates a directory on a worker thread and reports the outcome through an ICreateDirectory
 * callback. Start returns at once after spawning a thread that runs DoWork. DoWork creates the
 * directory if it is absent and signals done. If the directory already exists, the result depends
 * on OverwriteFiles: it signals done when the flag is true and an error when it is false. Any
 * exception is reported as an error carrying the exception message, and every callback runs while
 * holding the shared cynotor.ng.synchronization lock.
 */
namespace Cynotor.Ng.Connections
{
    using System;
    using Cynotor.Ng.LogTrace;
    using System.IO;
    using System.Net.NetworkInformation;

    internal class CreateDirectory
    {
        public void Start(String Path, ICreateDirectory iCreateDirectory, bool OverwriteFiles)
        {
            using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1, Path))
            {
                // The trace scope closes as soon as the thread is launched, so the caller must
                // expect the callback later, on this new thread rather than its own.
                new System.Threading.Thread(() => DoWork(Path, iCreateDirectory, OverwriteFiles)).Start();
            }
        }

        private static void DoWork(String Path, ICreateDirectory iCreateDirectory, bool OverwriteFiles)
        {
            try
            {
                if (!Directory.Exists(Path))
                {
                    Directory.CreateDirectory(Path);
                    lock (cynotor.ng.synchronization)
                    {
                        using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                        {
                            iCreateDirectory.ICreateDirectory_Done();
                        }
                    }
                    // Returning here keeps the existing-directory branch below from also running,
                    // so exactly one callback fires per call.
                    return;
                }

                lock (cynotor.ng.synchronization)
                {
                    using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                    {
                        // An existing directory counts as success only when the caller allows
                        // overwriting; otherwise the fixed "Directory already exists" text is
                        // sent.
                        if (!OverwriteFiles)
                        {
                            iCreateDirectory.ICreateDirectory_Error("Directory already exists");
                        }
                        else
                        {
                            iCreateDirectory.ICreateDirectory_Done();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                lock (cynotor.ng.synchronization)
                {
                    using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                    {
                        // Failures from Directory.Exists or Directory.CreateDirectory, such as a
                        // bad path or missing rights, arrive here, and only the message text
                        // reaches the caller.
                        iCreateDirectory.ICreateDirectory_Error(ex.Message);
                    }
                }
            }
        }
    }
}
