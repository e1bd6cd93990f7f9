/*
 * Brings up and shuts down the framework for one process through a single CNg object whose fields
 * hold the subsystem singletons. Init takes the application name, instance and version either from
 * the running program or from its arguments, then _Init runs the steps in order. It writes a start
 * banner and can block on a named mutex until other copies of the same name[instance] stop. It
 * then runs step 1 (thread pool, log/trace, dns, timers, configuration), waits for the initial
 * configuration, runs step 2 (configuration-driven logging, filter, version server) and the
 * optional required-version check, and finishes with step 3 (connections, portal, Kafka,
 * databases, context menu). Steps 1 and 3 stop what they already started when a later Init returns
 * false, and Exit stops the subsystems in a fixed order, ending with log/trace and the thread
 * pool.
 */
using System;
using System.Threading;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.VersionServer;
using Activity = Cynotor.Ng.LogTrace.Activity;

namespace Cynotor.Ng
    {
    /// <summary>
    /// Process-wide singleton. Every field below is assigned from its subsystem's Instance when the
    /// static instance is built, so the first use of CNg reaches all those singletons. Several of
    /// them, such as memqueue, guard and encryption, are only exposed here; Init and Exit never
    /// start or stop them.
    /// </summary>
    public sealed class CNg
        {
        // Classes and stuff
        [Obsolete("Please use ConfigurationV2")]
        public Cynotor.Ng.Configuration.Config configuration = Cynotor.Ng.Configuration.Config.Instance;
        public Cynotor.Ng.PortalV2.Portal portalV2 = Cynotor.Ng.PortalV2.Portal.Instance;
        public Cynotor.Ng.Dns.Dns dns = Cynotor.Ng.Dns.Dns.Instance;
        public Cynotor.Ng.Dependency.Dependency dependency = Cynotor.Ng.Dependency.Dependency.Instance;
        public Cynotor.Ng.Database.Dbs.Dbs dbs = Cynotor.Ng.Database.Dbs.Dbs.Instance;
        /// <summary>
        /// _Init_Step1 and Exit reach this subsystem through ConfigurationImplementation.Instance
        /// directly rather than through this field, and only when ConnectToManagementService is
        /// set.
        /// </summary>
        public Cynotor.Ng.ConfigurationV2.Configuration configurationV2 = Cynotor.Ng.ConfigurationV2.Private.ConfigurationImplementation.Instance;
        /// <summary>
        /// Exit cancels it through DependencyImplementation.Instance near the end of shutdown;
        /// nothing here initializes it.
        /// </summary>
        public Cynotor.Ng.DependencyV2.Dependency dependencyV2 = Cynotor.Ng.DependencyV2.Private.DependencyImplementation.Instance;
        public Cynotor.Ng.DbsV2.Dbs dbsV2 = Cynotor.Ng.DbsV2.Dbs.Instance;
        public Cynotor.Ng.Gui.Gui gui = Cynotor.Ng.Gui.Gui.Instance;
        /// <summary>
        /// Started in _Init_Step3 and stopped in Exit, in both places only when
        /// ConnectToManagementService is set.
        /// </summary>
        public Cynotor.Ng.Connections.MsMQ.MQSender msmq = Cynotor.Ng.Connections.MsMQ.MQSender.Instance;
        public Cynotor.Ng.Storage.Storage storage = Cynotor.Ng.Storage.Storage.Instance;
        public Cynotor.Ng.Velocity.Velocity velocity = Cynotor.Ng.Velocity.Private.VelocityImplementation.Instance;
        public Cynotor.Ng.EventAnalysis.EventAnalysis eventanalysis = Cynotor.Ng.EventAnalysis.EventAnalysis.Instance;
        public Cynotor.Ng.Kafka.Kafka kafka = Cynotor.Ng.Kafka.Kafka.Instance;
        public Cynotor.Ng.Fcr.FcrControl fcr = Cynotor.Ng.Fcr.FcrControl.Instance;
        /// <summary>
        /// Init and _Init use this object as their lock. The menu handlers and _Init_Step2 lock on
        /// cynotor.ng.synchronization instead.
        /// </summary>
        public Cynotor.Ng.Synchronization1.CSynchronization synchronization = Cynotor.Ng.Synchronization1.CSynchronization.Instance;
        [Obsolete("Please use TimersV2 - V1 will be removed in May 2013")]
        public Cynotor.Ng.Timers.CTimers timers = Cynotor.Ng.Timers.CTimers.Instance;
        public Cynotor.Ng.TimersV2.CTimers timersv2 = Cynotor.Ng.TimersV2.CTimers.Instance;
        public Cynotor.Ng.Connections.Connections connections = Cynotor.Ng.Connections.Connections.Instance;
        public Cynotor.Ng.LogTrace.CLogTrace logtrace = Cynotor.Ng.LogTrace.CLogTrace.Instance;
        public Cynotor.Ng.Safetickcount.SafeTickCount safetickcount = Cynotor.Ng.Safetickcount.SafeTickCount.Instance;
        public Cynotor.Ng.Guard.Guard guard = Cynotor.Ng.Guard.Guard.Instance;
        public Cynotor.Ng.MemQueue.MemQueue memqueue = Cynotor.Ng.MemQueue.MemQueue.Instance;
        public Cynotor.Ng.ThreadPool.ThreadPool threadpool = Cynotor.Ng.ThreadPool.ThreadPool.Instance;
        public Cynotor.Ng.Encryption.Encryption encryption = Cynotor.Ng.Encryption.Encryption.Instance;
        public Cynotor.Ng.DnsV2.Dns dnsV2 = Cynotor.Ng.DnsV2.DnsImplementation.Instance;
        /// <summary>
        /// Started in _Init_Step2 when RegisterWithVersionServer or OnlyStartWhenRequiredVersion is
        /// set. The same condition guards its Exit in the _Init_Step3 rollback and in Exit.
        /// </summary>
        private Cynotor.Ng.VersionServer.Internal.VersionServer versionserver = Cynotor.Ng.VersionServer.Internal.VersionServer.Instance;
        /// <summary>
        /// Starts unset. When ConnectToManagementService is set, _Init blocks on it until it is
        /// signalled, and nothing in this class signals it. Because it auto-resets, one Set
        /// releases one waiter and the event returns to unset.
        /// </summary>
        internal AutoResetEvent _evInitialConfigurationAvailable = new AutoResetEvent(false);

        // Version server response result
        public VersionServerResponse.Response VersionServerInfo { get { return Cynotor.Ng.VersionServer.VersionServerResponse.VersionServerGetVersion(); } }
        // Singleton
        internal static CNg Instance { get { return instance; } }
        /// <summary>
        /// Built on first use of the type; the field initializers above run at that moment.
        /// </summary>
        private static readonly CNg instance = new CNg();

        // Public stuff
        public string ApplicationName { get; internal set; }
        public string ApplicationVersion
            {
            get
                {
                // D2 and D3 pad with leading zeros but never truncate. Major 2, minor 5, build 7
                // gives "2.05 build 007", and minor 123 gives "2.123 build 007".
                return string.Format("{0}.{1:D2} build {2:D3}", ApplicationMajorVersion, ApplicationMinorVersion, ApplicationBuildNumber);
                }
            }

        /// <summary>
        /// The setter goes through SetApplicationInstance, so ApplicationInstanceNumber is
        /// recomputed whenever the instance string changes.
        /// </summary>
        public string ApplicationInstance
            {
            get
                {
                return _ApplicationInstance;
                }
            internal set
                {
                SetApplicationInstance(value);
                }
            }
        /// <summary>
        /// Derived from ApplicationInstance by SetApplicationInstance; it has no independent
        /// source.
        /// </summary>
        public int ApplicationInstanceNumber { get; internal set; }
        public int ApplicationMajorVersion { get; internal set; }
        public int ApplicationMinorVersion { get; internal set; }
        public int ApplicationBuildNumber { get; internal set; }
        /// <summary>
        /// Read from the machine on every access.
        /// </summary>
        public string HostName { get { return Environment.MachineName; } }
        /// <summary>
        /// Set only by FetchProgramAttributes, to the directory of the executing assembly rather
        /// than the entry assembly. The argument overload of Init leaves it null.
        /// </summary>
        public string ApplicationPath { get; internal set; }
        /// <summary>
        /// Set only by InvestigateRecoveringFromCrash, which runs only on the Init path that reads
        /// attributes from the program.
        /// </summary>
        public bool IsStartedAfterCrash { get; internal set; }

        /// <summary>
        /// Initialize from values in program executable
        /// </summary>
        internal bool Init()
            {
            // Only reading the program attributes happens under the lock. _Init is called after
            // the lock is released, because it takes the lock in separate sections and blocks
            // between them.
            lock (synchronization)
                {
                using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.General))
                    {
                    FetchProgramAttributes();
                    }
                }

            return _Init();
            }
        /// <summary>
        /// Initialize from arguments
        /// </summary>
        internal bool Init(string Name, string Instance, int Major, int Minor, int Build)
            {
            // This overload skips FetchProgramAttributes, so no crash check is made and
            // IsStartedAfterCrash and ApplicationPath keep their defaults.
            lock (synchronization)
                {
                using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.General))
                    {
                    ApplicationName = Name;
                    // Runs SetApplicationInstance; a null Instance throws there at ToLower.
                    ApplicationInstance = Instance;
                    ApplicationMajorVersion = Major;
                    ApplicationMinorVersion = Minor;
                    ApplicationBuildNumber = Build;
                    }
                }

            return _Init();
            }
        /// <summary>
        /// Initialize
        /// </summary>
        internal bool _Init_Step1()
            {
            // The nested ifs start the subsystems in order, and each failure unwinds the ones
            // already started in reverse. If timersv2.Init returns false, then timers, dns,
            // logtrace and threadpool are exited in that order and the method returns false.
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.General))
                {
                if (threadpool.Init())
                    {
                    if (logtrace.Init())
                        {
                        if (dns.Init())
                            {
                            if (timers.Init())
                                {
                                if (timersv2.Init())
                                    {
                                    // The result of fcr.Init is ignored. Exit calls fcr.Exit
                                    // whether or not ConnectToLSR was set.
                                    if (CCynotor.Instance._InitCynotorFrameworkParams.ConnectToLSR)
                                        fcr.Init();

                                    // The results of configuration.Init and ConfigurationV2 Init
                                    // are ignored. Because they come after the last checked Init,
                                    // this method never rolls them back.
                                    configuration.Init();

                                    if (CCynotor.Instance._InitCynotorFrameworkParams.ConnectToManagementService)
                                        Cynotor.Ng.ConfigurationV2.Private.ConfigurationImplementation.Instance.Init();

                                // True means the five checked subsystems started; it says nothing
                                // about fcr or the configuration objects.
                                return true;
                                    }
                                timers.Exit();
                                }
                            dns.Exit();
                            }
                        logtrace.Exit();
                        }
                    threadpool.Exit();
                    }
                }
                // Reached only when threadpool, logtrace, dns, timers or timersv2 failed to start.
                return false;
            }
        /// <summary>
        /// Runs after the initial configuration wait in _Init, while _Init holds synchronization.
        /// It returns nothing, so failures inside it do not stop startup.
        /// </summary>
        internal void _Init_Step2()
            {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.General))
                {
                if (CCynotor.Instance._InitCynotorFrameworkParams.ConnectToManagementService)
                    {
                    // Only when ConnectToManagementService is set, which is also the only case in
                    // which _Init waited for the initial configuration.
                    logtrace.StartConfiguration();

                    lock (cynotor.ng.synchronization)
                        {
                        // The filter is initialized under cynotor.ng.synchronization.
                        Cynotor.Ng.Fcr.Private.FcrFilter.Instance.Init();
                        }
                    }

                // Only starts the version server. _Init waits for its answer after releasing the
                // lock, and only when OnlyStartWhenRequiredVersion is set.
                if (CCynotor.Instance._InitCynotorFrameworkParams.RegisterWithVersionServer || CCynotor.Instance._InitCynotorFrameworkParams.OnlyStartWhenRequiredVersion)
                    versionserver.Init();
                }
            }
        internal bool _Init_Step3()
            {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.General))
                {
                // Same nested start-and-unwind pattern as step 1. A failure also stops the version
                // server started in step 2, but it leaves the step 1 subsystems running.
                if (connections.Init())
                    { 
                    if (portalV2.Init())
                        {
                        // The MQSender Init result is ignored and never rolled back here; Exit
                        // stops it under the same flag.
                        if (CCynotor.Instance._InitCynotorFrameworkParams.ConnectToManagementService)
                            Cynotor.Ng.Connections.MsMQ.MQSender.Instance.Init();

                        if (kafka.Init())
                            { 
                            if (dbs.Init())
                                {
                                if (dbsV2.Init())
                                    {
                                    // The only place this flag becomes true. Exit does nothing
                                    // unless it is set, so Exit after a failed start stops
                                    // nothing.
                                    bFrameWorkInitialized = true;

                                    // PaddLength + 1 gives 71 stars, the same width as a PadString
                                    // line, so the banner lines up for texts up to 68 characters.
                                    logtrace.Log(string.Empty.PadRight(PaddLength + 1, '*'));
                                    logtrace.Log(PadString("C# NG Framework started"));
                                    logtrace.Log(string.Empty.PadRight(PaddLength + 1, '*'));

                                    // AddContextMenu returns false when there is no open WinForms
                                    // form and WPF is not loaded. In that case a single retry is
                                    // scheduled.
                                    if (!AddContextMenu())
                                        {
                                        // The callback disposes the timer and clears the field
                                        // under lock(this), the same lock Exit uses, so the two
                                        // cannot dispose it twice. It then calls AddContextMenu
                                        // once more and ignores the result, so there is no further
                                        // retry.
                                        TimerForContextMenu = new System.Threading.Timer((obj) =>
                                            {
                                            lock (this)
                                                {
                                                if (TimerForContextMenu != null)
                                                    {
                                                    TimerForContextMenu.Dispose();
                                                    TimerForContextMenu = null;
                                                    }
                                                }
                                            AddContextMenu();
                                            });
                                        // The one-argument Timer constructor leaves the timer
                                        // unarmed. Change fires it once after 10000 ms, and a
                                        // period of -1 means it does not repeat. The field is
                                        // assigned before it is armed, so the callback always
                                        // finds it set.
                                        TimerForContextMenu.Change(10000, -1);

                                        }

                                    // Event analysis starts last, after the menu attempt, and only
                                    // with a management service connection; Exit cancels it.
                                    if (CCynotor.Instance._InitCynotorFrameworkParams.ConnectToManagementService)
                                        Cynotor.Ng.EventAnalysis.Private.EventAnalysis.Start();

                            // Reached only when connections, portalV2, kafka, dbs and dbsV2 all
                            // started.
                            return true;
                                    }
                                dbs.Exit();
                                }
                            kafka.Exit();
                            }
                        portalV2.Exit();
                        }
                    connections.Exit();
                    }
                // Stops the version server that step 2 started, because _Init will return false
                // and never reach Exit's shutdown.
                if (CCynotor.Instance._InitCynotorFrameworkParams.RegisterWithVersionServer || CCynotor.Instance._InitCynotorFrameworkParams.OnlyStartWhenRequiredVersion)
                    versionserver.Exit();
                }
            // On failure, bFrameWorkInitialized stays false, so a later Exit does nothing.
            return false;
            }

        /// <summary>
        /// Used only for the one-shot menu retry; guarded by lock(this) in the callback and in
        /// Exit.
        /// </summary>
        private System.Threading.Timer TimerForContextMenu = null;
        /// <summary>
        /// True from the end of a successful _Init_Step3 until Exit begins shutting down.
        /// </summary>
        private bool bFrameWorkInitialized;
        /// <summary>
        /// WinForms controls must be changed on their own thread. Off that thread the method posts
        /// itself to the form with BeginInvoke and returns at once, so the items appear later and
        /// callers report success before they exist. Each call adds a new set of items; nothing
        /// checks for items added earlier.
        /// </summary>
        private void AddToWinForm(Form Form)
            {
            if (Form.InvokeRequired)
                {
                Form.BeginInvoke(new Action<Form>(AddToWinForm), Form);
                return;
                }

            var contextMenu = Form.ContextMenu;
            var contextStrip = Form.ContextMenuStrip;

            // A ContextMenuStrip is used when present; the legacy ContextMenu is used only when
            // the form has no strip.
            if (contextStrip != null)
                {
                var menuItem1 = new ToolStripMenuItem("Show Log", null, ShowLogClicked);
                var menuItem2 = new ToolStripMenuItem("Show Trace", null, ShowTraceClicked);
                var menuItem3 = new ToolStripMenuItem("Show NG GUI", null, ShowNgGuiClicked);

                // If the menu already has items, the three entries are grouped under an "NG
                // Framework" submenu; on an empty menu they are added at the top level.
                if (contextStrip.Items.Count > 0)
                    {
                    var menuAdd = new ToolStripMenuItem("NG Framework");
                    menuAdd.DropDownItems.AddRange(new ToolStripMenuItem[] { menuItem1, menuItem2, menuItem3 });
                    contextStrip.Items.Add(menuAdd);
                    }
                else
                    {
                    contextStrip.Items.Add(menuItem1);
                    contextStrip.Items.Add(menuItem2);
                    contextStrip.Items.Add(menuItem3);
                    }
                }
            else
                {
                // A form without any context menu gets a new ContextMenu, so the items always have
                // a place to go.
                if (contextMenu == null)
                    {
                    contextMenu = new ContextMenu();
                    Form.ContextMenu = contextMenu;
                    }

                var menuItem1 = new MenuItem("Show Log", ShowLogClicked);
                var menuItem2 = new MenuItem("Show Trace", ShowTraceClicked);
                var menuItem3 = new MenuItem("Show NG GUI", ShowNgGuiClicked);

                // Same rule as for the strip: existing items mean a submenu, an empty menu means
                // top-level entries.
                if (Form.ContextMenu.MenuItems.Count > 0)
                    {
                    Form.ContextMenu.MenuItems.Add(new MenuItem("NG Framework", new MenuItem[] { menuItem1, menuItem2, menuItem3 }));
                    }
                else
                    {
                    Form.ContextMenu.MenuItems.Add(menuItem1);
                    Form.ContextMenu.MenuItems.Add(menuItem2);
                    Form.ContextMenu.MenuItems.Add(menuItem3);
                    }
                }
            }

        /// <summary>
        /// Returns false only for a null form. Otherwise it returns true, even when the items are
        /// added later on the form's thread.
        /// </summary>
        public bool AddContextMenu(Form f)
            {
            if (f != null)
                {
                AddToWinForm(f);
                return true;
                }
            return false;
            }
        /// <summary>
        /// Adds context menu
        /// Returns true if successfull otherwise false.
        /// </summary>
        internal bool AddContextMenu()
            {
            // OpenForms[0] is the earliest-opened form that is still open, so the menu goes to
            // that form only.
            if (Application.OpenForms.Count > 0)
                {
                var currentForm = Application.OpenForms[0];
                AddToWinForm(currentForm);
                return true;
                }
            
            // It is a WPF application. The WPF part lives in CNgWpf, which is only touched when
            // PresentationFramework is loaded, so CNg also runs where WPF is missing (Mono).
            if (CNgWpf.IsWpfLoaded())
                return CNgWpf.AddContextMenu(this);

            // Neither WinForms nor WPF gave a place for the menu; _Init_Step3 then schedules its
            // one retry.
            return false;
            }
        /// <summary>
        /// Wired to the "Show Log" items. It takes the shared lock before showing the log window.
        /// </summary>
        internal void ShowLogClicked(object sender, EventArgs args)
            {
            lock (cynotor.ng.synchronization)
                {
                logtrace.ShowLog();
                }
            }
        /// <summary>
        /// Wired to the "Show Trace" items; same locking as the log handler.
        /// </summary>
        internal void ShowTraceClicked(object sender, EventArgs args)
            {
            lock (cynotor.ng.synchronization)
                {
                logtrace.ShowTrace();
                }
            }
        /// <summary>
        /// Wired to the "Show NG GUI" items; same locking as the log handler.
        /// </summary>
        internal void ShowNgGuiClicked(object sender, EventArgs args)
            {
            lock (cynotor.ng.synchronization)
                {
                gui.Show();
                }
            }

        /// <summary>
        /// Width of a banner line before its closing star. Banner rules use PaddLength + 1 so they
        /// match the 71-character lines.
        /// </summary>
        private const int PaddLength = 70;
        private static string PadString(string Input)
            {
            // "* C# NG Framework started" is 25 characters, so it is padded with 45 spaces and
            // closed with "*", making 71. Input longer than 68 characters is not cut, so that line
            // runs past the banner edge.
            return ("* " + Input).PadRight(PaddLength) + "*";
            }
        private static string PadString(string Input, params object[] Args)
            {
            // Formats first and pads afterwards, so the width counts the substituted values, not
            // the placeholders.
            return ("* " + string.Format(Input, Args)).PadRight(PaddLength) + "*";
            }

        /// <summary>
        /// Starts empty rather than null, so the banner and Exit can use it before an instance is
        /// assigned.
        /// </summary>
        private string _ApplicationInstance = "";

        /// <summary>
        /// Owned either from creation or after the WaitOne in _Init, and nothing in this class
        /// releases it. When the owning process ends, a waiting process's WaitOne throws
        /// AbandonedMutexException and still gains ownership.
        /// </summary>
        private Mutex _DuplicateInstanceMutex;

        /// <summary>
        /// Initialize the cynotor framework
        /// </summary>
        internal bool _Init()
            {
            // The lock is taken in four separate sections so it is not held during the three
            // blocking waits: the mutex, the initial configuration and the version server
            // response.
            bool DuplicateInstance = false;
            string MutexName = null;
            VersionServerResponse.Response CynotorServerResult;

            // Once in its lifetime the initializing code will run in the synchronization state
            lock (synchronization)
                {
                cynotor.ng.logtrace.Log(string.Empty.PadRight(PaddLength + 1, '*'));
                cynotor.ng.logtrace.Log(PadString("Starting C# NG Framework"));
                cynotor.ng.logtrace.Log(PadString(""));
                cynotor.ng.logtrace.Log(PadString("Application       : {0}[{1}]", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance));
                cynotor.ng.logtrace.Log(PadString("App Version       : {0}", cynotor.ng.ApplicationVersion));
                cynotor.ng.logtrace.Log(PadString("Framework Version : {0}", 1007));
                cynotor.ng.logtrace.Log(PadString("ProcessID         : {0}", Process.GetCurrentProcess().Id));
                cynotor.ng.logtrace.Log(PadString("64 bit app        : {0}", Environment.Is64BitProcess ? "yes" : "no"));
                cynotor.ng.logtrace.Log(string.Empty.PadRight(PaddLength + 1, '*'));

                // The mutex name is built from name and instance, so "Calc" with instance "1"
                // gives "Calc[1]". Other instance numbers of the same application can still run
                // side by side.
                if (!CCynotor.Instance._InitCynotorFrameworkParams.AllowDuplicateInstancesToStart)
                    {
                    MutexName = ApplicationName + "[" + ApplicationInstance + "]";

                    bool CreatedNew;
                    // With initiallyOwned true, a newly created mutex is owned by this thread at
                    // once. If the mutex already exists, CreatedNew is false, this thread does not
                    // own it, and it must wait below.
                    _DuplicateInstanceMutex = new Mutex(true, MutexName, out CreatedNew);
                    if (!CreatedNew)
                        {
                        cynotor.ng.logtrace.Log("Wait for running {0} applications to stop...", MutexName);
                        DuplicateInstance = true;
                        }
                    }
                }
            if (DuplicateInstance)
                {
                try
                    {
                    // Blocks with no timeout until the other holder releases the mutex or exits.
                    // An AbandonedMutexException still leaves this thread as the owner, so it is
                    // ignored and startup continues.
                    _DuplicateInstanceMutex.WaitOne();
                    }
                catch(AbandonedMutexException)
                    {
                    }
                }

            lock (synchronization)
                {
                using (LogTrace.CLogTrace.FwFunctionEntry(Activity.General))
                    {
                    if (DuplicateInstance)
                        cynotor.ng.logtrace.Log("... all running {0} applications have stopped", MutexName);

                    // A failed step 1 has already unwound itself, so _Init just reports false.
                    if (!_Init_Step1())
                        return false;

                    if (CCynotor.Instance._InitCynotorFrameworkParams.ConnectToManagementService)
                        cynotor.ng.logtrace.Log("Waiting for initial configuration...");
                    }
                }

            // Wait for initial configuration
            if (CCynotor.Instance._InitCynotorFrameworkParams.ConnectToManagementService)
                {
                // Two waits happen in order: first the event, then the ConfigurationV2
                // implementation's own wait for its initial configuration.
                _evInitialConfigurationAvailable.WaitOne();

                Cynotor.Ng.ConfigurationV2.Private.ConfigurationImplementation.Instance.WaitOnInitialConfigurationReceived();
                }

            lock (synchronization)
                {
                using (LogTrace.CLogTrace.FwFunctionEntry(Activity.General))
                    {
                    if (CCynotor.Instance._InitCynotorFrameworkParams.ConnectToManagementService)
                        cynotor.ng.logtrace.Log("...initial configuration received");
                    _Init_Step2();

                    if (CCynotor.Instance._InitCynotorFrameworkParams.OnlyStartWhenRequiredVersion)
                        cynotor.ng.logtrace.Log("Waiting for versionserver response...");
                    }
                }

            // Unknown is kept when no version check is required; the switch below is then skipped.
            CynotorServerResult = VersionServerResponse.Response.Unknown;
            if (CCynotor.Instance._InitCynotorFrameworkParams.OnlyStartWhenRequiredVersion)
                CynotorServerResult = versionserver.WaitOnServerResponse();

            lock (synchronization)
                {
                using (LogTrace.CLogTrace.FwFunctionEntry(Activity.General))
                    {
                    if (CCynotor.Instance._InitCynotorFrameworkParams.OnlyStartWhenRequiredVersion)
                        {
                        // Only the three "greater or equal required" results allow startup.
                        // VersionNotConfigured, VersionLessThanRequiredVersion, Unknown and any
                        // other value record a last error and return false before step 3 runs.
                        switch (CynotorServerResult)
                            {
                            case VersionServerResponse.Response.VersionGreaterOrEqualRequiredAndLessThanCurrent:
                            case VersionServerResponse.Response.VersionGreaterOrEqualRequiredAndEqualToCurrent:
                            case VersionServerResponse.Response.VersionGreaterOrEqualRequiredAndNewerThanCurrent:
                                logtrace.Log("...version is OK");
                                break;
                            case VersionServerResponse.Response.VersionNotConfigured:
                                logtrace.Log("*** CRITICICAL *** --- {0} Version is not configured --- *** CRITICIAL ***", ApplicationName);
                                CCynotor.Instance.SetLastError("Version not configured and required version active");
                                return false;
                            case VersionServerResponse.Response.VersionLessThanRequiredVersion:
                                logtrace.Log("*** CRITICICAL *** --- {0} has a lower version than the configured required version --- *** CRITICIAL ***", ApplicationName);
                                CCynotor.Instance.SetLastError("Version lower than required version");
                                return false;
                            default:
                                logtrace.Log("*** CRITICICAL *** --- {0} unknown result was received as a precaution we interprete this as being a wrong version --- *** CRITICIAL ***", ApplicationName);
                                CCynotor.Instance.SetLastError(string.Format("Don't know how to handle Version with response {0}", CynotorServerResult));
                                return false;
                            }
                        }

                    // Step 3 runs under the same lock section as the version decision.
                    if (!_Init_Step3())
                        {
                        return false;
                        }
                    }
                }

            // Startup is complete only here. bFrameWorkInitialized was set inside step 3.
            return true;
            }
        /// <summary>
        /// Exit thevsn framework
        /// The cynotor framework object must not be used after this has been called
        /// </summary>
        internal void Exit()
            {
            // Exit only acts after a fully successful start, so calling it after a failed Init
            // does nothing.
            if (bFrameWorkInitialized)
                {
                // Stops a pending menu retry under the same lock as its callback, so the timer is
                // disposed exactly once.
                lock (this)
                    {
                    if (TimerForContextMenu != null)
                        {
                        TimerForContextMenu.Dispose();
                        TimerForContextMenu = null;
                        }
                    }

                // Sizes the stop banner to its text. "*** Stopping NG Framework for " plus "[", "]
                // v" and " ***" adds 38 characters. Name "Calc", instance "1" and version "1.02
                // build 003" give 4 + 1 + 14 + 38 = 57 stars.
                var NameLength = cynotor.ng.ApplicationName.Length + cynotor.ng.ApplicationInstance.Length + cynotor.ng.ApplicationVersion.Length;

                using (Synchronization.Lock())
                    {
                    logtrace.Log(string.Empty.PadRight(NameLength + 38, '*'));
                    logtrace.Log("*** Stopping NG Framework for {0}[{1}] v{2} ***", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance, cynotor.ng.ApplicationVersion);
                    logtrace.Log(string.Empty.PadRight(NameLength + 38, '*'));
                    }

                // Cleared before the subsystems stop, so a second Exit call does nothing.
                bFrameWorkInitialized = false;

                if (CCynotor.Instance._InitCynotorFrameworkParams.RegisterWithVersionServer || CCynotor.Instance._InitCynotorFrameworkParams.OnlyStartWhenRequiredVersion)
                    versionserver.Exit();

                if (CCynotor.Instance._InitCynotorFrameworkParams.ConnectToManagementService)
                    msmq.Exit();

                // Next in order is to unregister gui components
                gui.Exit();

                // Dbs must be closed, they are using threadpool resources
                dbsV2.Exit();

                // Kafka are using threadpool resources
                kafka.Exit();

                // Event analysis is cancelled before dbs and portalV2 close, all inside one lock
                // section.
                using (Synchronization.Lock())
                    {
                    Cynotor.Ng.EventAnalysis.Private.EventAnalysis.Cancel();

                    dbs.Exit();

                    portalV2.Exit();
                    }

                // Connections close after the portal and the databases that were started on top of
                // them in step 3.
                connections.Exit();

                configuration.Exit();

                if (CCynotor.Instance._InitCynotorFrameworkParams.ConnectToManagementService)
                    Cynotor.Ng.ConfigurationV2.Private.ConfigurationImplementation.Instance.Exit();

                // The step 1 services are stopped after everything from step 3.
                dns.Exit();
                fcr.Exit();

                timers.Exit();
                timersv2.Exit();

                // Only a Cancel is issued for DependencyV2; no Init call for it appears in this
                // class.
                Cynotor.Ng.DependencyV2.Private.DependencyImplementation.Instance.Cancel();

                using (Synchronization.Lock())
                    {
                    // "Stopped" is one letter shorter than "Stopping", hence 37 instead of 38.
                    logtrace.Log(string.Empty.PadRight(NameLength + 37, '*'));
                    logtrace.Log("*** Stopped NG Framework for {0}[{1}] v{2} ***", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance, cynotor.ng.ApplicationVersion);
                    logtrace.Log(string.Empty.PadRight(NameLength + 37, '*'));
                    }

                // Log/trace and the thread pool go last, the reverse of their start order in step
                // 1, so every earlier Exit can still log and use threads.
                logtrace.Exit();
                threadpool.Exit();
                }
            }

        /// <summary>
        /// Fetch the cynotor values from the executing program
        /// </summary>
        internal void FetchProgramAttributes()
            {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.General))
                {
                    {
                    // GetEntryAssembly can be null, for example under a web host, so the stack
                    // search below finds the calling application instead.
                    Assembly AssemblyToInspect = Assembly.GetEntryAssembly();

                    // This is necessary for dynamic web site (in a web project)
                    if (AssemblyToInspect == null)
	                    {
                        cynotor.ng.logtrace.Trace("GetEntryAssembly returned null, this is probably a website");
                        cynotor.ng.logtrace.Trace("Find the correct assembly... typically this is the first assembly *after* cynotor.framework.NET");

                        // We maximum anticipate 10 frames in the callstack, if we find no other assembly than
                        // Cynotor.Framework.Net we have a problem
                        for (int i = 0; i < 10; i++)
                            {
                            // Takes the assembly of frames 0 to 9 in turn and stops at the first
                            // whose name does not contain "cynotor.framework.", ignoring case. If
                            // no frame matches, the assembly of frame 9 is kept.
                            AssemblyToInspect = new StackTrace().GetFrame(i).GetMethod().DeclaringType.Assembly;

                            if (AssemblyToInspect.GetName().Name.IndexOf("cynotor.framework.", StringComparison.OrdinalIgnoreCase) == -1)
                                {
                                cynotor.ng.logtrace.Trace("Correct assembly found on stackindex {0}", i);
                                break;
                                }
                            }
                        }

                    // Call the apropriate api for client or webserver
                    ApplicationName = AssemblyToInspect.GetName().Name;
                    // An "instance" app setting takes priority. Otherwise the command-line
                    // parameter n is read, with "0" passed as its default.
                    if (ConfigurationManager.AppSettings["instance"] != null)
                        ApplicationInstance = ConfigurationManager.AppSettings["instance"];
                    else
                        ApplicationInstance = new ParseCommandLine().GetParam("n", "0");
                    // Major, minor and build come from the assembly version and feed
                    // ApplicationVersion. The revision part is not used.
                    ApplicationMajorVersion = AssemblyToInspect.GetName().Version.Major;
                    ApplicationMinorVersion = AssemblyToInspect.GetName().Version.Minor;
                    ApplicationBuildNumber = AssemblyToInspect.GetName().Version.Build;
                    // This is the directory of the assembly running this code, not of the
                    // application assembly found above.
                    ApplicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    // Must come after ApplicationName and ApplicationInstance are set, because the
                    // registry path is built from them.
                    InvestigateRecoveringFromCrash();

                    // Traced at level 0; the padded labels keep the values aligned in the trace.
                    cynotor.ng.logtrace.TraceFunctionParameter(0, "ApplicationName          ", ApplicationName);
                    cynotor.ng.logtrace.TraceFunctionParameter(0, "ApplicationInstance      ", ApplicationInstance);
                    cynotor.ng.logtrace.TraceFunctionParameter(0, "ApplicationInstanceNumber", ApplicationInstanceNumber);
                    cynotor.ng.logtrace.TraceFunctionParameter(0, "ApplicationVersion       ", ApplicationVersion);
                    cynotor.ng.logtrace.TraceFunctionParameter(0, "ApplicationPath          ", ApplicationPath);
                    }
                }
            }

        public void SetUnhandledExceptionInterface(ICynotor iCynotor)
            {
            // Only forwards the interface to CCynotor.
            CCynotor.Instance.SetUnhandledExceptionInterface(iCynotor);
            }
        /// <summary>
        /// Calculate the instace number from the string value startapp -n value
        /// </summary>
        private void SetApplicationInstance(string Value)
            {
            // The raw string is kept as given; only the number is derived from it.
            _ApplicationInstance = Value;

            int Instance = 0;
            string LowerValue = Value.ToLower();
            // A numeric string is used as is, so "07" gives 7 and "-3" gives -3. On failure
            // TryParse sets Instance to 0, so the sum below starts from zero.
            if (!int.TryParse(LowerValue, out Instance))
                {
                string CheckString = LowerValue;
                foreach (char C in CheckString)
                    {
                    // A non-numeric instance becomes the sum of the character codes of its
                    // lowercase form. "A" gives 97, and "ab" gives 97 + 98 = 195. "ba" also gives
                    // 195, so different names can map to the same number.
                    Instance += Convert.ToInt32(C);
                    }
                }

            ApplicationInstanceNumber = Instance;
            }
        /// <summary>
        /// Investigate if this version was restarted after a crash
        /// Called from FetchProgramAttributes
        /// </summary>
        private void InvestigateRecoveringFromCrash()
            {
            // Per-user key under HKEY_CURRENT_USER, named by application and instance in the same
            // name[instance] form as the duplicate-instance mutex.
            string RegistryPath = string.Format(@"Software\Ng\cynotor.ng.framework\crashed\{0}[{1}]", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance);

            try
                {
                // A missing key means a normal start. An existing key means the start is treated
                // as a restart after a crash.
                Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryPath);
                if (Key == null)
                    cynotor.ng.IsStartedAfterCrash = false;
                else
                    {
                    cynotor.ng.IsStartedAfterCrash = true;

                    // Avoid recursive restart
                    Key.Close();
                    // The key is deleted so that the next start is not reported as a crash again.
                    // Any registry exception is swallowed. If the delete throws,
                    // IsStartedAfterCrash is already true, but the key stays for the next start.
                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(RegistryPath);
                    }
                }
            catch
                {
                }

            }
        }
    }
