/*
 * Holds the copy state of one file or directory: its name, source, relative path, progress, error
 * text and directory and failure flags. Progress starts at 0 when the constructor is not given a
 * value.
 */
using System.Windows;
using ZENNETRA.kernel.Connections;

namespace ZENNETRA.Data
{
    public class FileCopyStatus
    {
        public string FileName { get; private set; }
        private string Source { get; set; }
        public string RelativePath { get; private set; }
        public double progress { get; set; }
        public string Error { get; set; }
        public bool IsDirectory { get; set; }
        public bool Failed = false;

        /// <summary>
        /// Error, IsDirectory and Failed are not set here, so they start as null, false and false.
        /// </summary>
        public FileCopyStatus(string _FileName, string _Source, string _RelativePath, double _progress = 0)
        {
            FileName = _FileName;
            Source = _Source;
            progress = _progress;
            RelativePath = _RelativePath;
        }
    }
}
