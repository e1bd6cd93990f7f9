/*
 * A TraceListener that sends each WriteLine to CTrace as framework trace under the activity given
 * at construction, pushing the shared indent IndentLevel times around that line; anything passed
 * to Write is discarded.
 */
using System;
using System.Diagnostics;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Configuration.Private;

namespace Cynotor.Ng.LogTrace.Private
{
  class FrameworkTraceListener: TraceListener
  {
    uint _activity;
    public FrameworkTraceListener(EFrameworkActivity eActivity)
    {
      _activity = Convert.ToUInt32(eActivity);
    }
    public override void Write(string message)
    {
      
    }

    public override void WriteLine(string message)
    {
      if (NeedIndent)
        for (var i = 0; i < IndentLevel; i++)
          cynotor.ng.logtrace.indent.Push();
      CTrace.Instance.Trace(ApplicationPart.Framework, (int)_activity, message,null);
      if (NeedIndent)
        for (var i = 0; i < IndentLevel; i++)
          cynotor.ng.logtrace.indent.Pop();
    }
  }
}
