using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cynotor.Tests.Database;
using EventLogGuardModule;
using EventLogGuardModule.GUI;
using EventLogGuardModule.GUI.ViewObjects;
using EventLogGuardModule.Portal.Sessions;
using Xunit;
using Configuration = EventLogGuard.Config.Configuration;
using Module = EventLogGuardModule.EventLogGuardModule;
using Service = Cynotor.Stubs.EventLogGuardService.EventLogGuardService;

namespace Cynotor.Tests.EventLogGuard
    {
    /// <summary>
    /// The EventLogGuard editor (006) without its windows: the module opened for a machine whose EventLogGuard service is
    /// the stand-in on 127.0.0.1:10301, with its SR tables in the local PostgreSQL (ODBC DSN SR, user query).
    /// </summary>
    public class EventLogGuardTests : IEventLogGuardModule
        {
        const string Machine = "GUARDED1";
        const string Xml = "<EventLogGuard EnableTrace=\"true\"><EventLogs><EventLog Name=\"Application\"><Sources>"
            + "<Source Name=\"App\" FcrProcessID=\"9001\" AllEvents=\"Error\"><Events><Event EventID=\"1000\"><Fcrs>"
            + "<Fcr Description=\"Disk %x% is full\" EventType=\"Error\" FcrErrorID=\"9101\" FcrType=\"1\" Comment=\"\"><Fields><Field IsKeyField=\"true\" FcrFieldID=\"9201\">C:</Field></Fields></Fcr>"
            + "</Fcrs></Event></Events></Source></Sources></EventLog></EventLogs></EventLogGuard>";
        static Service service;
        readonly List<string> netUses = new List<string>();
        bool answerNetUse = true;
        readonly ManualResetEvent stopped = new ManualResetEvent(false);

        public EventLogGuardTests()
            {
            Framework.Start();
            lock (typeof(EventLogGuardTests))
                {
                if (service != null)
                    return;
                Db.Sql(File.ReadAllText(Framework.RepoPath("006_EventLogGuardModule/src/EventLogGuardModule/sr-schema.sql"))
                    + "DELETE FROM config.processdesc WHERE processnr IN (9001, 9002); DELETE FROM config.optionerrordesc WHERE errornr IN (9101, 9102);"
                    + "DELETE FROM config.optionfielddesc WHERE fieldnr = 9201; DELETE FROM config.fcrdesc WHERE processnr = 9001; DELETE FROM config.fieldjoin WHERE processnr = 9001;"
                    + "INSERT INTO config.processdesc VALUES (9001, 'EV_TestGuard'), (9002, 'OTHER_Process'); INSERT INTO config.optionerrordesc VALUES (9101, 'Disk full'), (9102, 'Disk ok');"
                    + "INSERT INTO config.optionfielddesc VALUES (9201, 'Drive'); INSERT INTO config.fcrdesc VALUES (9001, 9101), (9001, 9102); INSERT INTO config.fieldjoin VALUES (9001, 9201);");
                service = new Service(Machine) { ConfigurationXml = Xml };
                service.Sources.Add(new KeyValuePair<string, string>("Application", "App"));
                service.Sources.Add(new KeyValuePair<string, string>("Application", "Backup"));
                service.Sources.Add(new KeyValuePair<string, string>("System", "Kernel"));
                service.Start();
                }
            }

        void IEventLogGuardModule.IEventLogGuardModuleCreateNetUse(Module Module, string MachineName)
            {
            netUses.Add(MachineName);
            if (answerNetUse)
                Module.NetUseCreateSuccess();
            }

        void IEventLogGuardModule.IEventLogGuardModuleStopped(Module Module)
            {
            stopped.Set();
            }

        /// <summary>Opens the editor for the machine as 005 does and waits until its configuration is loaded.</summary>
        Module Open()
            {
            var module = new Module(this, Machine, "127.0.0.1");
            var loaded = new ManualResetEvent(false);
            module.ConfigLoaded += (s, e) => loaded.Set();
            module.Start();
            Assert.True(loaded.WaitOne(20000), "configuration loaded from the service");
            return module;
            }

        [Fact]
        public void OpenFetchesConfigurationSourcesAndSrTables()
            {
            var module = Open();
            try
                {
                Assert.Equal(new[] { Machine }, netUses);
                var process = module.SrConfigStore.FcrProcesses.Single(p => p.ProcessID == 9001 || p.ProcessID == 9002);
                Assert.Equal("EV_TestGuard", process.ProcessName);
                Assert.Equal(new[] { "Disk full", "Disk ok" }, process.Errors.Select(e => e.ErrorName).OrderBy(n => n));
                Assert.Equal("Drive", process.Fields.Single().FieldName);
                var source = module.Config.EventLogs.Single().Sources.Single();
                Assert.True(module.Config.EnableTrace);
                Assert.Same(process, source.FcrProcess);
                Assert.Equal("Disk full", source.Events.Single().Fcrs.Single().FcrError.ErrorName);
                Assert.Equal("Error", source.AllEvents);
                Assert.True(module.GetSources("Application", out IEnumerable<string> sources));
                Assert.Equal(new[] { "App", "Backup" }, sources);
                Assert.True(module.Config.ConfigEquals(module.OriginalConfig));
                }
            finally
                {
                module.Stop();
                }
            Assert.True(stopped.WaitOne(5000), "owner told that the module stopped");
            }

        [Fact]
        public void EditLinksAttachedFcrOfTheSameErrorAndKeyFields()
            {
            var store = new SrConfigStore();
            var process = new ViewFcrProcess { ProcessID = 9001, ProcessName = "EV_TestGuard", Errors = new System.Collections.ObjectModel.ObservableCollection<ViewFcrError>(), Fields = new System.Collections.ObjectModel.ObservableCollection<ViewFcrField>() };
            process.Errors.Add(new ViewFcrError { ErrorID = 9101, ErrorName = "Disk full" });
            process.Fields.Add(new ViewFcrField { FieldID = 9201, FieldName = "Drive" });
            store.FcrProcesses.Add(process);
            store.FcrErrors.Add(process.Errors[0]);
            store.FcrFields.Add(process.Fields[0]);
            string error = null;
            var config = new ViewConfiguration(store, Configuration.Read(Xml, ref error));
            var original = new ViewConfiguration(store, Configuration.Read(Xml, ref error));
            var source = config.EventLogs[0].Sources[0];
            var raised = source.Events[0].Fcrs[0];

            var cleared = new ViewEvent(source) { EventID = 1001 };
            var fcr = new ViewEventFcr(cleared) { EventType = "Information", Description = "Disk %x% has space", FcrType = 2, FcrError = raised.FcrError };
            fcr.FcrFields.Add(new ViewEventFcrField(fcr) { FcrField = process.Fields[0], IsKeyField = true, Value = "C:" });
            cleared.Fcrs.Add(fcr);
            source.Events.Add(cleared);
            config.CheckAttachedFcrs();

            Assert.Same(fcr, raised.AttachedFcrs.Single());
            Assert.Same(raised, fcr.AttachedFcrs.Single());
            Assert.False(config.ConfigEquals(original));
            var saved = Configuration.Read(new Configuration(config).Save(), ref error);
            var savedFcr = saved.EventLogs[0].Sources[0].Events.Single(e => e.EventID == 1001).Fcrs.Single();
            Assert.Equal(new object[] { 2, 9101, 9201, "C:" }, new object[] { savedFcr.FcrType, savedFcr.FcrErrorID, savedFcr.Fields[0].FcrFieldID, savedFcr.Fields[0].Value });
            }

        [Fact]
        public void SaveSendsTheConfigurationAndTheNextOpenShowsIt()
            {
            var module = Open();
            int stores = service.Stores;
            try
                {
                var source = module.Config.EventLogs[0].Sources[0];
                source.Events.Add(new ViewEvent(source) { EventID = 2000 });
                module.SaveConfig();
                for (int i = 0; i < 100 && service.Stores == stores; i++)
                    Thread.Sleep(100);
                Assert.Equal(stores + 1, service.Stores);
                }
            finally
                {
                module.Stop();
                }
            var second = Open();
            try
                {
                Assert.Contains(second.Config.EventLogs[0].Sources[0].Events, e => e.EventID == 2000);
                }
            finally
                {
                second.Stop();
                service.ConfigurationXml = Xml;
                }
            }

        [Fact]
        public void NewOpenAndSaveAsFileWithUnsavedChangesCheck()
            {
            string file = Path.Combine(Path.GetTempPath(), "EventLogGuard-" + Guid.NewGuid().ToString("N") + ".xml");
            var module = Open();
            try
                {
                module.SaveConfig(file);
                Assert.Equal(file, module.CurrentFile);
                Assert.Contains("FcrProcessID=\"9001\"", File.ReadAllText(file));

                module.NewConfig();
                Assert.Null(module.CurrentFile);
                Assert.Empty(module.Config.EventLogs);
                Assert.True(module.Config.ConfigEquals(module.OriginalConfig));

                module.LoadConfig(file);
                Assert.Equal(file, module.CurrentFile);
                Assert.Equal("EV_TestGuard", module.Config.EventLogs[0].Sources[0].FcrProcess.ProcessName);
                Assert.True(module.Config.ConfigEquals(module.OriginalConfig));
                module.Config.EventLogs[0].Sources[0].Disabled = true;
                Assert.False(module.Config.ConfigEquals(module.OriginalConfig));
                }
            finally
                {
                module.Stop();
                File.Delete(file);
                }
            }

        [Fact]
        public void FileOpenedBeforeTheNetUseResultLoadsWhenItArrives()
            {
            string file = Path.Combine(Path.GetTempPath(), "EventLogGuard-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, Xml.Replace("EventID=\"1000\"", "EventID=\"3000\""));
            answerNetUse = false;
            var module = Open();
            try
                {
                module.LoadConfig(file);
                Assert.Equal(1000, module.Config.EventLogs[0].Sources[0].Events[0].EventID);
                module.NetUseCreateFailed();
                Assert.Equal(file, module.CurrentFile);
                Assert.Equal(3000, module.Config.EventLogs[0].Sources[0].Events[0].EventID);
                }
            finally
                {
                module.Stop();
                File.Delete(file);
                }
            }

        [Fact]
        public void MachineWithoutConfigurationStartsAnEmptyOne()
            {
            service.ConfigurationXml = null;
            try
                {
                var module = Open();
                module.Stop();
                Assert.Empty(module.Config.EventLogs);
                Assert.True(module.GetEventLogs(out IEnumerable<string> logs));
                Assert.Contains("System", logs);
                }
            finally
                {
                service.ConfigurationXml = Xml;
                }
            }

        class Entries : IGetEventLogEntries
            {
            public readonly List<List<GetEventLogEntries.EventLogEntry>> Batches = new List<List<GetEventLogEntries.EventLogEntry>>();
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public string Failure;
            public void IGetEventLogEntriesSuccess() { Done.Set(); }
            public void IGetEventLogEntriesEntries(IEnumerable<GetEventLogEntries.EventLogEntry> Entries) { Batches.Add(Entries.ToList()); }
            public void IGetEventLogEntriesFailed(string Description) { Failure = Description; Done.Set(); }
            }

        [Fact]
        public void ShowEventsFetchesEntriesInBatchesAndFiltersThem()
            {
            lock (service.Entries)
                {
                service.Entries.Clear();
                service.Entries.Add(new Service.Entry { EventLog = "Application", SourceName = "App", EntryType = "Error", EventID = 1000, Message = "Disk D: is\r\nfull" });
                service.Entries.Add(new Service.Entry { EventLog = "Application", SourceName = "App", EntryType = "Error", EventID = 1000, Message = "Disk D: is almost empty" });
                service.Entries.Add(new Service.Entry { EventLog = "Application", SourceName = "App", EntryType = "Warning", EventID = 1001, Message = "Low memory" });
                service.Entries.Add(new Service.Entry { EventLog = "Application", SourceName = "Backup", EntryType = "Error", EventID = 5, Message = "Backup failed" });
                service.Entries.Add(new Service.Entry { EventLog = "Application", SourceName = "App", EntryType = "Information", EventID = 1002, Message = "Started" });
                service.Entries.Add(new Service.Entry { EventLog = "System", SourceName = "Kernel", EntryType = "Error", EventID = 41, Message = "Reboot" });
                }
            var module = Open();
            try
                {
                var entries = new Entries();
                lock (cynotor.ng.synchronization)
                    Assert.True(new GetEventLogEntries(module, entries, "Application").Start());
                Assert.True(entries.Done.WaitOne(20000), "entries fetched");
                Assert.Null(entries.Failure);
                Assert.Equal(new[] { 2, 2, 1 }, entries.Batches.Select(b => b.Count));
                var all = entries.Batches.SelectMany(b => b).ToList();

                var source = module.Config.EventLogs[0].Sources[0];
                Func<EventLogEntryFilter, int[]> shown = f => all.Where(f.Accepts).Select(e => e.EventID).ToArray();
                Assert.Equal(new[] { 1000, 1000, 1001, 1002 }, shown(new EventLogEntryFilter { SourceName = "App" }));
                Assert.Equal(new[] { 1000, 1000 }, shown(new EventLogEntryFilter { SourceName = "App", Level = "Error" }));
                Assert.Equal(new[] { 1000, 1000, 1002 }, shown(new EventLogEntryFilter { SourceName = "App", EventIDs = "1001", IncludeEventIDs = false }));
                Assert.Equal(new[] { 1001 }, shown(new EventLogEntryFilter { SourceName = "App", Message = "MEMORY" }));
                // "Disk %x% is full" is configured for 1000/Error: only the entry whose message matches around the wildcard
                Assert.Equal("Disk D: is\r\nfull", all.Single(e => new EventLogEntryFilter { SourceName = "App", SelectedSource = source, Configured = true }.Accepts(e)).Message);
                Assert.Equal(new[] { 1000, 1001, 1002 }, shown(new EventLogEntryFilter { SourceName = "App", SelectedSource = source, Configured = false }));
                }
            finally
                {
                module.Stop();
                }
            }
        }
    }
