/*
 * Tests the EventLogGuard editor's configuration classes without their windows: reading XML into a
 * Configuration, wrapping it in ViewConfiguration view objects, pairing attached FCRs and saving
 * back. The view objects are built against an SrConfigStore that the test fills by hand with the
 * ids the XML uses. A second test starts a framework in its own AppDomain, connected to an Lsr
 * listener on port 10311, and checks that a configuration failing to parse shows up in what the
 * listener records.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Cynotor.Stubs.LsrStandIn;
using EventLogGuardModule;
using EventLogGuardModule.GUI.ViewObjects;
using Xunit;
using Configuration = EventLogGuard.Config.Configuration;

namespace Cynotor.Tests.EventLogGuard
    {
    /// <summary>
    /// The EventLogGuard editor's (006) classes outside its windows: its configuration file and the view objects its
    /// windows edit. The module and its portal sessions hold the WPF window and don't load under Mono.
    /// </summary>
    public class EventLogGuardTests
        {
        /// <summary>
        /// One event log with one source for process 9001, one event 1000, and one FCR of error
        /// 9101 with a single key field 9201 whose value is C:. These ids match what the first test
        /// puts into the store.
        /// </summary>
        const string Xml = "<EventLogGuard EnableTrace=\"true\"><EventLogs><EventLog Name=\"Application\"><Sources>"
            + "<Source Name=\"App\" FcrProcessID=\"9001\" AllEvents=\"Error\"><Events><Event EventID=\"1000\"><Fcrs>"
            + "<Fcr Description=\"Disk %x% is full\" EventType=\"Error\" FcrErrorID=\"9101\" FcrType=\"1\" Comment=\"\"><Fields><Field IsKeyField=\"true\" FcrFieldID=\"9201\">C:</Field></Fields></Fcr>"
            + "</Fcrs></Event></Events></Source></Sources></EventLog></EventLogs></EventLogGuard>";

        public EventLogGuardTests()
            {
            Framework.Start();
            }

        [Fact]
        public void EditLinksAttachedFcrOfTheSameErrorAndKeyFields()
            {
            // The process's one error and one field go both into the process's own collections and
            // into the store's flat lists, with the same ids as in Xml.
            var store = new SrConfigStore();
            var process = new ViewFcrProcess { ProcessID = 9001, ProcessName = "EV_TestGuard", Errors = new System.Collections.ObjectModel.ObservableCollection<ViewFcrError>(), Fields = new System.Collections.ObjectModel.ObservableCollection<ViewFcrField>() };
            process.Errors.Add(new ViewFcrError { ErrorID = 9101, ErrorName = "Disk full" });
            process.Fields.Add(new ViewFcrField { FieldID = 9201, FieldName = "Drive" });
            store.FcrProcesses.Add(process);
            store.FcrErrors.Add(process.Errors[0]);
            store.FcrFields.Add(process.Fields[0]);
            string error = null;
            // Two copies read separately: config gets edited while original stays as read, so
            // ConfigEquals can see the edit.
            var config = new ViewConfiguration(store, Configuration.Read(Xml, ref error));
            var original = new ViewConfiguration(store, Configuration.Read(Xml, ref error));
            var source = config.EventLogs[0].Sources[0];
            var raised = source.Events[0].Fcrs[0];

            // The new event 1001 gets an FCR with the same error object, the same key field and
            // the same value as the existing FCR, but a different FcrType. CheckAttachedFcrs is
            // expected to pair these two, each listing the other as its only attached FCR.
            var cleared = new ViewEvent(source) { EventID = 1001 };
            var fcr = new ViewEventFcr(cleared) { EventType = "Information", Description = "Disk %x% has space", FcrType = 2, FcrError = raised.FcrError, Comment = "" };
            fcr.FcrFields.Add(new ViewEventFcrField(fcr) { FcrField = process.Fields[0], IsKeyField = true, Value = "C:" });
            cleared.Fcrs.Add(fcr);
            source.Events.Add(cleared);
            config.CheckAttachedFcrs();

            Assert.Same(fcr, raised.AttachedFcrs.Single());
            Assert.Same(raised, fcr.AttachedFcrs.Single());
            Assert.False(config.ConfigEquals(original));
            // The edited view goes through Configuration.Save and then Configuration.Read. The new
            // FCR has to come back with type 2, error 9101, field 9201 and value C:.
            var saved = Configuration.Read(new Configuration(config).Save(), ref error);
            var savedFcr = saved.EventLogs[0].Sources[0].Events.Single(e => e.EventID == 1001).Fcrs.Single();
            Assert.Equal(new object[] { 2, 9101, 9201, "C:" }, new object[] { savedFcr.FcrType, savedFcr.FcrErrorID, savedFcr.Fields[0].FcrFieldID, savedFcr.Fields[0].Value });
            // After a save to the service the module's original is built from the saved copy, so it shows no change.
            Assert.True(new ViewConfiguration(store, new Configuration(config)).ConfigEquals(config));
            }

        /// <summary>A framework process of its own (the test process's runs without the LSR).</summary>
        public class GuardProcess : MarshalByRefObject
            {
            /// <summary>
            /// Starts a framework in this domain that connects to an LSR on the given local port,
            /// with the management and version services off. It returns the init result so the test
            /// can assert it across the domain boundary.
            /// </summary>
            public bool Start(int lsrPort)
                {
                cynotor.InitParameters.ConnectToManagementService = false;
                cynotor.InitParameters.ConnectToLSR = true;
                cynotor.InitParameters.RemoteLSRPort = lsrPort;
                cynotor.InitParameters.RegisterWithVersionServer = false;
                cynotor.InitParameters.AllowDuplicateInstancesToStart = true;
                return cynotor.InitCynotorFramework("CynotorGuardTests", "0", 1, 0, 0);
                }

            /// <summary>
            /// Returns whether the XML parsed. A failure here is what the test expects to reach the
            /// LSR as an error.
            /// </summary>
            public bool Read(string data)
                {
                string error = null;
                // Under the framework's lock, as the module's ReadConfig calls it.
                lock (cynotor.ng.synchronization)
                    return Configuration.Read(data, ref error) != null;
                }

            public void Exit() { cynotor.ExitCynotorFramework(); }
            }

        [Fact]
        public void ConfigurationFromTheServiceThatDoesNotParseIsReportedToTheLsr()
            {
            // A unique file per run, from which the test reads what the Lsr listener has received.
            string file = Path.Combine(Path.GetTempPath(), "cynotor-guard-lsr-" + Guid.NewGuid().ToString("N") + ".txt");
            var lsr = new Lsr(file);
            lsr.Start(10311);
            try
                {
                // The new domain gets the test domain's setup information, so it reads the same
                // App.config.
                AppDomain domain = AppDomain.CreateDomain("GuardProcess", null, AppDomain.CurrentDomain.SetupInformation);
                var process = (GuardProcess)domain.CreateInstanceAndUnwrap(typeof(GuardProcess).Assembly.FullName, typeof(GuardProcess).FullName);
                Assert.True(process.Start(10311));
                Func<string> lines = () => File.Exists(file) ? File.ReadAllText(file) : "";
                // Polls up to 200 times at 100 ms (20 s) for the logon line, so the error is only
                // raised once the framework has logged on to the LSR.
                for (int i = 0; i < 200 && !lines().Contains("logon "); i++)
                    Thread.Sleep(100);
                // Truncated XML has to fail to parse.
                Assert.False(process.Read("<EventLogGuard><EventLogs>"));
                // Polls the same 20 s for the error code, then checks that the recorded line
                // carries both the code and the Data invalid text.
                for (int i = 0; i < 200 && !lines().Contains("eErrorConfigurationInvalid"); i++)
                    Thread.Sleep(100);
                Assert.Contains("eError eErrorConfigurationInvalid", lines());
                Assert.Contains("Data invalid", lines());
                process.Exit();
                }
            finally
                {
                // Stops the listener and deletes the file whether or not the assertions passed.
                lsr.Cancel();
                File.Delete(file);
                }
            }
        }
    }
