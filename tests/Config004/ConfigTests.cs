/*
 * Runs the configuration client against two management masters over loopback. A shared fixture
 * writes the config files and a DNS zone, starts one master per file behind a relay that can cut
 * its link, points the client's app settings at them and calls Init, then waits until the
 * subscribed machine list holds every machine of both files. Each test starts get, set or
 * getApplicationLanguage under the client's synchronization lock and blocks on a Reply that one of
 * its callbacks signals. The fixture is shared, so a commit one test makes to the test file is
 * seen by tests that run after it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Cynotor.Config;
using Cynotor.Config.Machines;
using Cynotor.Ng.Configuration.Private;
using Cynotor.Stubs.DnsServer;
using Cynotor.Stubs.ManagementService;
using Xunit;

namespace Cynotor.Tests.Config004
    {
    /// <summary>
    /// 004's vsnconfig.config against the master stand-in (stubs/ManagementService/Master.cs): "Test 2" on
    /// 127.0.0.1 and "Live 2" on 127.0.0.2, found through the DNS stand-in by their TXT records.
    /// </summary>
    public class ConfigTests : IClassFixture<ConfigTests.Setup>
        {
        private readonly Setup setup;

        public ConfigTests(Setup setup)
            {
            this.setup = setup;
            }

        /// <summary>
        /// Init runs once per process: both masters, the DNS stand-in, and the machine list as Subscribe reports it.
        /// </summary>
        public class Setup : IMachineList
            {
            /// <summary>
            /// Path of the file served as "Test 2"; the Set test reads it back to see that a commit
            /// reached the disk.
            /// </summary>
            public readonly string TestFile;
            /// <summary>
            /// Tests drop or dispose these to cut a master off from the client.
            /// </summary>
            public readonly Relay TestLink, LiveLink;
            /// <summary>
            /// Machines in the order the subscription reports them, duplicates kept, so a test can
            /// count how often one was reported.
            /// </summary>
            public readonly List<Machine> Added = new List<Machine>();
            /// <summary>
            /// Result of a get started right after Init, checked later by its own test.
            /// </summary>
            public bool StartedBeforeLocated;

            public Setup()
                {
                Framework.Start();
                // A fresh folder per run keeps repeated or parallel runs from sharing files.
                string folder = Path.Combine(Path.GetTempPath(), "config004-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                TestFile = Path.Combine(folder, "test.txt");
                File.WriteAllLines(TestFile, new[]
                    {
                    @"[\Tooling\Machines\alpha]", "Address = \"10.0.0.1\"",
                    @"[\Tooling\Machines\beta]", "Address = \"10.0.0.2\"",
                    @"[\Applications\Zennetra]", "language = \"C#\"",
                    @"[\Applications\Zennetra\System\Storage\Trace]", "Enable = 1", "Target = \"file\"",
                    @"[\Applications\Velocity]", "language = \"C++\"",
                    @"[\Applications\Kafka\System\Brokers]", "Host = \"a\"", "Port = 9092",
                    });
                string liveFile = Path.Combine(folder, "live.txt");
                File.WriteAllLines(liveFile, new[] { @"[\Tooling\Machines\gamma]", "Address = \"10.0.0.3\"" });
                string zone = Path.Combine(folder, "zone.txt");
                File.WriteAllLines(zone, new[]
                    {
                    "test-master.mgmt.example TXT \"127.0.0.1 127.0.0.1\"",
                    "master.mgmt.example TXT \"10.9.9.1 10.9.9.2\" \"127.0.0.1 127.0.0.2\"",
                    });
                // The clients reach each master through a relay that can drop the link, as a master going away would.
                int port = Connections.Peer.FreePort(), testPort = Connections.Peer.FreePort(), livePort = Connections.Peer.FreePort();
                new Master(new ConfigurationStore(TestFile)).Start("127.0.0.1", testPort);
                TestLink = new Relay("127.0.0.1", port, testPort);
                new Master(new ConfigurationStore(liveFile)).Start("127.0.0.1", livePort);
                LiveLink = new Relay("127.0.0.2", port, livePort);
                var dns = new DnsServer();
                // Port 0 lets the server pick a free port, read back through dns.Port below.
                dns.Start(0, zone);
                // Subscribing before Init lets machines reported while Init connects land in this
                // list.
                vsnconfig.config.machinelist.Subscribe(this);
                // Init reads both settings at once; the shared ones come back right after.
                string dnsServers = ConfigurationManager.AppSettings["DnsServers"];
                SetAppSetting("DnsServers", "127.0.0.1:" + dns.Port);
                SetAppSetting("ManagementServicePort", port.ToString());
                try
                    {
                    lock (cynotor.ng.synchronization)
                        {
                        vsnconfig.config.Init();
                        // DNS has not located the servers yet.
                        object session;
                        // Started immediately after Init, before the names are resolved; the
                        // refusal is asserted by Get_ToAServerNotLocatedYet_IsRefused.
                        StartedBeforeLocated = vsnconfig.config.get.Start("Live 2", @"\Tooling\Machines\", new Reply(), null, out session);
                        }
                    }
                finally
                    {
                    // Restored in finally, so a failing Init still leaves the settings as other
                    // test classes expect; a saved null removes the key again.
                    SetAppSetting("DnsServers", dnsServers);
                    SetAppSetting("ManagementServicePort", null);
                    }
                // The three machines come from both files, so both masters had to be located and
                // connected; WaitFor gives up after about 30 seconds.
                Assert.True(WaitFor(() => Has("alpha", "Test 2") && Has("beta", "Test 2") && Has("gamma", "Live 2")), "machine lists of both servers");
                dns.Dispose();
                }

            private static void SetAppSetting(string key, string value)
                {
                // Only the copy of the .config that Mono's ConfigurationManager holds is changed: the file in bin is
                // shared by every test class and by later runs (the build does not copy App.config over a newer one).
                Assert.NotNull(ConfigurationManager.AppSettings);
                // AppSettings is read first so the manager has loaded its configuration before its
                // private configSystem and cfg fields are read; if either field is missing,
                // GetField returns null and the next call throws, failing the fixture.
                object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                var config = (Configuration)system.GetType().GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(system);
                // Removed first because Add on an existing key appends the new value to the old
                // one with a comma instead of replacing it; a null value leaves the key absent.
                config.AppSettings.Settings.Remove(key);
                if (value != null)
                    config.AppSettings.Settings.Add(key, value);
                }

            public bool Has(string name, string server)
                {
                // Added is locked on both sides because the test thread polls it while machines
                // are being reported.
                lock (Added)
                    return Added.Any(m => m.Name == name && m.ManagementService == server);
                }

            /// <summary>
            /// Implemented explicitly because the class also has a field named Added, which a
            /// public method of that name would clash with.
            /// </summary>
            void IMachineList.Added(Machine machine)
                {
                lock (Added)
                    Added.Add(machine);
                }
            }

        /// <summary>
        /// Passes TCP connections from address:port to 127.0.0.1:target; Drop closes the open ones, Dispose also stops listening.
        /// </summary>
        public sealed class Relay : IDisposable
            {
            private readonly TcpListener listener;
            /// <summary>
            /// Both ends of every open connection, so Drop can close all of them.
            /// </summary>
            private readonly List<Socket> sockets = new List<Socket>();

            public Relay(string address, int port, int target)
                {
                listener = new TcpListener(IPAddress.Parse(address), port);
                listener.Start();
                // The accept loop ends when AcceptSocket throws, as after listener.Stop in
                // Dispose, or when connecting to the target fails; the catch swallows either.
                new Thread(() =>
                    {
                    try
                        {
                        while (true)
                            {
                            Socket a = listener.AcceptSocket();
                            var b = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            b.Connect(IPAddress.Loopback, target);
                            lock (sockets)
                                sockets.AddRange(new[] { a, b });
                            // One pump per direction; each closes its destination when its source
                            // ends, so closing either end tears down the whole connection: Drop
                            // closes a, the a-to-b pump fails and closes b, and the b-to-a pump
                            // then fails on b and closes a.
                            Pump(a, b);
                            Pump(b, a);
                            }
                        }
                    catch (Exception) { }
                    }) { IsBackground = true }.Start();
                }

            private static void Pump(Socket from, Socket to)
                {
                new Thread(() =>
                    {
                    var buffer = new byte[8192];
                    int n;
                    try
                        {
                        // Receive returns 0 when the peer shuts down in order and throws on a
                        // reset or a closed socket; both end the copy.
                        while ((n = from.Receive(buffer)) > 0)
                            to.Send(buffer, n, SocketFlags.None);
                        }
                    catch (Exception) { }
                    to.Close();
                    }) { IsBackground = true }.Start();
                }

            /// <summary>
            /// The listener keeps running, so the client can reconnect; connections made after
            /// Clear are recorded afresh.
            /// </summary>
            public void Drop()
                {
                lock (sockets)
                    {
                    foreach (Socket socket in sockets)
                        socket.Close();
                    sockets.Clear();
                    }
                }

            public void Dispose()
                {
                // Stopping first ends the accept loop, so no new connection slips in while the
                // open ones are closed.
                listener.Stop();
                Drop();
                }
            }

        /// <summary>
        /// Polls up to 300 times at 100 ms, about 30 seconds, then returns one last check; a
        /// condition true at once costs two calls and no sleep.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition)
            {
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
            }

        /// <summary>
        /// The caller's side of get, set and getApplicationLanguage.
        /// </summary>
        private class Reply : Cynotor.Config.Get.IGet, Cynotor.Config.Set.ISet, Cynotor.Config.Session.ApplicationLanguage.IGet
            {
            /// <summary>
            /// A manual-reset event stays set, so Wait returns even when the callback fired before
            /// Wait was called.
            /// </summary>
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public object ClientReference;
            public NodeList Nodes;
            public string[] RootKey;
            public string Failure;
            public ManagementServiceMessage.EApplicationLanguage Language;

            void Cynotor.Config.Get.IGet.Success(object SystemReference, object ClientReference, NodeList Nodes, string[] RootKey)
                {
                this.ClientReference = ClientReference;
                this.Nodes = Nodes;
                this.RootKey = RootKey;
                Done.Set();
                }

            void Cynotor.Config.Set.ISet.Success(object SystemReference, object ClientReference)
                {
                this.ClientReference = ClientReference;
                Done.Set();
                }

            void Cynotor.Config.Session.ApplicationLanguage.IGet.Success(object SystemReference, object ClientReference, ManagementServiceMessage.EApplicationLanguage Language)
                {
                this.Language = Language;
                Done.Set();
                }

            /// <summary>
            /// Failure stays null on success, which the tests check with Assert.Null.
            /// </summary>
            public void Failed(object SystemReference, object ClientReference, string Description)
                {
                Failure = Description;
                Done.Set();
                }

            public Reply Wait()
                {
                // Fails the test after 15 seconds instead of hanging when no callback comes.
                Assert.True(Done.WaitOne(15000), "answer");
                return this;
                }
            }

        /// <summary>
        /// Start's result is asserted, so a request that isn't taken fails here rather than timing
        /// out in Wait; "get" comes back as ClientReference.
        /// </summary>
        private static Reply Get(string server, string key)
            {
            var reply = new Reply();
            object session;
            lock (cynotor.ng.synchronization)
                Assert.True(vsnconfig.config.get.Start(server, key, reply, "get", out session));
            return reply.Wait();
            }

        private static Reply Set(List<CommitAction> inserts, List<CommitAction> deletes)
            {
            var reply = new Reply();
            object session;
            lock (cynotor.ng.synchronization)
                Assert.True(vsnconfig.config.set.Start("Test 2", inserts, deletes, reply, "set", out session));
            return reply.Wait();
            }

        [Fact]
        public void Get_HandsTheLevelUnderTheKeyToTheCaller()
            {
            Reply reply = Get("Test 2", @"\Applications\Zennetra\");
            Assert.Null(reply.Failure);
            Assert.Equal("get", reply.ClientReference);
            // The key split at each backslash: the leading and trailing backslashes give the empty
            // first and last entries.
            Assert.Equal(new[] { "", "Applications", "Zennetra", "" }, reply.RootKey);
            // The expected order is not the file's: language is written before the System subtree,
            // while S precedes l in ordinal comparison.
            Assert.Equal(new[] { "System", "language" }, reply.Nodes.Select(n => n.Key));
            Assert.Equal("C#", reply.Nodes[1].Value);
            // System, Storage and Trace each have one child, so Single walks down to Trace's
            // values; 1 stays an integer and file a string.
            NodeList trace = reply.Nodes[0].SubNodes.Single().SubNodes.Single().SubNodes;
            Assert.Equal(new object[] { 1, "file" }, trace.Select(n => n.Value));
            }

        [Fact]
        public void Set_CommitOfInsertsAndDeletes_ChangesTheStoredTree()
            {
            // Lower case while the file writes the section in mixed case, so the test passes only
            // if paths match without regard to case.
            const string brokers = @"\applications\kafka\system\brokers";
            // Host, already present, is inserted with b; Port is deleted; Retries is new.
            Reply reply = Set(
                new List<CommitAction>
                    {
                    new CommitAction { Path = brokers, Name = "Host", Type = "String", Value = "b" },
                    new CommitAction { Path = brokers, Name = "Retries", Type = "Integer", Value = 3 },
                    },
                new List<CommitAction> { new CommitAction { Path = brokers, Name = "Port", Type = "Integer", Value = 9092 } });
            Assert.Null(reply.Failure);
            // Reads the raw file, so the commit must have been written to disk, not only kept in
            // memory.
            Assert.Contains("Retries = 3", File.ReadAllText(setup.TestFile));
            Reply again = Get("Test 2", @"\Applications\Kafka\System\Brokers");
            Assert.Equal(new[] { "Host=b", "Retries=3" }, again.Nodes.Select(n => n.Key + "=" + n.Value));
            }

        /// <summary>
        /// The list is asked for on each connection-up, so the added machine shows once the link comes back, and the
        /// machines listed before are not listed again.
        /// </summary>
        [Fact]
        public void MachineList_SubscribeGetsEveryMachine_AndOneAddedBySetIsReportedAdded()
            {
            Assert.True(setup.Has("alpha", "Test 2") && setup.Has("beta", "Test 2") && setup.Has("gamma", "Live 2"));
            Assert.Null(Set(new List<CommitAction> { new CommitAction { Path = @"\tooling\machines\delta", Name = "Address", Type = "String", Value = "10.0.0.4" } },
                new List<CommitAction>()).Failure);
            // The relay keeps listening, so the client reconnects and asks for the list again.
            setup.TestLink.Drop();
            Assert.True(WaitFor(() => setup.Has("delta", "Test 2")));
            // Locked because reports may still arrive on another thread.
            lock (setup.Added)
                Assert.Single(setup.Added, m => m.Name == "alpha" && m.ManagementService == "Test 2");
            }

        /// <summary>
        /// NodeExists, as 007 asks it of the stored tree, descends through keys only: a value of the same name is no key.
        /// </summary>
        [Fact]
        public void NodeExists_DescendsThroughKeysOnly()
            {
            NodeList nodes = Get("Test 2", @"\Applications\Zennetra\").Nodes;
            // The path ends with the value name Enable, matched with its value 1 and type Integer.
            Assert.True(nodes.NodeExists("Enable", 1, new List<string> { "System", "Storage", "Trace", "Enable" }, Node.ActionType.Integer));
            // language is a value at this level, so the descent stops there even though a System
            // key exists.
            Assert.False(nodes.NodeExists("System", null, new List<string> { "language", "System" }, 0));
            }

        [Fact]
        public void Get_ToAServerNotLocatedYet_IsRefused()
            {
            Assert.False(setup.StartedBeforeLocated);
            }

        [Fact]
        public void GetApplicationLanguage_AnswersForAConfiguredApplication()
            {
            var reply = new Reply();
            object session;
            lock (cynotor.ng.synchronization)
                Assert.True(vsnconfig.config.getApplicationLanguage.Start("Test 2", "Velocity", reply, null, out session));
            Assert.Null(reply.Wait().Failure);
            // The file gives Velocity "C++", which comes back as eCplusplus.
            Assert.Equal(ManagementServiceMessage.EApplicationLanguage.eCplusplus, reply.Language);
            }

        [Fact]
        public void UnknownKeyAndAServerGoingDown_ReachTheErrorCallback()
            {
            // The failure text names the key exactly as it was asked for.
            Assert.Equal(@"Key not found: \No\Such\Key", Get("Test 2", @"\No\Such\Key").Failure);

            var reply = new Reply();
            object session;
            lock (cynotor.ng.synchronization)
                {
                Assert.True(vsnconfig.config.get.Start("Live 2", @"\Tooling\Machines\", reply, null, out session));
                // Disposing stops the listener and closes the open connection while the request is
                // outstanding; Live 2 stays unreachable for the rest of the run.
                setup.LiveLink.Dispose();
                }
            Assert.NotNull(reply.Wait().Failure);
            }
        }
    }
