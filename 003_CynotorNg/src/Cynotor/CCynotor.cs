using System;
using System.Net;
using System.Windows.Forms;
using System.Collections.Generic;


namespace Cynotor
{
    /// <summary>
    /// Singelton instance of the framework core.
    /// Handles unhandled exceptions of the application domain and keeps the last framework error.
    /// The singelton object instance is used by all framework objects like CLogSystem, CExceptionReport etc.
    /// </summary>
    internal sealed class CCynotor
    {
        /// <summary>
        /// The unhandled-exception handler is registered only when this field is initialised, which
        /// happens no later than the first access to Instance.
        /// </summary>
        private static readonly CCynotor instance = new CCynotor();

        internal cynotor.InitCynotorFrameworkParams _InitCynotorFrameworkParams = new cynotor.InitCynotorFrameworkParams();

        private ICynotor _iCynotor;
        private bool _ManualAttributesSet;
        private string _Name;
        private string _Instance;
        private int _Major;
        private int _Minor;
        private int _Build;

        /// <summary>
        /// Save Last Errors from the .Net Framwork.
        /// </summary>
        private string _sLastError = "No error";

      
        /// <summary>
        /// Subscribes to the unhandled exceptions of the application domain.
        /// </summary>
        private CCynotor()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// The static field keeps the instance reachable, so this runs only when the application
        /// domain shuts down.
        /// </summary>
        ~CCynotor()
        {
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            UnhandledException(e.ExceptionObject as Exception);
        }

