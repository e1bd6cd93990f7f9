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

        /// <summary>
        /// Under Mono the first HttpUtility.UrlEncode (003's HTTP client) hands ConfigurationManager over to
        /// System.Web's configuration, which reads the entry program's .config and not this domain's App.config:
        /// DnsServers, PControlPort etc. would be gone for every test after the HTTP ones. Let that happen here
        /// and put the domain's own configuration back.
        /// </summary>
        private static void KeepAppSettings()
            {
            var field = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            if (System.Configuration.ConfigurationManager.AppSettings == null || field == null)
                return;
            object system = field.GetValue(null);
            System.Web.HttpUtility.UrlEncode(" ");
            field.SetValue(null, system);
            }

        public static void Start()
            {
            lock (typeof(Framework))
                {
                if (started)
                    return;
                KeepAppSettings();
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
