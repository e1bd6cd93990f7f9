/*
 * Traces entry into a method and indents the trace until the entry is disposed. Entries form a
 * chain through the static _CurrentEntry and each entry's _Parent. The constructor links itself
 * in, writes the caller's full type name and method name, and pushes one indent level; Dispose
 * makes the parent current again and pops that level.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Cynotor.Ng.LogTrace._Private
{
  class FunctionEntry : FwTrace
  {
    #region init
    internal static FunctionEntry _CurrentEntry;
    FunctionEntry _Parent;
    internal string _text;
    bool _ReEntering;
    public bool ReEntering {
      private get
      {
        return _ReEntering;
      }
      set
      {
        // Sets the flag on this entry and on every ancestor, so each of them resumes on disposal
        // instead of popping.
        for (var p = this; p != null; p = p._Parent)
          p._ReEntering = value;
      }
      
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal FunctionEntry(ApplicationPart applicationPart, Activity activity, string callingMethod = null)
    {
      _Parent = _CurrentEntry;
      _CurrentEntry = this;
      int frameCount = 2;
      if (applicationPart == ApplicationPart.FrameworkUtilities)
        frameCount = 3; // Workaround for FunctionEntry being called in FU functions
      // Frame 0 is this constructor and frame 1 is the CLogTrace factory method, so frame 2 is the
      // method being traced.
      var stackFrame = new StackFrame(frameCount);
      cynotor.ng.logtrace.Trace(applicationPart, (int)activity, stackFrame.GetMethod().DeclaringType.FullName + ":" + stackFrame.GetMethod().Name);
      _text = stackFrame.GetMethod().DeclaringType.FullName + ":" + stackFrame.GetMethod().Name;
      cynotor.ng.logtrace.indent.Push();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal FunctionEntry(ApplicationPart applicationPart, Activity activity, string callingMethod, string Description, object[] args = null)
    {
      _Parent = _CurrentEntry;
      _CurrentEntry = this;
      int frameCount = 2;
      if (applicationPart == ApplicationPart.FrameworkUtilities)
        frameCount = 3; // Workaround for FunctionEntry being called by FU functions
      var stackFrame = new StackFrame(frameCount);
      if (args != null && args.Length > 0)
      {
        cynotor.ng.logtrace.Trace(applicationPart, (int)activity, stackFrame.GetMethod().DeclaringType.FullName + ":" + stackFrame.GetMethod().Name + " (" + string.Format(Description, args) + ")");
        _text = stackFrame.GetMethod().DeclaringType.FullName + ":" + stackFrame.GetMethod().Name + " (" + string.Format(Description, args) + ")";
      }
      else
      {
        cynotor.ng.logtrace.Trace(applicationPart, (int)activity, stackFrame.GetMethod().DeclaringType.FullName + ":" + stackFrame.GetMethod().Name + " (" + Description + ")");
        _text = stackFrame.GetMethod().DeclaringType.FullName + ":" + stackFrame.GetMethod().Name + " (" + Description + ")";
      }
      cynotor.ng.logtrace.indent.Push();
    }
    #endregion

    #region at the end: dispose
    public void Dispose()
    {
      _CurrentEntry = _Parent;
      GC.SuppressFinalize(this);
      if (!_ReEntering)
      {
        cynotor.ng.logtrace.indent.Pop();
      }
      else
      {
        // With the chain A, B, C and ReEntering set on C, disposing C writes Resuming with B's
        // text, and disposing B then resumes A. Disposing A, which has no parent, sets the indent
        // level to 0, and that also sets PoppedToZero.
        if (_Parent != null)
        {
          cynotor.ng.logtrace.Trace(0, "Resuming {0}", _Parent._text);
          cynotor.ng.logtrace.indent.Push();
        }
        else
        {
          cynotor.ng.logtrace.indent.Level = 0;
        }
      }
    }
    #endregion
  }
}