        private void UnhandledException(Exception Exception)
        {
            // A registered interface replaces all built-in handling. No log file is written and no
            // crash is recorded in the registry.
            if (_iCynotor != null)
            {
                _iCynotor.ICynotorUnhandledException(Exception);
                return;
            }

            bool bLogFileError = false;

            //Write the exception to log file first
            try
            {
                // The order matters only for the trace dump. Pending trace lines go into the log
                // file, never into the trace file.
                List<string> paths = new List<string>();
                paths.Add(Ng.LogTrace.CLogTrace.GetTraceFilePath());
                paths.Add(Ng.LogTrace.CLogTrace.GetLogFilePath());

                foreach (string sPath in paths)
                {
                    using (System.IO.StreamWriter w = System.IO.File.AppendText(sPath))
                    {
                        w.WriteLine(string.Format("===== CRASHED {0} stackdump begin =======", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")));
                        w.WriteLine(Exception.ToString());
                        w.WriteLine(string.Format("===== CRASHED stackdump end ===================", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")));
                        if (sPath.CompareTo(Ng.LogTrace.CLogTrace.GetLogFilePath()) == 0) //dump only trace with the log file path.
                        {
                            bool bDumpStart = false;
                            string trace;
                            // ReadTraceToDump is called until it returns null. The closing marker
                            // is written only if at least one line came back.
                            while ((trace = Ng.LogTrace.Private.TraceFatalDump.Instance.ReadTraceToDump()) != null)
                            {
                                w.WriteLine(trace);
                                bDumpStart = true;
                            }
                            if (bDumpStart)
                            {
                                w.WriteLine(string.Format("===== CRASHED trace dump end ===================", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")));
                            }
                        }


                    }
                }

            }
            catch
            {
                // Any failure sends the dump to the fallback file as well, even when it happens on
                // the second file after the first was written.
                bLogFileError = true;
            }

            if (bLogFileError)
            {
                //Write the exception to different log file.
                try
                {
                    // The fallback name is the whole log file path string with "Crashed_" put in
                    // front. Errors here are dropped, since there is nowhere left to report them.
                    using (System.IO.StreamWriter w = System.IO.File.AppendText("Crashed_" + Ng.LogTrace.CLogTrace.GetLogFilePath()))
                    {
                        w.WriteLine(string.Format("===== CRASHED {0} stackdump begin =======", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")));
                        w.WriteLine(Exception.ToString());
                        w.WriteLine(string.Format("===== CRASHED stackdump end ===================", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")));
                        bool bDumpStart = false;
                        string trace;
                        while ((trace = Ng.LogTrace.Private.TraceFatalDump.Instance.ReadTraceToDump()) != null)
                        {
                            w.WriteLine(trace);
                            bDumpStart = true;
                        }
                        if (bDumpStart)
                        {
                            w.WriteLine(string.Format("===== CRASHED trace dump end ===================", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")));
                        }

                    }
                }
                catch
                {
                }
            }

            // The crash is recorded whether or not a log file could be written.
            StoreCrashHappened();
        }

        /// <summary>
        /// Init the entirer cynotor framework with the first Param that is instance name of executable. As file name without extension.
        /// </summary>
        /// <param name="Name">Instance name of executable</param>
        internal bool InitCynotorFramework(string Name, string Instance, int Major, int Minor, int Build)
        {
            // The flag is never cleared, so a later call without arguments also initialises with
            // these stored values.
            _ManualAttributesSet = true;
            _Name = Name;
            _Instance = Instance;
            _Major = Major;
            _Minor = Minor;
            _Build = Build;

            return Init();
        }

        internal bool InitCynotorFramework()
        {
            return Init();
        }

        internal void ExitCynotorFramework()
        {
            // This is cleared first so that exceptions during or after exit go to the built-in
            // file logging.
            _iCynotor = null;
            cynotor.ng.Exit();
        }

        public void SetUnhandledExceptionInterface(ICynotor iCynotor)
        {
            _iCynotor = iCynotor;
        }

        /// <summary>
        /// Return the Last Error in the class.
        /// </summary>
        public string GetLastError()
        {
            return _sLastError;
        }

        /// <summary>
        /// Store Last Error that occured in the framework.
        /// </summary>
        public void SetLastError(string sLastError)
        {
            _sLastError = sLastError;
        }

        private bool Init()
        {

            //Setup test environment variable
            cynotor.RunningInTestEnvironment = false;
            Ng._Private.IPAddressRange IpRange10101_2 = new Ng._Private.IPAddressRange(IPAddress.Parse("10.101.2.0"), IPAddress.Parse("10.101.3.255"));
            Ng._Private.IPAddressRange IpRange10101_41 = new Ng._Private.IPAddressRange(IPAddress.Parse("10.101.41.0"), IPAddress.Parse("10.101.41.255"));

            // An exception from the host name lookup leaves Init before cynotor.ng.Init runs.
            foreach (IPAddress ipAddress in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (IpRange10101_2.IsInRange(ipAddress) || IpRange10101_41.IsInRange(ipAddress))
                {
                    cynotor.RunningInTestEnvironment = true;
                    break;
                }
            }

            if (_ManualAttributesSet)
            {
                return cynotor.ng.Init(_Name, _Instance, _Major, _Minor, _Build);
            }

            return cynotor.ng.Init();

        }

        private void StoreCrashHappened()
        {
            // Example: ApplicationName "App" with instance "2" gives
            // HKCU\Software\Ng\cynotor.ng.framework\crashed\App[2]. Registry errors are ignored,
            // so this never throws from the crash path.
            string keypath = string.Format("Software\\Ng\\cynotor.ng.framework\\crashed\\{0}[{1}]", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance);
            try
            {
                CreateKeyPath(keypath);
            }
            catch
            {
            }
        }


        private void CreateKeyPath(string KeyPath)
        {
            // Empty entries from doubled backslashes are dropped. Each level is created on its own
            // and a failure there is ignored, so deeper levels are still attempted. Close releases
            // each handle right away.
            string[] keys = KeyPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            string current = "";

            foreach (string key in keys)
            {
                // current grows as "Software", then "Software\Ng", and so on, and has no trailing
                // backslash when it is used.
                current += key;
                try
                {
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey(current).Close();
                }
                catch
                {
                }
                current += "\\";
            }
        }

        public static CCynotor Instance
        {
            get
            {
                return instance;
            }
        }



    }
}
