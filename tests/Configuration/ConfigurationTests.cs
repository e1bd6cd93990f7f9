/*
 * Runs a second Cynotor framework in its own AppDomain against a management agent, master and DNS
 * server hosted by the test process, and checks that framework's configuration reads, V2
 * subscriptions, writes and transactions, V1 bind sets and trace switches. The fixture writes one
 * temporary configuration file that both the agent and the master load. It points the child
 * domain's app settings at the DNS server and the master port. ConfiguredProcess is reached across
 * the domain boundary by remoting. Its callbacks add "event key name size" lines to a locked list,
 * which the fixture's WaitFor polls. The class fixture is shared by every test, so a write made in
 * one test stays in the store for the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cynotor.Ng.Configuration;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.LogTrace;
using Cynotor.Stubs.DnsServer;
using Cynotor.Stubs.ManagementService;
using Xunit;

namespace Cynotor.Tests
    {
    /// <summary>
    /// V2 binding where each child key of a subscribed key becomes one object. Because "name" has
    /// no default, the fixture's items\three (size only) does not appear in Subscribe's result.
    /// </summary>
    public class ItemBinding
        {
        [ConfigNameValue("name")]
        public string Name { get; set; }
        /// <summary>
        /// The default is what Subscribe reports for items\two, which has no size line, giving
        /// "second 1".
        /// </summary>
        [ConfigNameValue("size", DefaultValue = "1")]
        public int Size { get; set; }
        }

    /// <summary>A tree binding: one object per child key, with a list of its "nodes" children.</summary>
    public class ClusterBinding
        {
        [ConfigNameValue("name")]
        public string Name { get; set; }
        /// <summary>
        /// Filled from the child keys under "nodes". For clusters\a these are n1 and n2, read back
        /// as "a h1,h2". The tree callbacks record this list's Count as their size.
        /// </summary>
        [ConfigTreeNodes("nodes")]
        public List<ItemBinding> Nodes { get; set; }
        }

    /// <summary>A configuration V1 bind set: a value of either kind, a mandatory string and a dword with a default.</summary>
    public class ItemBindingV1 : ConfigBinding
        {
        public ValueBind Kind = new ValueBind();
        public StringBind Name = new StringBind();
        public DwordBind Size = new DwordBind();
        public ItemBindingV1()
            {
            // The first argument marks mandatory: "kind" may be absent, while "name" (next line)
            // must be present.
            SetValueBinding(false, Kind, "kind");
            SetValueBinding(true, Name, "name");
            // Default of 1, which is why the v1 key, having no size line, arrives as "v1initial
            // cfgtest\v1 old 1".
            SetValueBinding(Size, "size", 1);
            }
        }

    /// <summary>
    /// A second framework, started with ConnectToManagementService on, in an AppDomain of its own
    /// (the test process's framework runs with the servers off). It records what its subscriptions
    /// are told, as "event key name size" lines.
    /// </summary>
    public class ConfiguredProcess : MarshalByRefObject, ISubScribe<ItemBinding>, ISubScribe<ClusterBinding>, IConfigBindSet, IConfiguration
        {
        /// <summary>
        /// Appended from framework callback threads and read through Events from the test domain,
        /// so every access takes the list's lock.
        /// </summary>
        private readonly List<string> _events = new List<string>();
        /// <summary>
        /// Only the items subscription from Subscribe is kept here, for Unsubscribe to cancel by
        /// ref.
        /// </summary>
        private object _subscription;
        /// <summary>
        /// Reset by Write before each write is started and set by IConfiguration_Success or
        /// IConfiguration_Failed; one outstanding write at a time.
        /// </summary>
        private readonly ManualResetEvent _written = new ManualResetEvent(false);
        /// <summary>
        /// Written before _written.Set in both callbacks, so a WaitOne that returns true sees this
        /// write's outcome.
        /// </summary>
        private string _outcome;

        /// <summary>
        /// The InitParameters are set before the init call. Only the management-service connection
        /// is switched on. The return value becomes the fixture's Started.
        /// </summary>
        public bool Start()
            {
            cynotor.InitParameters.ConnectToLSR = false;
            cynotor.InitParameters.ConnectToManagementService = true;
            cynotor.InitParameters.RegisterWithVersionServer = false;
            cynotor.InitParameters.OnlyStartWhenRequiredVersion = false;
            cynotor.InitParameters.AllowDuplicateInstancesToStart = true;
            // The name "CynotorConfigTests" and instance "0" lowercase into the fixture's Machine
            // path, so the configuration file's sections land under this process's MACHINE_SYSTEM
            // keys.
            return cynotor.InitCynotorFramework("CynotorConfigTests", "0", 1, 0, 0);
            }

        public void Exit() { cynotor.ExitCynotorFramework(); }

        /// <summary>
        /// Hands back a copy taken under the lock, so a poll from the other domain never sees the
        /// list mid-append.
        /// </summary>
        public string[] Events { get { lock (_events) return _events.ToArray(); } }

        /// <summary>
        /// Reads relative to MACHINE_SYSTEM and returns "none" when the value is absent; the
        /// cancelled-set test relies on that.
        /// </summary>
        public string GetString(string key, string name) { return cynotor.ng.configurationV2.get.String(Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, key, name, "none"); }

        /// <summary>
        /// Evaluated inside this domain, so it reflects the trace settings this framework took from
        /// configuration.
        /// </summary>
        public bool TraceEnabled(ApplicationPart part, Activity activity) { return Trace.Enabled(part, activity); }

        /// <summary>Subscribes V2 and returns the bindings Start hands back at once.</summary>
        public string[] Subscribe(string key)
            {
            IEnumerable<ItemBinding> items;
            cynotor.ng.configurationV2.subscribe.Start<ItemBinding>(this, null, out _subscription, out items, Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, key);
            return items.Select(i => i.Name + " " + i.Size).ToArray();
            }

        /// <summary>
        /// Same as Subscribe but for tree bindings, each formatted as "name node,node"; the
        /// subscription handle is kept only in a local.
        /// </summary>
        public string[] SubscribeTree(string key)
            {
            object subscription;
            IEnumerable<ClusterBinding> clusters;
            cynotor.ng.configurationV2.subscribe.Start<ClusterBinding>(this, null, out subscription, out clusters, Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, key);
            return clusters.Select(c => c.Name + " " + string.Join(",", c.Nodes.Select(n => n.Name))).ToArray();
            }

        public void Unsubscribe() { cynotor.ng.configurationV2.subscribe.Cancel(ref _subscription); }

        /// <summary>Runs a V2 write to the master and returns its outcome: "ok" or the failure.</summary>
        private string Write(Action start)
            {
            _written.Reset();
            lock (cynotor.ng.synchronization)
                start();
            return _written.WaitOne(20000) ? _outcome : "no answer";
            }

        /// <summary>
        /// A boxed int selects the DWORD overload. Any other value is cast to string, which throws
        /// inside the lambda for non-strings. encrypt is passed only on the string path.
        /// </summary>
        public string Set(string key, string name, object value, bool encrypt = false)
            {
            object s;
            return Write(() =>
                {
                if (value is int)
                    cynotor.ng.configurationV2.set.Start(this, null, out s, Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, key, name, (int)value);
                else
                    cynotor.ng.configurationV2.set.Start(this, null, out s, Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, key, name, (string)value, encrypt);
                });
            }

        public string Remove(string key, string name)
            {
            object s;
            return Write(() => cynotor.ng.configurationV2.remove.Start(this, null, out s, Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, key, name));
            }

        /// <summary>
        /// A set cancelled at once, before the master's address is found, and a set started with no
        /// interface, as MQSender's are.
        /// </summary>
        public void SetCancelledAndUnwatched(string cancelledKey, string unwatchedKey, string name, string value)
            {
            object s;
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.configurationV2.set.Start(this, null, out s, Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, cancelledKey, name, value);
                cynotor.ng.configurationV2.set.Cancel(s);
                cynotor.ng.configurationV2.set.Start(null, null, out s, Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, unwatchedKey, name, value);
                }
            }

        /// <summary>A store and a remove in one transaction.</summary>
        public string Commit(string key, string name, int value, string removeKey, string removeName)
            {
            object t;
            var transaction = cynotor.ng.configurationV2.set.transaction;
            return Write(() =>
                {
                transaction.Start(this, null, out t);
                transaction.Store(t, Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, key, name, value);
                transaction.Remove(t, Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, removeKey, removeName);
                transaction.Commit(t);
                });
            }

        /// <summary>
        /// The outcome is written before the event is set; the reverse order could let Write return
        /// the previous write's outcome.
        /// </summary>
        void IConfiguration.IConfiguration_Success(object s, object c) { _outcome = "ok"; _written.Set(); }
        void IConfiguration.IConfiguration_Failed(object s, object c, string description) { _outcome = description; _written.Set(); }

#pragma warning disable 618
        /// <summary>
        /// Warning 618 (obsolete member) is silenced around the V1 calls. V1 registers under
        /// SYSTEM_MACHINES with this object as the bind set, and Construct supplies the binding
        /// type.
        /// </summary>
        public void RegisterV1(string key) { cynotor.ng.configuration.Register(Cynotor.Ng.Configuration.EConfigLocation.SYSTEM_MACHINES, key, this); }
        public void UnregisterV1(string key) { cynotor.ng.configuration.Unregister(Cynotor.Ng.Configuration.EConfigLocation.SYSTEM_MACHINES, key, this); }
#pragma warning restore 618

        /// <summary>
        /// A null size formats as empty, so the v1traced lines end with a space after the binding
        /// text.
        /// </summary>
        private void Record(string what, string key, string name, object size) { lock (_events) _events.Add(string.Format("{0} {1} {2} {3}", what, key, name, size)); }

        /// <summary>
        /// Changed records the new binding and Deleted the removed one, so "deleted
        /// cfgtest\items\two second 1" carries the values it had before removal.
        /// </summary>
        void ISubScribe<ItemBinding>.ISubScribe_New(object s, object c, Cynotor.Ng.ConfigurationV2.EConfigLocation l, string key, ItemBinding n) { Record("new", key, n.Name, n.Size); }
        void ISubScribe<ItemBinding>.ISubScribe_Changed(object s, object c, Cynotor.Ng.ConfigurationV2.EConfigLocation l, string key, ItemBinding o, ItemBinding n) { Record("changed", key, n.Name, n.Size); }
        void ISubScribe<ItemBinding>.ISubScribe_Deleted(object s, object c, Cynotor.Ng.ConfigurationV2.EConfigLocation l, string key, ItemBinding d) { Record("deleted", key, d.Name, d.Size); }

        /// <summary>
        /// The size field of tree events is the node count. Removing n2's name leaves clusters\a
        /// with 1 node, giving "changedtree cfgtest\clusters\a a 1".
        /// </summary>
        void ISubScribe<ClusterBinding>.ISubScribe_New(object s, object c, Cynotor.Ng.ConfigurationV2.EConfigLocation l, string key, ClusterBinding n) { Record("newtree", key, n.Name, n.Nodes.Count); }
        void ISubScribe<ClusterBinding>.ISubScribe_Changed(object s, object c, Cynotor.Ng.ConfigurationV2.EConfigLocation l, string key, ClusterBinding o, ClusterBinding n) { Record("changedtree", key, n.Name, n.Nodes.Count); }
        void ISubScribe<ClusterBinding>.ISubScribe_Deleted(object s, object c, Cynotor.Ng.ConfigurationV2.EConfigLocation l, string key, ClusterBinding d) { Record("deletedtree", key, d.Name, d.Nodes.Count); }

        /// <summary>
        /// A fresh binding is returned for each registered key, for the framework to fill.
        /// </summary>
        ConfigBinding IConfigBindSet.Construct(Cynotor.Ng.Configuration.EConfigLocation l, string key) { return new ItemBindingV1(); }
        void IConfigBindSet.InitialData(Cynotor.Ng.Configuration.EConfigLocation l, string key, ConfigBinding n) { Record("v1initial", key, ((ItemBindingV1)n).Name.Value, ((ItemBindingV1)n).Size.Value); }
        /// <summary>
        /// First logs the binding's own text (n.ToString()), which the masking test inspects for
        /// "name=******", then the raw values.
        /// </summary>
        void IConfigBindSet.Changed(Cynotor.Ng.Configuration.EConfigLocation l, string key, ConfigBinding o, ConfigBinding n) { Record("v1traced", key, n.ToString(), null); Record("v1changed", key, ((ItemBindingV1)n).Name.Value, ((ItemBindingV1)n).Size.Value); }
        void IConfigBindSet.Deleted(Cynotor.Ng.Configuration.EConfigLocation l, string key, ConfigBinding d) { Record("v1deleted", key, ((ItemBindingV1)d).Name.Value, ((ItemBindingV1)d).Size.Value); }
        }

    /// <summary>
    /// The management-service stand-in (stubs/ManagementService) runs on the test process's
    /// framework; the configured framework in its own AppDomain connects to its agent on 127.0.0.1:16103
    /// and writes through its master, found through the DNS stand-in (the domain's "DnsServers" and
    /// "ManagementServicePort").
    /// </summary>
    public class ManagementServiceFixture : IDisposable
        {
        /// <summary>
        /// Must match the path derived from the name and instance in ConfiguredProcess.Start; the
        /// machine name is lowercased to match.
        /// </summary>
        public readonly string Machine = @"\machines\" + Environment.MachineName.ToLowerInvariant() + @"\cynotorconfigtests\0\system\";
        /// <summary>
        /// A new folder per fixture, holding the configuration, zone, process.config and trace
        /// directory; removed in Dispose.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "cynotor-config-" + Guid.NewGuid().ToString("N"));
        public readonly Agent Agent;
        public readonly Master Master;
        public readonly DnsServer Dns = new DnsServer();
        public readonly AppDomain Domain;
        public readonly ConfiguredProcess Process;
        public readonly bool Started;

        public ManagementServiceFixture()
            {
            Framework.Start();
            Directory.CreateDirectory(Folder);
            // Trace output goes into Folder. The fw30 activity starts enabled for the trace test
            // to switch off. items, clusters, v1, dropped and hidden seed the tests below.
            File.WriteAllLines(Path.Combine(Folder, "configuration.txt"), new[]
                {
                "[" + Machine + @"storage\trace\local]", "directory = \"" + Folder + "\"",
                "[" + Machine + @"storage\trace\activities\applicationpart\framework]", "applicationpart = 2", "enable = 1",
                "[" + Machine + @"storage\trace\activities\activity\fw30]", "activity = 30", "applicationpart = 2", "enable = 1",
                "[" + Machine + @"cfgtest\items\one]", "name = \"first\"", "size = 3",
                "[" + Machine + @"cfgtest\items\two]", "name = \"second\"",
                // No name: a binding without its mandatory value is left out.
                "[" + Machine + @"cfgtest\items\three]", "size = 4",
                "[" + Machine + @"cfgtest\clusters\a]", "name = \"a\"",
                "[" + Machine + @"cfgtest\clusters\a\nodes\n1]", "name = \"h1\"",
                "[" + Machine + @"cfgtest\clusters\a\nodes\n2]", "name = \"h2\"",
                "[" + Machine + @"cfgtest\v1]", "kind = \"a\"", "name = \"old\"",
                "[" + Machine + @"cfgtest\dropped]", "name = \"u\"",
                "[" + Machine + @"cfgtest\hidden]", "name = \"plain\"",
                });
            // The agent and the master share this one store.
            var store = new ConfigurationStore(Path.Combine(Folder, "configuration.txt"));
            Agent = new Agent(store);
            Agent.Start();
            // The master's free port is passed to the child domain as ManagementServicePort.
            int port = Connections.Peer.FreePort();
            Master = new Master(store);
            Master.Start("127.0.0.1", port);
            // Zone records for the master lookups, both answering with loopback addresses.
            File.WriteAllLines(Path.Combine(Folder, "zone.txt"), new[]
                {
                "MasterManagementServer.management.example TXT \"127.0.0.1 127.0.0.1\"",
                "TestMasterManagementServer.management.example TXT \"127.0.0.1 127.0.0.1\"",
                });
            // Dns.Port is read after Start for the child domain's DnsServers setting.
            Dns.Start(0, Path.Combine(Folder, "zone.txt"));
            // The child domain gets the current domain's setup but its own configuration file,
            // whose appSettings carry DnsServers and ManagementServicePort.
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ConfigurationFile = Path.Combine(Folder, "process.config");
            File.WriteAllText(setup.ConfigurationFile, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"DnsServers\" value=\"127.0.0.1:" + Dns.Port + "\" /><add key=\"ManagementServicePort\" value=\"" + port + "\" />" +
                "</appSettings></configuration>");
            Domain = AppDomain.CreateDomain("ConfiguredProcess", null, setup);
            // The returned object is a remoting proxy; every call on Process runs in the child
            // domain.
            Process = (ConfiguredProcess)Domain.CreateInstanceAndUnwrap(typeof(ConfiguredProcess).Assembly.FullName, typeof(ConfiguredProcess).FullName);
            // Init blocks until both configuration clients have their initial answer.
            var start = Task.Run(() => Process.Start());
            // The && short-circuits, so Result is read only after Wait succeeded and never blocks.
            // A timeout or a false Start leaves Started false, which the first test asserts.
            Started = start.Wait(TimeSpan.FromSeconds(60)) && start.Result;
            }

        /// <summary>Waits up to 20 s for an event line the configured process recorded.</summary>
        public bool WaitFor(string line)
            {
            // 200 polls of 100 ms is about 20 s. Each poll fetches a full snapshot across domains
            // and matches the line exactly.
            for (int i = 0; i < 200; i++)
                {
                if (Process.Events.Contains(line))
                    return true;
                Thread.Sleep(100);
                }
            return false;
            }

        /// <summary>
        /// Exit runs only if init succeeded. Unload and folder deletion errors are swallowed so the
        /// servers below are still cancelled and disposed.
        /// </summary>
        public void Dispose()
            {
            if (Started)
                Process.Exit();
            try { AppDomain.Unload(Domain); } catch (CannotUnloadAppDomainException) { }
            Agent.Cancel();
            Master.Cancel();
            Dns.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
            }
        }

    public class ConfigurationTests : IClassFixture<ManagementServiceFixture>
        {
        private readonly ManagementServiceFixture f;

        public ConfigurationTests(ManagementServiceFixture fixture) { f = fixture; }

        [Fact]
        public void InitReturnsWithTheInitialConfiguration()
            {
            Assert.True(f.Started);
            Assert.Equal("first", f.Process.GetString(@"cfgtest\items\one", "name"));
            }

        [Fact]
        public void SubscriberGetsValuesAndChanges()
            {
            // items\three is missing for lack of a name; one and two arrive in that order with
            // two's default size 1.
            Assert.Equal(new[] { "first 3", "second 1" }, f.Process.Subscribe(@"cfgtest\items"));
            // Removing two's mandatory name deletes that binding, reported as deleted; one's size
            // moves from 3 to 5 in the same commit.
            Assert.Equal("ok", f.Process.Commit(@"cfgtest\items\one", "size", 5, @"cfgtest\items\two", "name"));
            Assert.True(f.WaitFor(@"changed cfgtest\items\one first 5"));
            Assert.True(f.WaitFor(@"deleted cfgtest\items\two second 1"));
            f.Process.Unsubscribe();
            }

        [Fact]
        public void TreeSubscriberGetsNodesAndNewChildren()
            {
            Assert.Equal(new[] { "a h1,h2" }, f.Process.SubscribeTree(@"cfgtest\clusters"));
            // A new cluster with no "nodes" children is reported with a count of 0.
            Assert.Equal("ok", f.Process.Set(@"cfgtest\clusters\b", "name", "b"));
            Assert.True(f.WaitFor(@"newtree cfgtest\clusters\b b 0"));
            Assert.Equal("ok", f.Process.Remove(@"cfgtest\clusters\a\nodes\n2", "name"));
            Assert.True(f.WaitFor(@"changedtree cfgtest\clusters\a a 1"));
            }

        /// <summary>
        /// An insert next to the set value of either kind; a DWORD of 2^31 or more goes out and comes
        /// back as a negative int.
        /// </summary>
        [Fact]
        public void V1BindSetTakesTheValues()
            {
            f.Process.RegisterV1(@"cfgtest\v1");
            Assert.True(f.WaitFor(@"v1initial cfgtest\v1 old 1"));
            Assert.Equal("ok", f.Process.Set(@"cfgtest\v1sibling", "name", "other"));
            // unchecked turns 3000000000 into -1294967296 (3000000000 − 2^32). The DWORD bind's
            // Value is expected to record it as 3000000000 again.
            Assert.Equal("ok", f.Process.Set(@"cfgtest\v1", "size", unchecked((int)3000000000)));
            Assert.True(f.WaitFor(@"v1changed cfgtest\v1 old 3000000000"));
            // A sibling key whose name starts with the registered one is not the listener's.
            Assert.DoesNotContain(f.Process.Events, e => e.Contains(@"cfgtest\v1sibling"));
            }

        /// <summary>A value changed to a hidden one is masked in the new binding's text, which goes to the log.</summary>
        [Fact]
        public void V1ValueChangedToHiddenIsMasked()
            {
            f.Process.RegisterV1(@"cfgtest\hidden");
            Assert.True(f.WaitFor(@"v1initial cfgtest\hidden plain 1"));
            // Written with encrypt true; the binding's Value still reads "secret", but its
            // ToString text must not show it.
            Assert.Equal("ok", f.Process.Set(@"cfgtest\hidden", "name", "secret", true));
            Assert.True(f.WaitFor(@"v1changed cfgtest\hidden secret 1"));
            Assert.Contains(f.Process.Events, e => e.StartsWith(@"v1traced cfgtest\hidden ") && e.Contains("name=******"));
            Assert.DoesNotContain(f.Process.Events, e => e.StartsWith("v1traced") && e.Contains("secret"));
            }

        /// <summary>Unregister with the key given to Register, trailing backslash and all, ends the changes.</summary>
        [Fact]
        public void V1UnregisterWithTheRegisteredKeyEndsTheChanges()
            {
            // Registered with a trailing backslash; the events still report the key without it.
            f.Process.RegisterV1(@"cfgtest\dropped\");
            Assert.True(f.WaitFor(@"v1initial cfgtest\dropped u 1"));
            f.Process.UnregisterV1(@"cfgtest\dropped\");
            Assert.Equal("ok", f.Process.Set(@"cfgtest\dropped", "size", 2));
            // Absence can only be checked by waiting: the 2 s pause bounds how late a stray change
            // event could arrive and still be caught.
            Thread.Sleep(2000);
            Assert.DoesNotContain(@"v1changed cfgtest\dropped u 2", f.Process.Events);
            }

        [Fact]
        public void ACancelledSetIsNotWritten_ASetWithoutInterfaceIs()
            {
            f.Process.SetCancelledAndUnwatched(@"cfgtest\cancelled", @"cfgtest\unwatched", "name", "x");
            // The unwatched set has no callback, so up to 20 s of polling stands in for waiting on
            // one.
            for (int i = 0; i < 200 && f.Process.GetString(@"cfgtest\unwatched", "name") != "x"; i++)
                Thread.Sleep(100);
            Assert.Equal("x", f.Process.GetString(@"cfgtest\unwatched", "name"));
            // The unwatched value has landed; the extra 2 s gives the cancelled set time to have
            // shown up too before "none" is checked.
            Thread.Sleep(2000);
            Assert.Equal("none", f.Process.GetString(@"cfgtest\cancelled", "name"));
            }

        [Fact]
        public void TraceSettingsSwitchTracePartsOn()
            {
            // The fw30 section is the one this test switches off, and Trace.Enabled for Framework
            // and Vtp follows it.
            Assert.True(f.Process.TraceEnabled(ApplicationPart.Framework, Activity.Vtp));
            Assert.Equal("ok", f.Process.Set(@"storage\trace\activities\activity\fw30", "enable", 0));
            for (int i = 0; i < 200 && f.Process.TraceEnabled(ApplicationPart.Framework, Activity.Vtp); i++)
                Thread.Sleep(100);
            Assert.False(f.Process.TraceEnabled(ApplicationPart.Framework, Activity.Vtp));
            }
        }
    }
