using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Lists the files of one directory (not its subdirectories) on a new thread, keeping those
    /// whose name matches the filter and whose last write time lies in the date range. An empty
    /// filter takes every file, a filter without wildcards matches any name containing it, and a
    /// date left at default(DateTime) does not bound the range. The end date counts as a whole day.
    /// </summary>
    internal class GetFileList
    {
        public void Start(string Path, DateTime StartDate, DateTime EndDate, string Filter, IGetFileList iGetFileList)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, Path))
            {
                new Thread(() => DoWork(Path, StartDate, EndDate, Filter, iGetFileList)).Start();
            }
        }

        private static void DoWork(string Path, DateTime StartDate, DateTime EndDate, string Filter, IGetFileList iGetFileList)
        {
            List<string> files = new List<string>();
            string error = null;
            try
            {
                string pattern = String.IsNullOrEmpty(Filter) ? "*" : (Filter.IndexOfAny(new char[] { '*', '?' }) < 0 ? "*" + Filter + "*" : Filter);
                foreach (string file in Directory.GetFiles(Path, pattern))
                {
                    DateTime modified = File.GetLastWriteTime(file);
                    if (StartDate != default(DateTime) && modified < StartDate)
                        continue;
                    if (EndDate != default(DateTime) && modified >= EndDate.Date.AddDays(1))
                        continue;
                    // The names are given back in the caller's form, "\\host\share\dir\name", which
                    // FetchFiles splits on backslashes.
                    files.Add(Path.TrimEnd('\\') + "\\" + System.IO.Path.GetFileName(file));
                }
                files.Sort(StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, Path))
                {
                    if (error == null)
                        iGetFileList.IGetFileList_Done(files);
                    else
                        iGetFileList.IGetFileList_Error(error);
                }
            }
        }
    }
}
