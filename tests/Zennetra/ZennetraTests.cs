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
    /// 005's classes outside the windows that load without WPF, as the windows call them: search and label presets
    /// over the inventory (the sample that ships with the program), options with bookmarks and label presets, the
    /// stored credentials and the ping hand-over between two copies. The options folder (ApplicationData) is a temp
    /// folder through XDG_CONFIG_HOME. MachineFolder.LoadMachines and ZENNETRAOptions.InitializeSettings need WPF
    /// (the tag filter lists' ListCollectionView, the main window in ThreadsThatAreBusy), so the sample is read here
    /// as LoadMachines reads it.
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
            }

        public void Dispose()
            {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            Directory.Delete(folder, true);
            }

        private static void LoadSample()
            {
            using (var reader = System.Xml.XmlReader.Create(Sample))
                MachineFolder.Instance = (MachineFolder)new System.Xml.Serialization.XmlSerializer(typeof(MachineFolder)).Deserialize(reader);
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

        /// <summary>Job 2: quick search (words ANDed over names and tag values) and label presets.</summary>
        [Fact]
        public void SearchAndLabelPresetsNarrowTheMachines()
            {
            LoadSample();
            Assert.Equal(new[] { "WEB01" }, Names(Filtering.FilterMachines("web prod ", null)));
            Assert.Equal(new[] { "DB01" }, Names(Filtering.FilterMachines("sql", null)));

            var labels = new List<IFMGUIOptions.ServerLabel>
                {
                new IFMGUIOptions.ServerLabel { method = "OR", labels = new List<string> { "WEB", "db" } },
                new IFMGUIOptions.ServerLabel { method = "NOT", labels = new List<string> { "test" } },
                };
            Assert.Equal(new[] { "WEB01", "DB01" }, Names(Filtering.FilterMachines("", labels)));
            labels = new List<IFMGUIOptions.ServerLabel> { new IFMGUIOptions.ServerLabel { method = "AND", labels = new List<string> { "web", "test" } } };
            Assert.Equal(new[] { "WEB02" }, Names(Filtering.FilterMachines("", labels)));
            }

        /// <summary>Job 3: bookmarks and label presets are saved with the options and read back.</summary>
        [Fact]
        public void BookmarksAndLabelPresetsAreSavedAndReloaded()
            {
            // The folder InitializeSettings makes at the start.
            Directory.CreateDirectory(Path.Combine(folder, "ZENNETRA"));
            var options = new IFMGUIOptions { Bookmarks = new ObservableCollection<IFMGUIOptions.Bookmark>(), ServerLabels = new ObservableCollection<IFMGUIOptions.ServerLabel>() };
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

        /// <summary>Job 4: the inventory's Q-AES password decrypts to the clear text, and encrypting gives the stored form again.</summary>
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
