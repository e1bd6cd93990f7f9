/*
 * Keeps the most recent trace elements in memory and writes them to a separate dump file on
 * request. Write keeps at most NrOfTraceLinesToDumpOnFatalException elements and marks the buffer
 * as broken once older ones are dropped. A dump request puts the current buffer and that mark into
 * a queue and starts a fresh buffer. One low-priority thread pool thread at a time drains that
 * queue, appending each buffer to the _dmp.trc file after a separator line that shows whether a
 * gap occurred.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Cynotor.Ng.LogTrace.Private
{
  class TraceDumpElement
  {
    public Queue<CTrace.TraceQueueElement> Queue;
    public bool IsContinous;
  }
  class TraceFatalDump
  {
    public static readonly TraceFatalDump Instance = new TraceFatalDump();
    Queue<CTrace.TraceQueueElement> queue = new Queue<CTrace.TraceQueueElement>();
    Queue<TraceDumpElement> dumpQueue = new Queue<TraceDumpElement>();

    bool IsContinious = true;

    bool IsThreadRunning;

    public void Write(CTrace.TraceQueueElement element)
    {
      queue.Enqueue(element);
      // Past the limit, the oldest element is dropped: with a limit of 3, the fourth write removes
      // the first and clears IsContinious.
      if (queue.Count > CCynotor.Instance._InitCynotorFrameworkParams.NrOfTraceLinesToDumpOnFatalException)
      {
        IsContinious = false;
        queue.Dequeue();
      }
    }
    public string ReadTraceToDump()
    {
        lock (cynotor.ng.synchronization)
        {
          if (queue.Count == 0)
            return null;
          return queue.Dequeue().ToString();
        }
    }

    public string GetDumpPath()
    {
        string environmentVariable = Environment.GetEnvironmentVariable("vsntracepath", EnvironmentVariableTarget.Machine);
        if (environmentVariable != null)
        {
          return System.IO.Path.Combine(environmentVariable, string.Format("{0}[{1}]_dmp.trc",cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance));
        }
        return System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), string.Format("{0}[{1}]_dmp.trc", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance));
    }
    public void DumpTraceOnBehalfOfSendMailToProgrammer()
    {

      // IsThreadRunning is read and set under the same lock the worker holds when it finds the
      // queue empty, so a request never relies on a thread that has already quit.
      lock (dumpQueue)
      {
        var bStartThread = !IsThreadRunning;
        var elem = new TraceDumpElement();
        elem.Queue = queue;
        elem.IsContinous = IsContinious;
        dumpQueue.Enqueue(elem);
        IsContinious = true;
        queue = new Queue<CTrace.TraceQueueElement>();
        if (bStartThread)
        {
          cynotor.ng.threadpool.StartThread("TraceDump",ThreadPool.ThreadPool.Priority.Low,()=>
            {
              DumpTraceThread();
            });
          IsThreadRunning = true;
        }
      }
    }
    void DumpTraceThread()
    {
      while (true)
      {
        TraceDumpElement elem;
        lock (dumpQueue)
        {
          if (dumpQueue.Count == 0)
          {
            IsThreadRunning = false;
            break;
          }
          elem = dumpQueue.Dequeue();
        }
        DumpQueue(elem);
      }
    }
    void DumpQueue(TraceDumpElement dumpElem)
    {
      try
      {
        using (var writer = System.IO.File.AppendText(GetDumpPath()))
        {
          if (dumpElem.IsContinous == false)
            writer.WriteLine("-+-+-+-+-+ (trace gap detected) -+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");
          else
            writer.WriteLine("-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");
          while (dumpElem.Queue.Count > 0)        
            writer.WriteLine(dumpElem.Queue.Dequeue().ToString());
        }
      }
      catch { };
    }
  }
}
