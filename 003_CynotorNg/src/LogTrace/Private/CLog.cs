/*
 * Writes the log asynchronously: Log stamps each line with the time and thread id on the calling
 * thread and queues it, and a worker thread at lowest priority appends the queued lines to the log
 * file. The worker opens the file when needed and writes in batches. It closes the file after a
 * read timeout, or once more than 1000 lines have gone through one opening, and the next line then
 * reopens it in append mode. Init, or enabling the log, starts the worker; Exit signals the end of
 * the queue, waits for the worker and resets the queue.
 */
using System;
using System.Linq;
using Cynotor.Queues;
using System.Threading;
using System.IO;
using System.Diagnostics;

namespace Cynotor.Ng.LogTrace.Private
{
  class CLog
  {
    private CLog()
    {
      // Log lines go through a CynotorQueue constructed with 20 to the worker thread.
      _queue = new CynotorQueue<LogElement>(20);
      _Enabled = true;
    }
    static readonly CLog instance = new CLog();
    public static CLog Instance { get { return instance; } }
    public int QueueSize { get { if (_queue != null) return _queue.Count; else return 0; } }

    ~CLog()
    {
      _queue.Close();
      _queue = null;
    }
    public bool Init()
    {
      if (_Enabled)
      {
        _TheWorkerThread = new Thread(new ThreadStart(WorkerThread));
        _TheWorkerThread.Priority = ThreadPriority.Lowest;
        _TheWorkerThread.Name = "Framework Log thread";
        _TheWorkerThread.Start();
      }
      return true;
    }
    public void Exit()
    {
      _queue.SignalEnd();
      // Join waits until the worker sees eShutdown and closes the file, so the queue is reset only
      // after that.
      if (_TheWorkerThread != null)
        _TheWorkerThread.Join();
      _queue.Reset();
    }
    public bool Enabled {
      get { return _Enabled; }
      set 
      { 
        _Enabled = value;
        // Turning logging off leaves the worker running; turning it on starts a worker only when
        // none exists.
        if (_Enabled && (_TheWorkerThread == null))
        {
          _TheWorkerThread = new Thread(new ThreadStart(WorkerThread));
          _TheWorkerThread.Priority = ThreadPriority.Lowest;
          _TheWorkerThread.Name = "Framework Log thread";
          _TheWorkerThread.Start();
        }
      }
    }
    internal void Log(string Text)
    {
      if (_Enabled)
      {
        var elem = new LogElement(Text);
        _queue.Write(elem);
      }
    }
    private CynotorQueue<LogElement> _queue;
    private Thread _TheWorkerThread;
    private bool _Enabled;
    class LogElement
    {
      string _sLogString;
      public LogElement(string sLogText)
      {
        // The time and thread id are taken when the line is queued, not when it is written; thread
        // 12 shows as [   12].
        _sLogString = string.Format("{0} [{1,5}] {2}", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), Thread.CurrentThread.ManagedThreadId.ToString(), sLogText);
      }
      public string LogText { get { return _sLogString; } }
    }
    private void WorkerThread()
    {
      LogElement logElement;
      StreamWriter logFile = null;
      int LineCounter = 0;
      for (; ; )
      {
        EReadResult eRes = _queue.Read(out logElement,100);
        switch (eRes)
        {
          case EReadResult.eOk: // element read
            // A failed open is reported to System.Diagnostics.Trace, and the element is dropped
            // because logFile stays null.
            if (logFile == null)
            {
              try
              {
                logFile = new StreamWriter(File.Open(cynotor.ng.logtrace.LogFilename, FileMode.Append, FileAccess.Write,FileShare.Read | FileShare.Delete));                
              }
              catch (Exception ex)
              {
                System.Diagnostics.Trace.WriteLine(ex.Message);
              }
              LineCounter = 0;
            }
            if (logFile != null)
            {
              try
              {
                logFile.WriteLine(logElement.LogText);
                LineCounter++;
              }
              catch (Exception)
              {
                CloseStream(ref logFile);
                break;
              }
              // Drains part of the backlog without waiting: with 3 lines queued, --num runs the
              // body for 2 of them, and the rest are read on the next loop.
              int num = _queue.Count;
              while (--num > 0)
              {
                eRes = _queue.Read(out logElement, 0);
                if (eRes != EReadResult.eOk)
                  break;
                try
                {
                  logFile.WriteLine(logElement.LogText);
                  LineCounter++;
                }
                catch (Exception)
                {
                  CloseStream(ref logFile);
                  break;
                }
              }
              // Closing after more than 1000 lines releases the file; the next element reopens it
              // and resets the counter.
              if (LineCounter > 1000)
              {
                if (logFile != null)
                  CloseStream(ref logFile);
              }
            }
            break;
          case EReadResult.eShutdown: // queue closed
            if (logFile != null) CloseStream(ref logFile);
            return;
          case EReadResult.eTimeout: // timeout
            // Closing on every timeout releases the file while the queue is idle.
            if (logFile != null) CloseStream(ref logFile);
            break;
        }
      }
    }
    /// <summary>
    /// Errors other than IOException propagate, but the finally block nulls the caller's reference
    /// through ref in every case.
    /// </summary>
    private void CloseStream(ref StreamWriter sw)
    {
      if (sw != null)
        try
        {
          sw.Close();
        }
        catch (IOException) { }
        finally
        {
          sw = null;
        }
    }
  }
}
