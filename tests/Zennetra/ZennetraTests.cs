using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CSBase;
using Xunit;
using ZENNETRA;
using ZENNETRA.Data;
using ZENNETRA.RPC;

namespace Cynotor.Tests.Zennetra
    {
    /// <summary>
    /// 005's non-WPF logic as the windows call it: the inventory (the sample that ships with the program), the
    /// management-service merge, search and filters, options with bookmarks and label presets, the stored
    /// credentials and the ping hand-over between two copies. The options folder (ApplicationData) is a temp
    /// folder through XDG_CONFIG_HOME.
    /// </summary>
    public class ZennetraTests : IDisposable
        {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "zennetra-" + Guid.NewGuid().ToString("N"));
        private readonly string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // The sample inventory that ships beside the program (and so beside the tests).
        private static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZENNETRA.xml");

        public ZennetraTests()
            {
            Framework.Start();
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            ZENNETRAOptions.GUIOptions = new IFMGUIOptions { NetworkXMLPath = Path.Combine(folder, "missing", "ZENNETRA.xml") };
            }

        public void Dispose()
            {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            Directory.Delete(folder, true);
            }

        /// <summary>A first start: no local inventory yet, so the shipped sample is taken.</summary>
        private string LoadSample()
            {
            string local = Path.Combine(folder, "IFMv2.XML");
            lock (cynotor.ng.synchronization)
                MachineFolder.LoadMachines(local, false);
            return local;
            }

        private static List<string> Names(List<MachineFolder.Machine> machines)
            {
            return machines.Select(m => m.Name).ToList();
            }

        /// <summary>Job 1: a second copy started with -ping hands the machine to the running copy (ZENNETRA.RPC, .NET Remoting over ipc).</summary>
        [Fact]
        public void PingIsHandedOverToTheRunningCopy()
            {
            var observer = new PingObserver();
            ZENNETRARpcServer.GetInstance().RegisterPingServer();
            ZENNETRARemotableCache.Attach(observer);
            ZENNETRARpcClient.GetInstance().SetMessage("WEB01");
            Assert.Equal(new[] { "WEB01" }, observer.Pinged);
            }

        private class PingObserver : IIFMRemotableObserver
            {
            public readonly List<string> Pinged = new List<string>();
            public void NotifyPing(string sMachine) { Pinged.Add(sMachine); }
            }

        /// <summary>Job 2: the network inventory is synced to the local copy and loaded; the management service's list is merged in.</summary>
        [Fact]
        public void InventoryIsSyncedLoadedAndMerged()
            {
            string network = Path.Combine(folder, "share", "ZENNETRA.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(network));
            File.Copy(Sample, network);
            ZENNETRAOptions.GUIOptions.NetworkXMLPath = network;
            string local = Path.Combine(folder, "IFMv2.XML");
            lock (cynotor.ng.synchronization)
                MachineFolder.LoadMachines(local, true);
            Assert.True(File.Exists(local));
            Assert.Equal(new[] { "WEB01", "WEB02", "DB01", "APP10" }, Names(MachineFolder.Instance.Machines));
            Assert.Equal(new[] { "Application", "Database", "Webserver" },
                TagValuesFolder.AllTagValues.Single(t => t.TagName == "Function").Items.Select(i => i.Value));

            MachineFolder.Merge(new Cynotor.Config.Machines.Machine { Name = "web01", ManagementService = "Live 2" });
            MachineFolder.Merge(new Cynotor.Config.Machines.Machine { Name = "MGMT07", ManagementService = "Test 2" });
            Assert.Equal(5, MachineFolder.Instance.Machines.Count);
            Assert.Equal("Live 2", MachineFolder.Instance.Machines[0].ManagementService);
            var added = MachineFolder.Instance.Machines.Last();
            Assert.Equal(new[] { "MGMT07", "MGMT07", "CynotorMachine" }, new[] { added.Name, added.Address, added.TagValues("Function").Single() });
            }

        /// <summary>A share that cannot be reached leaves the last local copy in use.</summary>
        [Fact]
        public void UnreachableNetworkInventoryKeepsTheLocalCopy()
            {
            string local = LoadSample();
            lock (cynotor.ng.synchronization)
                MachineFolder.LoadMachines(local, true);
            Assert.Equal(4, MachineFolder.Instance.Machines.Count);
            }

        /// <summary>Job 3: quick search (words ANDed over names and tag values), a checked tag value, label presets, a pasted fault report.</summary>
        [Fact]
        public void SearchAndFiltersNarrowTheMachines()
            {
            LoadSample();
            Assert.Equal(new[] { "WEB01" }, Names(Filtering.FilterMachines("web prod ", null)));
            Assert.Equal(new[] { "DB01" }, Names(Filtering.FilterMachines("sql", null)));

            var environment = TagValuesFolder.AllTagValues.Single(t => t.TagName == "Environment");
            environment.CheckedItems.Add(new TagValuesFolder.TagValuesByTag.TagValueItem { Name = "Test" });
            Assert.Equal(new[] { "WEB02", "APP10" }, Names(Filtering.FilterMachines("", null)));
            // The tag's own values stay offered while the other filters apply.
            Assert.Contains("Production", Filtering.GetCurrentUniqueTagValues("Environment", ""));
            environment.CheckedItems.Clear();

            var labels = new List<IFMGUIOptions.ServerLabel>
                {
                new IFMGUIOptions.ServerLabel { method = "OR", labels = new List<string> { "WEB", "db" } },
                new IFMGUIOptions.ServerLabel { method = "NOT", labels = new List<string> { "test" } },
                };
            Assert.Equal(new[] { "WEB01", "DB01" }, Names(Filtering.FilterMachines("", labels)));
            labels = new List<IFMGUIOptions.ServerLabel> { new IFMGUIOptions.ServerLabel { method = "AND", labels = new List<string> { "web", "test" } } };
            Assert.Equal(new[] { "WEB02" }, Names(Filtering.FilterMachines("", labels)));

            string report = "Fault report 4711\r\nAff. Hostname : app 10\r\nMain System : web 01[M]\r\nPriority : 2\r\n";
            Assert.Equal("web01", Utils.readFcr(report, "Main System "));
            Assert.Equal("", Utils.readFcr("Main System : web01", "Main System "));
            }

        /// <summary>Job 4: bookmarks and label presets are saved with the options and read back.</summary>
        [Fact]
        public void BookmarksAndLabelPresetsAreSavedAndReloaded()
            {
            LoadSample();
            lock (cynotor.ng.synchronization)
                ZENNETRAOptions.InitializeSettings(null);
            var options = ZENNETRAOptions.GUIOptions;
            options.Bookmarks.Add(new IFMGUIOptions.Bookmark { BookmarkName = "db", Machine = new TagsByMachine { MachineName = "DB01" } });
            options.ServerLabels.Add(new IFMGUIOptions.ServerLabel { name = "live web", method = "AND", labels = new List<string> { "web", "prod" } });
            options.Serialize();

            IFMGUIOptions loaded;
            Assert.True(IFMGUIOptions.Load(out loaded));
            var bookmark = loaded.Bookmarks.Single();
            Assert.Equal(new TagsByMachine { MachineName = "DB01" }, bookmark.Machine);
            Assert.Equal("PowerShell", bookmark.DefaultConnectionMethod);
            Assert.Equal(new[] { "web", "prod" }, loaded.ServerLabels.Single(l => l.name == "live web").labels);
            }

        /// <summary>Job 5: a fresh install gets the defaults; a saved option is read back at the next start.</summary>
        [Fact]
        public void OptionsDefaultOnFreshInstallAndPersist()
            {
            lock (cynotor.ng.synchronization)
                ZENNETRAOptions.InitializeSettings(null);
            var options = ZENNETRAOptions.GUIOptions;
            Assert.Empty(options.Bookmarks);
            Assert.Equal(new[] { "true", "false", "5", "10" }, new[] { options.ShowTags, options.MinimizeToSystemTray, options.NumberParallelPowerShellSessions, options.NumberParallelFileCopySessions });
            Assert.EndsWith("IFMv2.XML", options.LocalXMLPath);

            options.MinimizeToSystemTray = null;
            options.FileCopyTimeout = "30";
            options.Serialize();
            lock (cynotor.ng.synchronization)
                ZENNETRAOptions.InitializeSettings(null);
            // A saved file without the tray setting means "true"; the copy timeout keeps its value.
            Assert.Equal(new[] { "true", "30" }, new[] { ZENNETRAOptions.GUIOptions.MinimizeToSystemTray, ZENNETRAOptions.GUIOptions.FileCopyTimeout });
            }

        /// <summary>Job 6: the inventory's Q-AES password decrypts to the clear text, and encrypting gives the stored form again.</summary>
        [Fact]
        public void InventoryCredentialDecrypts()
            {
            LoadSample();
            string stored = MachineFolder.Instance.Machines.Single(m => m.Name == "APP10").Password;
            Assert.Equal("sample-password", Crypto.QDecryptAES(stored));
            Assert.Equal(stored, Crypto.QEncryptAES("sample-password"));
            }
        }
    }
