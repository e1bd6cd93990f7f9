/*
 * Front end for tracing and logging: one shared instance holds the trace writer, the log writer
 * and the indent, chooses their file paths, and offers overloads that pass each call on to
 * CTrace.Trace or CLog.Log with an application part and an integer activity. The FunctionEntry
 * overloads ask Trace.Enabled first and return null when that part and activity are off. Otherwise
 * they return a _Private.FunctionEntry, which writes the caller's name and indents the trace until
 * it is disposed. Init computes both file paths and then starts both writers, and Exit stops them
 * in the same order. The Log calls write the same text to the trace and to the log.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace Cynotor.Ng.LogTrace
{
  public class CLogTrace
  {
    private CLogTrace()
    {
      AddEmptyLineAfterEventInTrace = true;
    }
    public bool AddEmptyLineAfterEventInTrace { get; set; }
    internal bool Init()
    {
      // The paths are resolved before either writer starts, from the machine environment variables
      // or else the current directory.
      TraceFilename = GetTraceFilePath();
      LogFilename = GetLogFilePath();
      // The non-short-circuit & makes log.Init run even when trace.Init returns false; the result
      // is true only when both succeed.
      return (trace.Init() & log.Init());
    }
    internal void StartConfiguration()
    {
      // The configuration parts are started only when the init parameters ask for a management
      // service connection; otherwise the call does nothing.
      if (cynotor.InitParameters.ConnectToManagementService)
      {
        Private.Configuration.Activities.Instance.Start();
        Private.Configuration.ApplicationPart.Instance.Start();
        Private.Configuration.Logging.Instance.Start();
        Private.Configuration.Tracing.Instance.Start();
      }
    }

    public static CLogTrace Instance
    {
      get { return instance; }
    }

    public string TraceFilename { get; private set; }
    public string LogFilename { get; private set; }

    public string Class
    {
      // NoInlining keeps this getter as a stack frame of its own, so frame 1 is the method that
      // read the property; if the getter were inlined, the frame would shift and the wrong caller
      // would be reported.
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return new StackFrame(1, false).GetMethod().DeclaringType.Name;
      }
    }

    public string Function
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return new StackFrame(1, false).GetMethod().Name;
      }
    }

    public string ClassDotFunction
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        // One frame supplies both the type and the method name, so a read from Worker.Run gives
        // Worker.Run.
        var stackFrame = new StackFrame(1, false);        
        return stackFrame.GetMethod().DeclaringType.Name + "." + stackFrame.GetMethod().Name;
      }
    }

    #region trace related members

    internal event EventHandler<TraceStatusChangedEventArgs> TraceStatusChanged;
    internal class TraceStatusChangedEventArgs : EventArgs
    {
      internal bool Enabled { get; private set; } 
      internal TraceStatusChangedEventArgs(bool Enabled)
      {
        this.Enabled = Enabled;
      }
    }
    public bool TraceEnabled
    {
      get { return trace.Enabled; }
      set
      {
        // The change is worked out before the assignment, so the event fires only on a real
        // transition: setting true while already true raises nothing.
        var Changed = trace.Enabled != value;
        trace.Enabled = value;
        if (Changed && TraceStatusChanged != null)
          TraceStatusChanged(this, new TraceStatusChangedEventArgs(trace.Enabled));
      }
    }
    /// <summary>
    /// Unlike TraceEnabled, this raises no event; CLog starts its worker thread when this is set to
    /// true and no worker exists yet.
    /// </summary>
    public bool LogEnabled { get { return log.Enabled; } set { log.Enabled = value; } }
    /// <summary>
    /// These field initializers take the CIndent, CTrace and CLog singletons when the shared
    /// instance is built.
    /// </summary>
    public Private.CIndent indent = Private.CIndent.Instance;
    internal Private.CTrace trace = Private.CTrace.Instance;
    internal Private.CLog log = Private.CLog.Instance;

    /// <summary>
    /// Only the file name is recomputed; a directory set through vsntracepath still wins over
    /// sDirPath.
    /// </summary>
    internal void SetTraceDirectory(string sDirPath) { TraceFilename = GetTraceFilePath(sDirPath); }
    internal void SetLogDirectory(string sDirPath) { LogFilename = GetLogFilePath(sDirPath); }
    /// <summary>
    /// The directory is chosen in this order: the machine-level vsntracepath variable, then
    /// sDirPath, then the current directory. The name is ApplicationName[ApplicationInstance].trc,
    /// so name Foo with instance 3 gives Foo[3].trc.
    /// </summary>
    internal static string GetTraceFilePath(string sDirPath = null)
    {
        string environmentVariable = Environment.GetEnvironmentVariable("vsntracepath", EnvironmentVariableTarget.Machine);
        if (environmentVariable != null)
        {
            return System.IO.Path.Combine(environmentVariable, string.Format("{0}[{1}].trc",cynotor.ng.ApplicationName,cynotor.ng.ApplicationInstance));
        }
        else if (sDirPath == null)
            return System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), string.Format("{0}[{1}].trc", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance));
        else
            return System.IO.Path.Combine(sDirPath, string.Format("{0}[{1}].trc", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance));
    }
    /// <summary>
    /// Uses the same order as GetTraceFilePath, but reads vsnlogpath and the name ends in .log.
    /// </summary>
    internal static string GetLogFilePath(string sDirPath = null)
    {
        string environmentVariable = Environment.GetEnvironmentVariable("vsnlogpath", EnvironmentVariableTarget.Machine);
        if (environmentVariable != null)
        {
            return System.IO.Path.Combine(environmentVariable, string.Format("{0}[{1}].log", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance));
        }
        else if (sDirPath == null)
            return System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), string.Format("{0}[{1}].log", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance));
        else
            return System.IO.Path.Combine(sDirPath, string.Format("{0}[{1}].log", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance));
    }
    #endregion
    /// <summary>
    /// The trace writer stops before the log writer; CLog.Exit blocks until its worker thread has
    /// ended.
    /// </summary>
    internal void Exit()
    {
      trace.Exit();
      log.Exit();
    }
    #region function entry trace functions
    /// <summary>
    /// Levels for FunctionEntry(Level); Min traces as activity 0.
    /// </summary>
    public enum Level
    {
      Min = 0,
    }
    /// <summary>
    /// An Application entry at activity 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IDisposable FunctionEntry()
    {
      // Activity 0 is checked directly. When it is disabled, null is returned; a using statement
      // on null skips Dispose, so callers need no check of their own.
      if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application, 0))
        return null;
      // The constructor reads stack frame 2, which is this method's caller, and pushes one indent
      // level; FunctionEntry.Dispose pops it again.
      return new _Private.FunctionEntry(ApplicationPart.Application, Activity.General);
    }
    /// <summary>
    /// Instance form of FunctionEntry(), for cynotor.ng.logtrace.entry().
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IDisposable entry()
    {
      // Works like the static FunctionEntry(); stack frame 2 of the entry is still the method that
      // called this one.
      if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application, 0))
        return null;
      return new _Private.FunctionEntry(ApplicationPart.Application, Activity.General);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IDisposable FunctionEntry(Enum activity)
    {
      if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application, activity))
        return null;
      return new _Private.FunctionEntry(ApplicationPart.Application, (Activity)activity);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IDisposable FunctionEntry(Enum activity, object o)
    {
      if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application, activity))
        return null;
      // The object's hash code becomes the bracketed description, so a hash of 42 is traced as
      // Namespace.Type:Method (42).
      return new _Private.FunctionEntry(ApplicationPart.Application, (Activity)activity, null, o.GetHashCode().ToString());
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IDisposable FunctionEntry(Enum activity, string format, params object[] args)
    {
      if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application, activity))
        return null;
      // With a non-empty args array, the description is format applied to args; with none, the
      // description is format as given.
      return new _Private.FunctionEntry(ApplicationPart.Application, (Activity)activity, null, format, args);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IDisposable FunctionEntry(int activity)
    {
      if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application, activity))
        return null;
      return new _Private.FunctionEntry(ApplicationPart.Application, (Activity)activity);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IDisposable FunctionEntry(int activity, object o)
    {
      if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application, activity))
        return null;
      return new _Private.FunctionEntry(ApplicationPart.Application, (Activity)activity, null, o.GetHashCode().ToString());
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IDisposable FunctionEntry(int activity, string format, params object[] args)
    {
      if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Application, activity))
        return null;
      return new _Private.FunctionEntry(ApplicationPart.Application, (Activity)activity, null, format, args);
    }
    /// <summary>
    /// The general form takes any application part, plus an optional object whose hash code is
    /// added to the entry line.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IDisposable FunctionEntry(ApplicationPart applicationPart, Activity activity, object hashcodeObject = null)
    {
      if (!Cynotor.Ng.LogTrace.Trace.Enabled(applicationPart, activity))
        return null;

      if (hashcodeObject != null)
        return new _Private.FunctionEntry(applicationPart, activity, null, hashcodeObject.GetHashCode().ToString());
      else
        return new _Private.FunctionEntry(applicationPart, activity);
    }

   

    /// <summary>
    /// The framework-side entry; its result is typed as FwTrace, the base class of FunctionEntry.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static FwTrace FwFunctionEntry(Activity activity, object hashcodeObject = null)
    {
      if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Framework, activity))
        return null;

      if (hashcodeObject != null)
        return new _Private.FunctionEntry(ApplicationPart.Framework, activity, null, hashcodeObject.GetHashCode().ToString());
      else
        return new _Private.FunctionEntry(ApplicationPart.Framework, activity);
    }
    /// <summary>
    /// Checks Trace.Enabled for the framework part before writing, while the public Trace overloads
    /// pass straight to CTrace.
    /// </summary>
    internal void FwTrace(Activity activity, string format, params object[] Args)
    {
      if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Framework, activity))
        return;
      trace.Trace(ApplicationPart.Framework, (int)activity, format, Args);
    }
    
    #endregion

    public void Trace(string format, params object[] Args)
    {
      trace.Trace(ApplicationPart.Application, 0, format, Args);
    }
    /// <summary>
    /// Enum values go through Convert.ToInt32, so an enum member whose value is 5 is traced as
    /// activity 5.
    /// </summary>
    public void Trace(Enum Activity, string format, params object[] Args)
    {
      trace.Trace(ApplicationPart.Application, Convert.ToInt32(Activity), format, Args);
    }
    public void Trace(int Activity, string format, params object[] Args)
    {      
      trace.Trace(ApplicationPart.Application, Activity, format, Args);
    }
    public void Trace(ApplicationPart ApplicationPart, int Activity, string format, params object[] Args)
    {
      trace.Trace(ApplicationPart, Activity, format, Args);
    }

    public void TraceFunctionParameter(Enum activity, string Name, object Value)
    {
      TraceFunctionParameter(Convert.ToInt32(activity), Name, Value);
    }
    public void TraceFunctionParameter(int Activity, string Name, object Value)
    {
      TraceFunctionParameter(ApplicationPart.Application, Activity, Name, Value);
    }
    public void TraceFunctionParameter(ApplicationPart applicationPart, int Activity, string Name, object Value)
    {
      // Only values of exactly type string are quoted, as in id="abc" against id= 5. A null value
      // prints nothing after the space, because string.Format renders a null argument as empty.
      if (Value != null && (Value.GetType() == typeof(string)))        
        trace.Trace(applicationPart, Activity, "parameter:{0}=\"{1}\"", Name, Value);      
      else
        trace.Trace(applicationPart, Activity, "parameter:{0}= {1}", Name, Value);      
    }
    /// <summary>
    /// Framework counterpart of the three-argument form, gated on Trace.Enabled first.
    /// </summary>
    internal void FwTraceFunctionParameter(Activity activity, string Name, object Value)
    {
      if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Framework, activity))
        return;
      if (Value != null && (Value.GetType() == typeof(string)))      
        trace.Trace(ApplicationPart.Framework, (int)activity, "parameter:{0}=\"{1}\"", Name, Value);      
      else      
        trace.Trace(ApplicationPart.Framework, (int)activity, "parameter:{0}= {1}", Name, Value);      
    }
    public void TraceMultiLineFunctionParameter(Enum activity, string Name, object Value)
    {
      TraceMultiLineFunctionParameter(Convert.ToInt32(activity), Name, Value);
    }
    public void TraceMultiLineFunctionParameter(int Activity, string Name, object Value)
    {
      TraceMultiLineFunctionParameter(ApplicationPart.Application, Activity, Name, Value);
    }
    public void TraceMultiLineFunctionParameter(ApplicationPart applicationPart, Enum Activity, string Name, object Value)
    {
      TraceMultiLineFunctionParameter(applicationPart,Convert.ToInt32(Activity),Name,Value);
    }
    /// <summary>
    /// A null value is written unquoted as name=null; any other value goes through ToString and is
    /// quoted.
    /// </summary>
    public void TraceMultiLineFunctionParameter(ApplicationPart applicationPart, int Activity, string Name, object Value)
    {
      if (Value != null)
      {
        String str = Value.ToString();
        // The pad is 12 + Name.Length spaces, the width of parameter: and =" plus the name, so
        // with Name "xml" each line after a CRLF starts 15 spaces in. Only CRLF breaks are padded,
        // and TrimEnd removes trailing whitespace and breaks.
        string newNextLine = "\r\n" + WhiteSpaces.Instance.Get(12 + Name.Length);
        str = str.Replace("\r\n", newNextLine);
        str = str.TrimEnd();
        trace.Trace(applicationPart, Activity, "parameter:{0}=\"{1}\"", Name, str);
      }
      else
        trace.Trace(applicationPart, Activity, "parameter:{0}=null", Name);
    }
    /// <summary>
    /// Uses the same layout as the public multi-line form, gated on Trace.Enabled for the framework
    /// part.
    /// </summary>
    internal void FwTraceMultiLineFunctionParameter(Activity activity, string Name, object Value)
    {
      if (!Cynotor.Ng.LogTrace.Trace.Enabled(ApplicationPart.Framework, activity))
        return;
      if (Value != null)
      {
        String str = Value.ToString();
        string newNextLine = "\r\n" + WhiteSpaces.Instance.Get(12 + Name.Length);
        str = str.Replace("\r\n", newNextLine);
        str = str.TrimEnd();
        trace.Trace(ApplicationPart.Framework, (int)activity, "parameter:{0}=\"{1}\"", Name, str);
      }
      else
        trace.Trace(ApplicationPart.Framework, (int)activity, "parameter:{0}=null", Name);
    }
    public void TraceFunctionReturnValue(Enum activity, object Value)
    {
      TraceFunctionReturnValue(Convert.ToInt32(activity), Value);
    }
    public void TraceFunctionReturnValue(int Activity, object Value)
    {
      TraceFunctionReturnValue(ApplicationPart.Application, Activity, Value);
    }    
    /// <summary>
    /// A leading &gt; marks a return value, and strings are quoted: &gt;"ok" against &gt;5.
    /// </summary>
    public void TraceFunctionReturnValue(ApplicationPart applicationPart,int Activity, object Value)
    {
      if (Value != null && Value.GetType() == typeof(string))
        trace.Trace(applicationPart,Activity, ">\"{0}\"", Value);
      else
        trace.Trace(applicationPart,Activity, ">{0}", Value);
    }

    internal void CheckCallingApplicationPart()
    {
    }

    #region log functions
    public void Log(string Text)
    {
      // The trace line uses activity 0 of the application part; the log line goes through CLog,
      // which drops it while logging is disabled.
      trace.Trace(ApplicationPart.Application,0,Text,null);
      log.Log(Text);
    }
    public void Log(string format, params object[] Args)
    {
      trace.Trace(ApplicationPart.Application, 0, format, Args);
      // The text is formatted here for the log, while the trace receives format and Args
      // separately.
      log.Log(string.Format(format, Args));
    }
    #endregion

    #region viewer functions
    public void ShowTrace()
    {
      // Brings an open viewer of the file to the front, or opens the file.
      Private.LogFileViewer.Show(TraceFilename);
    }
    public void ShowLog()
    {
      Private.LogFileViewer.Show(LogFilename);
    }
    #endregion

    /// <summary>
    /// Created during type initialization; the private constructor keeps this the only instance.
    /// </summary>
    private static readonly CLogTrace instance = new CLogTrace();
  }
}
