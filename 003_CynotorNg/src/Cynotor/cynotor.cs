/*
 * Static facade over the framework: Init, Exit and ng forward to the CCynotor and CNg singletons.
 * InitParameters hands out the parameter object held by CCynotor.Instance itself, so fields set on
 * it before InitCynotorFramework are the ones that instance holds. Callers set parameters, call
 * InitCynotorFramework, use ng and end with ExitCynotorFramework.
 */
using System;
using System.Diagnostics;
using System.Net;

/// <summary>
/// Global entry to the framework: start, stop and the CNg subsystem singletons.
/// </summary>
public static class cynotor
    {
    /// <summary>
    /// Start parameters. Set them before InitCynotorFramework is called.
    /// </summary>
    public class InitCynotorFrameworkParams
        {
        /// <summary>
        /// By default the start connects to both services and the version server, refuses duplicate
        /// instances and dumps no trace lines on a fatal exception.
        /// </summary>
        public bool ConnectToManagementService = true;
        public bool ConnectToLSR = true;
        public bool RegisterWithVersionServer = true;
        public bool OnlyStartWhenRequiredVersion = false;
        public bool AllowDuplicateInstancesToStart = false;
        public int NrOfTraceLinesToDumpOnFatalException = 0;
        public Type ApplicationTraceActivityEnumType = null;
        public Type UtilitiesFrameworkTraceActivityEnumType = null;
        public string ApplicationSpecificInfoForVersionServer = null;
        public IPAddress RemoteLSRAddress = null;
        public int? RemoteLSRPort = null;
        public bool TraceNothingOnEndOfEventBlock = false;
        public bool UseLog4Net = false;
        }

    public static Cynotor.Ng.CNg ng { get { return Cynotor.Ng.CNg.Instance; } }

    public static InitCynotorFrameworkParams InitParameters { get { return Cynotor.CCynotor.Instance._InitCynotorFrameworkParams; } }

    public static bool RunningInTestEnvironment { get; internal set; }

    public static bool InitCynotorFramework()
        {
        // The example program treats false as a failed start and exits with 1.
        return Cynotor.CCynotor.Instance.InitCynotorFramework();
        }

    public static bool InitCynotorFramework(string name, string instance, int major, int minor, int build)
        {
        return Cynotor.CCynotor.Instance.InitCynotorFramework(name, instance, major, minor, build);
        }

    public static void ExitCynotorFramework()
        {
        Cynotor.CCynotor.Instance.ExitCynotorFramework();
        }

    public static void DebugBreak()
        {
        // Without an attached debugger this does nothing.
        if (Debugger.IsAttached)
            Debugger.Break();
        }
    }
