using System;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Example
{
    /// <summary>
    /// Starts the framework as App.OnStartup does, with no servers, writes a log and a trace line and stops.
    /// </summary>
    static class Program
    {
        static int Main()
        {
            cynotor.InitParameters.ConnectToLSR = false;
            cynotor.InitParameters.ConnectToManagementService = false;
            cynotor.InitParameters.RegisterWithVersionServer = false;
            cynotor.InitParameters.AllowDuplicateInstancesToStart = true;
            if (!cynotor.InitCynotorFramework())
                return 1;
            lock (cynotor.ng.synchronization)
            {
                // With no management service no trace part is switched on, so the example does it.
                Trace.Enable(ApplicationPart.Application, true);
                cynotor.ng.logtrace.Log("Hello from {0}[{1}]", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance);
                cynotor.ng.logtrace.Trace("A trace line");
            }
            Console.WriteLine("Log: {0}, trace: {1}", cynotor.ng.logtrace.LogFilename, cynotor.ng.logtrace.TraceFilename);
            cynotor.ExitCynotorFramework();
            return 0;
        }
    }
}
