/*
 * Sets up the process at startup and tears it down at exit. A named mutex, built from the entry
 * assembly name, decides whether this process is the first copy. Only the first copy registers the
 * RPC ping server. Command-line switches are parsed into ZENNETRAOptions session strings; a later
 * copy given "-ping" forwards its value to the running copy and shuts down. Next come the
 * single-instance check, framework setup with fixed flags, and a domain-gated config init.
 * ExecuteOrInvoke gives the windows one way to run code on the UI thread.
 */
using System;
using System.Windows;
using ZENNETRA.Data;
using ZENNETRA.RPC;
using System.Threading;
using System.Reflection;
using netoaster;
using System.Diagnostics;
using System.Security.Permissions;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections;

namespace ZENNETRA
{
    public partial class App : Application
    {
        bool createdNew;
        static Mutex mutex;
        protected override void OnStartup(StartupEventArgs e)
        {
            // createdNew is true only when no mutex with this name existed yet. The static field
            // keeps the reference for the life of the application.
            mutex = new Mutex(true, Assembly.GetEntryAssembly().GetName().Name, out createdNew);

            // Both strings start empty, so later checks against "" mean the switch was absent.
            ZENNETRAOptions.RDPSessionInfo = "";
            ZENNETRAOptions.ZENNETRASessionInfo = "";

            if (createdNew)
                ZENNETRARpcServer.GetInstance().RegisterPingServer();

            for (int i = 0; i != e.Args.Length; ++i)
            {
                string[] split = e.Args[i].Split(':');
                if (split[0] == "-rdp")
                {
                    if (split[2].EndsWith("/"))
                        ZENNETRAOptions.RDPSessionInfo = split[2].Substring(2, split[2].Length - 3);
                    else
                        ZENNETRAOptions.RDPSessionInfo = split[2].Substring(2, split[2].Length - 2);
                }
                if (split[0] == "-zennetra")
                {
                    if (split[2].EndsWith("/"))
                        ZENNETRAOptions.ZENNETRASessionInfo = split[2].Substring(2, split[2].Length - 3);
                    else
                        ZENNETRAOptions.ZENNETRASessionInfo = split[2].Substring(2, split[2].Length - 2);
                }
                if (split[0] == "-ping")
                {
                    if (split[2].EndsWith("/"))
                        ZENNETRAOptions.PingSessionInfo =split[2].Substring(2, split[2].Length - 3);
                    else
                        ZENNETRAOptions.PingSessionInfo=split[2].Substring(2, split[2].Length - 2);

                    // A later copy only hands the ping value to the running copy; it never opens
                    // its own window.
                    if (!createdNew)
                    {
                        //app was already running, send message with hostname to running app
                        ZENNETRARpcClient.GetInstance().SetMessage(ZENNETRAOptions.PingSessionInfo);
                        App.Current.Shutdown();
                    }

                }
            }
            //only use old style singleinstance if ZENNETRA is not opened through an RDP link
            if (ZENNETRAOptions.RDPSessionInfo == "")
                SingleInstance.Make("ZENNETRA_NEW_STYLE", this);

            // These flags are set before InitCynotorFramework so they are in place when it runs.
            cynotor.InitParameters.ConnectToLSR = false;
            cynotor.InitParameters.ConnectToManagementService= false;
            cynotor.InitParameters.AllowDuplicateInstancesToStart = true;
            cynotor.InitCynotorFramework();

            Cynotor.Ng.LogTrace.Trace.Enable((ApplicationPart.SessionSockets), false);
            Cynotor.Ng.LogTrace.Trace.Enable((ApplicationPart.Sockets), false);
            // The shared cynotor.ng.synchronization lock is taken around tracing here, as in the
            // window handlers.
            lock (cynotor.ng.synchronization)
                using (CLogTrace.FunctionEntry())
                {
                    // Only users whose domain name matches one of these two values get
                    // vsnconfig.config.Init; everyone else only gets a log line.
                    if ((System.Environment.UserDomainName == "CYNOTOR" || System.Environment.UserDomainName == "CYVETO"))
                    {
                        cynotor.ng.logtrace.Trace("User {0} is in the correct domain, connect to the managementservice", System.Environment.UserName);
                        vsnconfig.config.Init();
                    }
                    else
                        cynotor.ng.logtrace.Log("You are not in the correct domain, therefore we will not connect to managementservice");

                }

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // This pairs with InitCynotorFramework in OnStartup.
            cynotor.ExitCynotorFramework();
            base.OnExit(e);
        }

        /// <summary>
        /// On the UI thread the action runs at once. From any other thread it is queued with
        /// BeginInvoke, and the caller does not wait for it.
        /// </summary>
        public static void ExecuteOrInvoke(Action a)
        {
            if (Current.Dispatcher.CheckAccess())
                a.Invoke();
            else
                Current.Dispatcher.BeginInvoke(a);
        }
    }
}
