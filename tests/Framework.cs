using System;
using System.Threading;

namespace Cynotor.Tests
    {
    /// <summary>
    /// Starts the framework once for the whole test run, as App.OnStartup does, with no servers.
    /// </summary>
    public static class Framework
        {
        private static bool started;

        /// <summary>A path inside the checkout, found upwards from the test assembly.</summary>
        public static string RepoPath(string relative)
            {
            var dir = new System.IO.DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!System.IO.File.Exists(System.IO.Path.Combine(dir.FullName, "Cynotor.slnx")))
                dir = dir.Parent;
            return System.IO.Path.Combine(dir.FullName, relative);
            }

        public static void Start()
            {
            lock (typeof(Framework))
                {
                if (started)
                    return;
                cynotor.InitParameters.ConnectToLSR = false;
                cynotor.InitParameters.ConnectToManagementService = false;
                cynotor.InitParameters.RegisterWithVersionServer = false;
                cynotor.InitParameters.AllowDuplicateInstancesToStart = true;
                if (!cynotor.InitCynotorFramework("CynotorTests", "0", 1, 0, 0))
                    throw new InvalidOperationException("framework start failed");
                started = true;
                }
            }
        }
    }
