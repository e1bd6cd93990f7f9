/*
 * Shows a log or trace file. If a process's main window title contains the file name, that window
 * is minimized and restored to bring it forward; otherwise the file is opened through
 * Process.Start. Every exception is swallowed.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Cynotor.Ng.LogTrace.Private
{
  class LogFileViewer
  {
    [DllImport("user32.dll")]
    static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    internal static void Show(string filename)
    {
      if (filename == null)
        return;
      try
      {
        bool found=false;
        foreach (Process p in Process.GetProcesses())
        {
          if (p.MainWindowTitle.Contains(filename))
          {
            found = true;
            IntPtr myWnd = p.MainWindowHandle;
            ShowWindow(myWnd, 6); // minimizes window
            ShowWindow(myWnd, 9); // restore window
            break;
          }
        }
        if (!found)
          Process.Start(filename.ToString());
      }
      catch { }
    }
  }
}
