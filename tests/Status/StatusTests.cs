/*
 * Tests the framework's FCR status, programmer mail, version gate, event analysis, NG GUI and
 * network trace paths against local servers, and checks what those servers wrote to files or
 * received. The LSR and version-gate tests start a second framework in a new AppDomain through
 * StatusProcess, which is reached as a MarshalByRefObject proxy. The other tests use the test
 * process's own framework, calling it under cynotor.ng.synchronization. Results are observed by
 * polling: WaitFor retries a condition every 100 ms, and ReadShared and Lines read files that the
 * servers may still hold open. Each test uses its own port, key or GUID marker, so lines from
 * other tests or earlier runs cannot satisfy its checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Cynotor.Ng.EventAnalysis;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.VersionServer;
using Cynotor.Stubs.DnsServer;
using Cynotor.Stubs.EventAnalysisCollector;
using Cynotor.Stubs.LsrStandIn;
using Cynotor.Stubs.VersionServerStandIn;
using Xunit;

namespace Cynotor.Tests
    {
    /// <summary>
    /// A second framework process in an AppDomain of its own (the test process's framework runs
    /// with the servers off), started with the LSR connection or the version gate on.
    /// </summary>
    public class StatusProcess : MarshalByRefObject
        {
        /// <summary>
        /// Fills InitParameters and then starts this AppDomain's framework. For example, lsrPort
        /// 10310 gives ConnectToLSR true with RemoteLSRPort 10310, while 0 leaves the LSR off.
        /// onlyRequiredVersion switches on both registration and the start gate. The result is
        /// InitCynotorFramework's, which the gate test expects to be false for a refused version.
        /// </summary>
        public bool Start(string application, int major, int minor, int build, int lsrPort, bool onlyRequiredVersion)
            {
            cynotor.InitParameters.ConnectToManagementService = false;
            cynotor.InitParameters.ConnectToLSR = lsrPort != 0;
            cynotor.InitParameters.RemoteLSRPort = lsrPort;
            cynotor.InitParameters.RegisterWithVersionServer = onlyRequiredVersion;
            cynotor.InitParameters.OnlyStartWhenRequiredVersion = onlyRequiredVersion;
            cynotor.InitParameters.AllowDuplicateInstancesToStart = true;
            return cynotor.InitCynotorFramework(application, "0", major, minor, build);
            }

        /// <summary>
        /// Returns the version server's answer by its name, which the gate test compares with a
        /// VersionServerResponse.Response name.
        /// </summary>
        public string VersionServerInfo() { return cynotor.ng.VersionServerInfo.ToString(); }

        /// <summary>
        /// Sends an error alarm whose description field, marked as the key, holds key, with
        /// description as the error text. The LSR test sends the same key and text twice to see the
        /// repeat dropped.
        /// </summary>
        public void SendError(string key, string description)
            {
            var message = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorAlarm);
            message.AddKeyField(StatusInterfaceData.EField.eFieldDescription, key);
            message.AddField(StatusInterfaceData.EField.eFieldErrorDescription, description);
            cynotor.ng.fcr.Send(message);
            }

        /// <summary>
        /// Formats "guard {0} {1}" with key and 42 under the framework lock. The LSR line then
        /// names this method as the caller.
        /// </summary>
        public void MailProgrammer(string key)
            {
            lock (cynotor.ng.synchronization)
                cynotor.ng.guard.SendMailToProgrammer("guard {0} {1}", key, 42);
            }

        public void Exit() { cynotor.ExitCynotorFramework(); }
        }

    public class StatusTests
        {
        /// <summary>
        /// Static, so the folder is shared by every test of the class in this AppDomain; the GUID
        /// keeps separate runs apart.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "cynotor-status-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit builds a new instance for each test, so Framework.Start runs before every test and
        /// must tolerate being called again; CreateDirectory does nothing when the folder exists.
        /// </summary>
        public StatusTests()
            {
            Framework.Start();
            Directory.CreateDirectory(Folder);
            }

        /// <summary>
        /// Builds a second framework process in a new AppDomain. It starts from the current
        /// domain's setup so that the same assemblies load there. A configuration file, when given,
        /// replaces the application configuration, which is how the gate test supplies DnsServers
        /// and VersionServer.
        /// </summary>
        private static StatusProcess NewProcess(string configurationFile = null)
            {
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            if (configurationFile != null)
                setup.ConfigurationFile = configurationFile;
            // Each domain gets a unique name. CreateInstanceAndUnwrap returns a proxy, so every
            // StatusProcess call runs inside that domain.
            AppDomain domain = AppDomain.CreateDomain("StatusProcess" + Guid.NewGuid().ToString("N"), null, setup);
            return (StatusProcess)domain.CreateInstanceAndUnwrap(typeof(StatusProcess).Assembly.FullName, typeof(StatusProcess).FullName);
            }

        /// <summary>
        /// Checks the condition every 100 ms until timeoutMs and once more at the end, so a
        /// condition that becomes true during the last sleep still counts. With 20000 ms this means
        /// 200 sleeps and 201 checks.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int timeoutMs = 20000)
            {
            for (int waited = 0; waited < timeoutMs; waited += 100)
                {
                if (condition())
                    return true;
                Thread.Sleep(100);
                }
            return condition();
            }

        /// <summary>The lines a stand-in has written to its file so far.</summary>
        private static string[] Lines(string file)
            {
            // Splitting with RemoveEmptyEntries drops the trailing newline's empty entry. A
            // missing file reads as "" and so gives no lines.
            return ReadShared(file).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }

        [Fact]
        public void FcrStatus_ReachesTheLsrDecoded_AnUnchangedErrorIsNotSentAgain()
            {
            string file = Path.Combine(Folder, "lsr.txt");
            var lsr = new Lsr(file);
            // The LSR server writes what it receives as lines of file. Port 10310 is not used by
            // any other test here.
            lsr.Start(10310);
            try
                {
                StatusProcess process = NewProcess();
                // A nonzero port switches the LSR connection on in the new domain; the version
                // gate stays off.
                Assert.True(process.Start("CynotorLsrTests", 1, 0, 0, 10310, false));
                // Waits until the framework has logged on to the LSR before it sends anything.
                Assert.True(WaitFor(() => Lines(file).Any(l => l.StartsWith("logon "))), ReadShared(file));
                // A fresh key per run keeps lines from other runs out of mine.
                string key = Guid.NewGuid().ToString("N");
                process.SendError(key, "first");
                process.SendError(key, "first");
                // The second "first" repeats an unchanged error and must not reach the LSR;
                // "second" changes the description and does.
                process.SendError(key, "second");
                Func<string[]> mine = () => Lines(file).Where(l => l.Contains(key)).ToArray();
                Assert.True(WaitFor(() => mine().Any(l => l.Contains("second"))), ReadShared(file));
                // Once "second" has arrived, exactly two lines carry the key: the first "first"
                // and "second".
                Assert.Equal(2, mine().Length);
                Assert.StartsWith("eStatusMessage ", mine()[0]);
                Assert.Contains("eError eErrorAlarm", mine()[0]);
                // The key field appears in the decoded line with Key=True.
                Assert.Contains("Value=" + key + ", Key=True", mine()[0]);
                Assert.Contains("first", mine()[0]);
                process.Exit();
                }
            finally
                {
                // Cancelled in finally, so the server stops even when an assertion fails.
                lsr.Cancel();
                }
            }

        /// <summary>A mail to the programmer reaches the LSR with the formatted text and the calling function.</summary>
        [Fact]
        public void GuardMailToProgrammer_ReachesTheLsr()
            {
            string file = Path.Combine(Folder, "guard.txt");
            var lsr = new Lsr(file);
            // A different port from the first LSR test, so the two servers cannot collide.
            lsr.Start(10311);
            try
                {
                StatusProcess process = NewProcess();
                Assert.True(process.Start("CynotorGuardTests", 1, 0, 0, 10311, false));
                // Info messages are not kept while the LSR is not connected yet.
                Assert.True(WaitFor(() => Lines(file).Any(l => l.StartsWith("logon "))), ReadShared(file));
                string key = Guid.NewGuid().ToString("N");
                process.MailProgrammer(key);
                Assert.True(WaitFor(() => Lines(file).Any(l => l.Contains(key))), ReadShared(file));
                string line = Lines(file).Single(l => l.Contains(key));
                // The mail arrives as an info message of type eErrorSendMailToProgrammer.
                Assert.Contains("eInfo eErrorSendMailToProgrammer", line);
                // The formatted text: "guard", the key, then 42.
                Assert.Contains("guard " + key + " 42", line);
                // The caller is recorded as Type:Method, here StatusProcess's MailProgrammer.
                Assert.Contains(typeof(StatusProcess).FullName + ":MailProgrammer", line);
                process.Exit();
                }
            finally
                {
                lsr.Cancel();
                }
            }

        /// <summary>
        /// The process's framework finds the version server by the name in its appSetting
        /// "VersionServer", through the DNS stand-in in its appSetting "DnsServers".
        /// </summary>
        [Fact]
        public void VersionServer_AnswersTheRegistration_GateLetsARequiredVersionStartAndStopsALowerOne()
            {
            string versions = Path.Combine(Folder, "requiredversions.txt");
            // CynotorGateLow requires 1.0.0, which version 1.2.3 meets; CynotorGateHigh requires
            // 9.0.0, which 1.2.3 is below.
            File.WriteAllLines(versions, new[] { "CynotorGateLow 1.0.0", "CynotorGateHigh 9.0.0" });
            string zone = Path.Combine(Folder, "zone.txt");
            // The zone resolves the name used in the VersionServer setting to the loopback
            // address, where the version server listens.
            File.WriteAllLines(zone, new[] { "versionserver.statustests A 127.0.0.1" });
            var server = new VersionServer(versions);
            server.Start();
            var dns = new DnsServer();
            // Port 0 lets the DNS server take any free port, which is read back as dns.Port for
            // the configuration.
            dns.Start(0, zone);
            try
                {
                string config = Path.Combine(Folder, "status.config");
                // Both settings go into the configuration file of each new domain, not of the test
                // process.
                File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                    "<add key=\"DnsServers\" value=\"127.0.0.1:" + dns.Port + "\" /><add key=\"VersionServer\" value=\"versionserver.statustests\" />" +
                    "</appSettings></configuration>");

                StatusProcess low = NewProcess(config);
                // Start runs on a task, so a start that never returns fails the 60 s wait instead
                // of hanging the test.
                var started = Task.Run(() => low.Start("CynotorGateLow", 1, 2, 3, 0, true));
                Assert.True(started.Wait(60000) && started.Result);
                // 1.2.3 is at least the required 1.0.0, and the answer says so.
                Assert.Equal(VersionServerResponse.Response.VersionGreaterOrEqualRequiredAndNewerThanCurrent.ToString(), low.VersionServerInfo());
                low.Exit();

                StatusProcess high = NewProcess(config);
                // The same version 1.2.3, now against the required 9.0.0.
                var refused = Task.Run(() => high.Start("CynotorGateHigh", 1, 2, 3, 0, true));
                Assert.True(refused.Wait(60000));
                // The task finished, and InitCynotorFramework returned false: the gate stopped the
                // lower version.
                Assert.False(refused.Result);
                }
            finally
                {
                // Both servers are stopped even when an assertion fails.
                dns.Dispose();
                server.Cancel();
                }
            }

        /// <summary>
        /// A collector reported by the configuration (connections\eventanalysis\client) gets the
        /// events; after the configuration moves it, the events go to the new address.
        /// </summary>
        [Fact]
        public void EventAnalysisEvent_ReachesTheConfiguredCollector_AndFollowsAChangedDestination()
            {
            Assembly framework = typeof(cynotor).Assembly;
            // The configuration class and its ClientConfig are not public, so reflection fetches
            // the type, its static Instance and its ISubScribe interface. The test then feeds it
            // entries as a configuration change would.
            Type configurationType = framework.GetType("Cynotor.Ng.EventAnalysis.Private.Configuration");
            Type clientConfigType = configurationType.GetNestedType("ClientConfig", BindingFlags.NonPublic);
            object configuration = configurationType.GetField("Instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Type subscriber = configurationType.GetInterfaces().Single(i => i.Name.StartsWith("ISubScribe"));
            Func<int, object> clientConfig = port =>
                {
                object c = Activator.CreateInstance(clientConfigType, true);
                clientConfigType.GetProperty("destinationaddress").SetValue(c, "127.0.0.1");
                clientConfigType.GetProperty("destinationport").SetValue(c, port);
                return c;
                };
            // Invokes an ISubScribe method on the singleton under the framework lock that every
            // framework call in these tests takes.
            Action<string, object[]> tell = (method, args) =>
                {
                lock (cynotor.ng.synchronization)
                    subscriber.GetMethod(method).Invoke(configuration, args);
                };
            // The key's last part is this test's own entry; the next test uses another, so neither
            // removes the other's collector.
            const string key = @"connections\eventanalysis\client\statustests";

            string firstFile = Path.Combine(Folder, "events1.txt"), secondFile = Path.Combine(Folder, "events2.txt");
            using (var first = new Collector(firstFile))
            using (var second = new Collector(secondFile))
                {
                // Port 0 gives each collector a free port, read back through Port.
                first.Start(0);
                second.Start(0);
                object firstConfig = clientConfig(first.Port);
                // Adds firstConfig under the key, so the client now sends to the first collector.
                tell("ISubScribe_New", new object[] { null, null, Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, key, firstConfig });
                try
                    {
                    lock (cynotor.ng.synchronization)
                        cynotor.ng.eventanalysis.client.Send(EventType.ClientLogon,
                            new[] { new KeyValuePair<string, string>("user", "alice") },
                            new[] { new KeyValuePair<string, int>("attempts", 3) },
                            ipAddressFeatures: new[] { new KeyValuePair<string, IPAddress>("from", IPAddress.Parse("10.1.2.3")) });
                    Assert.True(WaitFor(() => Lines(firstFile).Length > 0, 10000));
                    // The expected line is: the type, a number, the machine name, the application
                    // "CynotorTests[0]", then the string, integer and address features as
                    // name=value, in that order.
                    Assert.Matches(@"^ClientLogon \d+ " + Environment.MachineName + @" CynotorTests\[0\] user=alice attempts=3 from=10\.1\.2\.3$", Lines(firstFile)[0]);

                    object secondConfig = clientConfig(second.Port);
                    // Changed passes the old and the new entry, moving the destination to the
                    // second collector.
                    tell("ISubScribe_Changed", new object[] { null, null, Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, key, firstConfig, secondConfig });
                    // firstConfig now holds the current entry, so the finally deletes what is
                    // actually configured.
                    firstConfig = secondConfig;
                    lock (cynotor.ng.synchronization)
                        cynotor.ng.eventanalysis.client.Send(EventType.CallEnd);
                    Assert.True(WaitFor(() => Lines(secondFile).Length > 0, 10000));
                    Assert.StartsWith("CallEnd ", Lines(secondFile)[0]);
                    // The first collector still has only its ClientLogon line; CallEnd went only
                    // to the new address.
                    Assert.Single(Lines(firstFile));
                    }
                finally
                    {
                    // The entry is removed even after a failure, so later sends do not go to a
                    // disposed collector.
                    tell("ISubScribe_Deleted", new object[] { null, null, Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, key, firstConfig });
                    }
                }
            }

        /// <summary>
        /// A collector configured by host name gets the events as well; an IPv6 address feature,
        /// which the field's four bytes cannot hold, goes as 0.0.0.0.
        /// </summary>
        [Fact]
        public void EventAnalysisEvent_ReachesACollectorNamedByHost_AnIPv6FeatureGoesAsTheZeroAddress()
            {
            Type configurationType = typeof(cynotor).Assembly.GetType("Cynotor.Ng.EventAnalysis.Private.Configuration");
            Type clientConfigType = configurationType.GetNestedType("ClientConfig", BindingFlags.NonPublic);
            object configuration = configurationType.GetField("Instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Type subscriber = configurationType.GetInterfaces().Single(i => i.Name.StartsWith("ISubScribe"));
            const string key = @"connections\eventanalysis\client\statustestsbyhost";
            string file = Path.Combine(Folder, "events-byhost.txt");
            using (var collector = new Collector(file))
                {
                collector.Start(0);
                object config = Activator.CreateInstance(clientConfigType, true);
                // A host name instead of an address, so the client has to resolve it.
                clientConfigType.GetProperty("destinationaddress").SetValue(config, "localhost");
                clientConfigType.GetProperty("destinationport").SetValue(config, collector.Port);
                lock (cynotor.ng.synchronization)
                    subscriber.GetMethod("ISubScribe_New").Invoke(configuration, new object[] { null, null, Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, key, config });
                try
                    {
                    lock (cynotor.ng.synchronization)
                        cynotor.ng.eventanalysis.client.Send(EventType.ClientLogon,
                            ipAddressFeatures: new[] { new KeyValuePair<string, IPAddress>("from", IPAddress.Parse("2001:db8::1")) });
                    Assert.True(WaitFor(() => Lines(file).Length > 0, 10000));
                    // .* skips the fields that vary by machine; the address must come out as
                    // 0.0.0.0.
                    Assert.Matches(@"^ClientLogon \d+ .* from=0\.0\.0\.0$", Lines(file)[0]);
                    }
                finally
                    {
                    // The entry is removed under the same key whether or not the check passed.
                    lock (cynotor.ng.synchronization)
                        subscriber.GetMethod("ISubScribe_Deleted").Invoke(configuration, new object[] { null, null, Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, key, config });
                    }
                }
            }

        /// <summary>
        /// The NG GUI on the running framework: ticking the Fcr activity on its trace tab switches
        /// the trace lines of FCR statuses on, unticking switches them off again. Its Dependencies
        /// tab lists a dependency made before it, and once closed it no longer hears of them.
        /// </summary>
        [Fact]
        public void NgGui_Opens_AndItsActivityCheckBoxSwitchesTracing()
            {
            object dependency;
            // The dependency is created before the GUI opens, which the Dependencies tab must
            // still show.
            lock (cynotor.ng.synchronization)
                cynotor.ng.dependency.Create("NgGui" + Guid.NewGuid().ToString("N"), null, out dependency);
            Form gui = null;
            Exception failure = null;
            var opened = new ManualResetEvent(false);
            // The form runs on its own STA thread with a message loop. Application.Run keeps that
            // loop going until the form closes.
            var ui = new Thread(() =>
                {
                try
                    {
                    cynotor.ng.gui.Show();
                    // Show must leave exactly one NgGui among the open forms.
                    gui = Application.OpenForms.Cast<Form>().Single(f => f is Cynotor.Ng.Gui.NgGui);
                    // Signals before Application.Run blocks, so the test thread can go on.
                    opened.Set();
                    Application.Run(gui);
                    }
                catch (Exception e)
                    {
                    // A failure also sets the event, so the test sees it at once instead of
                    // waiting 30 s.
                    failure = e;
                    opened.Set();
                    }
                });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(opened.WaitOne(30000));
            Assert.Null(failure);
            try
                {
                // Every control access goes through Invoke, which runs on the UI thread that owns
                // the form.
                Assert.StartsWith("NG GUI - CynotorTests[0]", (string)gui.Invoke(new Func<string>(() => gui.Text)));
                var dependencies = (Cynotor.Ng.Gui.DependencyInfoControl)gui.Invoke(new Func<Control>(() => Descendants(gui).OfType<Cynotor.Ng.Gui.DependencyInfoControl>().Single()));
                Assert.Equal(1, (int)gui.Invoke(new Func<int>(() =>
                    {
                    ((TabControl)dependencies.Parent.Parent).SelectedTab = (TabPage)dependencies.Parent;
                    // The control sits in a TabPage of a TabControl. After its tab is selected,
                    // the items whose Tag is this dependency object are counted, and exactly one
                    // must match.
                    return dependencies.Items.Cast<ListViewItem>().Count(i => i.Tag == dependency);
                    })));
                // The trace tab's checkbox for Fcr is the one whose Tag equals Activity.Fcr.
                CheckBox box = (CheckBox)gui.Invoke(new Func<CheckBox>(() => Descendants(gui).OfType<Cynotor.Ng.Gui.TraceFrameworkControl>().Single()
                    .Controls.OfType<CheckBox>().Single(c => Activity.Fcr.Equals(c.Tag))));
                bool frameworkTraced;
                lock (cynotor.ng.synchronization)
                    {
                    // The framework part's tracing is saved and switched on, so only the Fcr
                    // checkbox decides whether statuses are traced; the saved value is restored
                    // below.
                    frameworkTraced = Trace.Enabled(ApplicationPart.Framework);
                    Trace.Enable(ApplicationPart.Framework, true);
                    }
                string marker = Guid.NewGuid().ToString("N");

                gui.Invoke(new Action(() => box.Checked = true));
                // Ticked, the Fcr activity is on, so this status must appear in the trace.
                Status("on " + marker);
                gui.Invoke(new Action(() => box.Checked = false));
                lock (cynotor.ng.synchronization)
                    {
                    // Unticking must have switched the Fcr activity off, so the next status must
                    // not be traced.
                    Assert.False(Trace.Enabled(ApplicationPart.Framework, Activity.Fcr));
                    Status("off " + marker);
                    // A plain log line marks the end, so the wait below knows when to stop
                    // reading.
                    cynotor.ng.logtrace.Log("end {0}", marker);
                    }
                string trace = "";
                // WaitFor's result is not asserted; the Contains check below fails anyway if the
                // lines never come.
                WaitFor(() => (trace = ReadShared(cynotor.ng.logtrace.TraceFilename)).Contains("end " + marker), 10000);
                Assert.Contains("on " + marker, trace);
                Assert.DoesNotContain("off " + marker, trace);
                lock (cynotor.ng.synchronization)
                    Trace.Enable(ApplicationPart.Framework, frameworkTraced);
                }
            finally
                {
                // Closing the form on its UI thread ends Application.Run, so Join can return.
                if (gui != null)
                    gui.Invoke(new Action(() => gui.Close()));
                // Waits at most 10 s for the UI thread to end.
                ui.Join(10000);
                // The closed GUI no longer hears of dependencies, so a change after it does not throw.
                lock (cynotor.ng.synchronization)
                    cynotor.ng.dependency.Cancel(dependency);
                }
            }

        /// <summary>Takes the network trace stream: one Cynotor-framed UTF-8 line a message.</summary>
        private class TraceListener : Cynotor.Ng.Connections.Tcp.IServer, Cynotor.Ng.Connections.IConnection
            {
            public readonly List<string> Lines = new List<string>();
            /// <summary>
            /// Each accepted connection sends its data and stop callbacks to this same object.
            /// </summary>
            void Cynotor.Ng.Connections.Tcp.IServer.Connected(object s, object c, object connection, out Cynotor.Ng.Connections.IConnection itf, ref object cc) { itf = this; }
            /// <summary>
            /// Each Data call is decoded as UTF-8 and kept as one line. The callbacks arrive on
            /// connection threads, so readers lock Lines as well.
            /// </summary>
            void Cynotor.Ng.Connections.IConnection.Data(object s, object c, byte[] data, int offset, int count) { lock (Lines) Lines.Add(System.Text.Encoding.UTF8.GetString(data, offset, count)); }
            void Cynotor.Ng.Connections.IConnection.Stopped(object s, object c, bool abnormal, string reason) { }
            }

        [Fact]
        public void NetworkTrace_StreamsTheTraceLinesToTheListener()
            {
            var listener = new TraceListener();
            object server;
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.server.Start(listener, null, out server, "127.0.0.1", 10320, Cynotor.Ng.Connections.DataProtocol.Cynotor, "NetworkTraceListener");
            try
                {
                lock (cynotor.ng.synchronization)
                    NetworkTrace.Start("127.0.0.1", 10320);
                // Waits until the trace stream has connected to the listener before anything is
                // traced.
                Assert.True(WaitFor(() => NetworkTrace.Connected, 10000));
                string marker = Guid.NewGuid().ToString("N");
                lock (cynotor.ng.synchronization)
                    {
                    // Application tracing is switched on, so the Trace call below produces a line.
                    Trace.Enable(ApplicationPart.Application, true);
                    cynotor.ng.logtrace.Trace("streamed {0}", marker);
                    }
                // Polls under the lock until a received line carries the marker.
                Assert.True(WaitFor(() => { lock (listener.Lines) return listener.Lines.Any(l => l.Contains("streamed " + marker)); }, 10000));
                }
            finally
                {
                lock (cynotor.ng.synchronization)
                    {
                    // The stream is stopped and the server cancelled under the lock, even when an
                    // assertion failed.
                    NetworkTrace.Stop();
                    cynotor.ng.connections.tcp.server.Cancel(ref server, true);
                    }
                }
            }

        /// <summary>An FCR status, which the framework traces under its Fcr activity.</summary>
        private static void Status(string text)
            {
            // Unlike SendError, this sets no key field, only the description text that the trace
            // test looks for.
            var message = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorAlarm);
            message.AddField(StatusInterfaceData.EField.eFieldErrorDescription, text);
            cynotor.ng.fcr.Send(message);
            }

        /// <summary>
        /// Walks the control tree depth first, each child before its own children. The starting
        /// control itself is not included.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control control)
            {
            foreach (Control child in control.Controls)
                {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
                }
            }

        /// <summary>
        /// Opens the file with ReadWrite and Delete sharing, so a file that the servers or the
        /// framework still hold open can be read. A missing file reads as empty.
        /// </summary>
        private static string ReadShared(string path)
            {
            if (!File.Exists(path))
                return "";
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                return reader.ReadToEnd();
            }
        }
    }
