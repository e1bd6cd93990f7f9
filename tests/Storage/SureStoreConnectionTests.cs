using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.SureStore.Client;
using Cynotor.Ng.Connections.SureStore.Client.Writer;
using Cynotor.Ng.Storage.SureStore.Reader;
using Cynotor.Stubs.LsrStandIn;
using Xunit;

namespace Cynotor.Tests.Storage
    {
    /// <summary>
    /// cynotor.ng.connections.surestore: a client writes a record over a configured TCP link on 127.0.0.1
    /// to a SureStore server in the same process, which stores it; the server's reader then hands it out.
    /// The link and the listener are handed in as the "connections\tcp\links" / "connections\tcp\server"
    /// entries would deliver them.
    /// </summary>
    public class SureStoreConnectionTests : IClient, IWriter, IReader<StoredMessage>, Cynotor.Ng.Connections.SureStore.Server.IServer<StoredMessage, StoredMessage>
        {
        /// <summary>
        /// Set by IClient_Up; a manual-reset event, so once the client is up every later wait
        /// passes at once.
        /// </summary>
        readonly ManualResetEventSlim up = new ManualResetEventSlim();
        /// <summary>
        /// Auto-reset, so each WaitOne consumes exactly one writer callback; this lets a test wait
        /// for two writes in turn, or check that no result has arrived yet and then that one does.
        /// </summary>
        readonly AutoResetEvent written = new AutoResetEvent(false);
        readonly ManualResetEventSlim read = new ManualResetEventSlim();
        /// <summary>
        /// result holds the text of the last writer callback; received holds the last record read,
        /// as "text/number".
        /// </summary>
        string result, received;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test.
        /// </summary>
        public SureStoreConnectionTests()
            {
            MsMQ.Queues.Use();
            Framework.Start();
            }

        public void IClient_Up(object systemReferenceClient, object clientReference, string name) { up.Set(); }
        public void IClient_Down(object systemReferenceClient, object clientReference, string name) { }
        /// <summary>
        /// Each writer callback stores result before Set, so a waiter that returns from WaitOne
        /// sees the matching text, for example "preprocessing negative".
        /// </summary>
        public void IWriter_Ok(object systemReferenceWriter, object clientReference, byte[] endpointMessage) { result = "ok"; written.Set(); }
        public void IWriter_ServerPreProcessingError(object systemReferenceWriter, object clientReference, string error) { result = "preprocessing " + error; written.Set(); }
        public void IWriter_Error(object systemReferenceWriter, object clientReference, string error) { result = "error " + error; written.Set(); }

        public void IReader_Data(object systemReferenceReader, object clientReference, Data<StoredMessage> data)
            {
            // For example, a record written as Order("remote", 9) gives "remote/9".
            received = data.Message.ieOrder.Text.Value + "/" + data.Message.ieOrder.Number.Value;
            // The record is committed through its Data object before read is signalled.
            data.Commit();
            read.Set();
            }

        /// <summary>Refuses negative numbers; stores the others with the text in capitals.</summary>
        public bool IServer_PreProcess(StoredMessage received, out StoredMessage toStore, out string error, out byte[] endpointMessage)
            {
            // Out parameters must be assigned on every path, including the refusal.
            toStore = null;
            error = null;
            endpointMessage = null;
            // Number -1 returns false with error "negative"; the writer then reports it through
            // IWriter_ServerPreProcessingError as "preprocessing negative".
            if (received.ieOrder.Number.Value < 0)
                {
                error = "negative";
                return false;
                }
            // The stored record replaces the received one, so ("kept", 2) is stored as ("KEPT", 2)
            // and later read as "KEPT/2".
            toStore = Order(received.ieOrder.Text.Value.ToUpper(), received.ieOrder.Number.Value);
            return true;
            }

        /// <summary>
        /// Builds a record whose ieOrder part is marked Present and carries the given text and
        /// number.
        /// </summary>
        static StoredMessage Order(string text, int number)
            {
            var order = new StoredMessage();
            order.ieOrder.Present = true;
            order.ieOrder.Text = text;
            order.ieOrder.Number = number;
            return order;
            }

        /// <summary>
        /// Starts one write under the framework lock and waits up to 10 s for its callback; the
        /// writer handle is not kept.
        /// </summary>
        string Write(object client, StoredMessage order)
            {
            object writer;
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.surestore.client.writer.Start(client, this, null, out writer, order);
            Assert.True(written.WaitOne(10000), "no write result");
            return result;
            }

        static void Deliver(string key, string type, Dictionary<string, object> values)
            {
            // throwOnError is true, so a type name that does not exist throws here instead of
            // yielding null.
            Type t = typeof(cynotor).Assembly.GetType("Cynotor.Ng.Connections.Configured.Private." + type, true);
            // The second argument lets Activator use a non-public constructor.
            object binding = Activator.CreateInstance(t, true);
            foreach (var value in values)
                t.GetProperty(value.Key).SetValue(binding, value.Value);
            lock (cynotor.ng.synchronization)
                typeof(ISubScribe<>).MakeGenericType(t).GetMethod("ISubScribe_New").Invoke(cynotor.ng.connections.configured, new object[] { null, null, EConfigLocation.MACHINE_SYSTEM, key, binding });
            }

        /// <summary>A listener "Store&lt;id&gt;" and a link "Link&lt;id&gt;" to it on a free port of 127.0.0.1.</summary>
        internal static string Link()
            {
            // Six hex characters of a GUID keep the names of each call apart, so several tests'
            // listeners and links do not collide.
            string id = Guid.NewGuid().ToString("N").Substring(0, 6);
            int port = Connections.Peer.FreePort();
            // Registration keys "s"+id and "c"+id differ, while both bindings use the same port,
            // so the link "Link"+id reaches the listener "Store"+id.
            Deliver("connections\\tcp\\server", "ServerBinding", new Dictionary<string, object> {
                { "RegistrationKey", "s" + id }, { "Name", "Store" + id }, { "Port", port }, { "EndpointAddress", "127.0.0.1" },
                { "DataProtocol", DataProtocol.Cynotor }, { "sslServerCertificateName", "" }, { "allowedClientCertificates", "" } });
            Deliver("connections\\tcp\\links", "ClientBinding", new Dictionary<string, object> {
                { "RegistrationKey", "c" + id }, { "Name", "Link" + id }, { "EndpointAddress", "127.0.0.1" }, { "Port", port },
                { "DataProtocol", DataProtocol.Cynotor }, { "sslClientCertificate", "" } });
            return id;
            }

        /// <summary>
        /// Returns after the first IReader_Data or fails after 10 s; callers ignore the returned
        /// reader.
        /// </summary>
        object Read(object server)
            {
            object reader;
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.surestore.server.reader.Start<StoredMessage>(server, this, null, out reader);
            Assert.True(read.Wait(10000), "not read");
            return reader;
            }

        /// <summary>
        /// Both cancels run under one lock, the client before the server.
        /// </summary>
        void Cancel(object client, object server)
            {
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.connections.surestore.client.Cancel(client);
                cynotor.ng.connections.surestore.server.Cancel(server);
                }
            }

        [Fact]
        public void ClientWriteIsStoredByServerAndRead()
            {
            string id = Link();
            var surestore = cynotor.ng.connections.surestore;
            object server, client;
            lock (cynotor.ng.synchronization)
                {
                // No IServer is passed, so records are stored as sent and the text stays lower
                // case.
                surestore.server.Start<StoredMessage>("Store" + id, out server);
                surestore.client.Start(this, null, out client, "Link" + id, 1);
                }
            // Writes are made only after the client is up; WriteWithoutConnectedServerFails shows
            // what a write gets otherwise.
            Assert.True(up.Wait(10000), "client not up");

            Assert.Equal("ok", Write(client, Order("remote", 9)));
            Read(server);
            Assert.Equal("remote/9", received);
            Cancel(client, server);
            }

        [Fact]
        public void ServerPreProcessingRefusesOrReplacesTheRecord()
            {
            string id = Link();
            var surestore = cynotor.ng.connections.surestore;
            object server, client;
            lock (cynotor.ng.synchronization)
                {
                // Passing this as the IServer makes IServer_PreProcess run on every received
                // record.
                surestore.server.Start<StoredMessage, StoredMessage>(this, "Store" + id, out server);
                surestore.client.Start(this, null, out client, "Link" + id, 1);
                }
            Assert.True(up.Wait(10000), "client not up");

            // The refused write must come first: each Write consumes its own signal on written,
            // and only the kept record is stored.
            Assert.Equal("preprocessing negative", Write(client, Order("refused", -1)));
            Assert.Equal("ok", Write(client, Order("kept", 2)));
            Read(server);
            // Preprocessing capitalised the text.
            Assert.Equal("KEPT/2", received);
            Cancel(client, server);
            }

        /// <summary>
        /// Two servers: the store answers and then goes away while a plain TCP peer has not answered;
        /// the write completes only when the peer's link ends too.
        /// </summary>
        [Fact]
        public void ServerThatAnsweredAndLeftIsNotCountedTwice()
            {
            string id = Link();
            // A plain TCP peer listens on a second free port.
            var peer = new Connections.Peer();
            int port = Connections.Peer.FreePort();
            var surestore = cynotor.ng.connections.surestore;
            object server, client, peerServer, writer;
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.server.Start(peer, null, out peerServer, "127.0.0.1", port, DataProtocol.Cynotor, "Peer" + id);
            // A second binding with the same link name "Link"+id but key "p"+id, so the link has
            // two endpoints: the store and the peer.
            Deliver("connections\\tcp\\links", "ClientBinding", new Dictionary<string, object> {
                { "RegistrationKey", "p" + id }, { "Name", "Link" + id }, { "EndpointAddress", "127.0.0.1" }, { "Port", port },
                { "DataProtocol", DataProtocol.Cynotor }, { "sslClientCertificate", "" } });
            lock (cynotor.ng.synchronization)
                {
                surestore.server.Start<StoredMessage, StoredMessage>(this, "Store" + id, out server);
                // The count passed here is 2, one for each endpoint of the link.
                surestore.client.Start(this, null, out client, "Link" + id, 2);
                }
            Assert.True(up.Wait(10000), "client not up");

            // Started directly instead of through Write, because the test must observe that the
            // write has not completed yet.
            lock (cynotor.ng.synchronization)
                surestore.client.writer.Start(client, this, null, out writer, Order("refused", -1));
            // Waits until the peer reports it has received the write.
            peer.WaitFor("server data:");
            // TotalResultCount is read by reflection and polled up to 100 times at 100 ms (10 s)
            // until the store's answer is counted.
            var answers = writer.GetType().GetProperty("TotalResultCount");
            for (int i = 0; i < 100 && (int)answers.GetValue(writer) == 0; i++)
                Thread.Sleep(100);
            // The store leaves after answering.
            lock (cynotor.ng.synchronization)
                surestore.server.Cancel(server);
            // With the peer still silent, no writer callback may arrive within 2 s.
            Assert.False(written.WaitOne(2000), "completed while the peer had not answered");

            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.connection.Stop(peer.ServerConnection);
            Assert.True(written.WaitOne(10000), "no write result");
            // The completed write reports the store's refusal of the -1 record.
            Assert.Equal("preprocessing negative", result);
            lock (cynotor.ng.synchronization)
                {
                surestore.client.Cancel(client);
                cynotor.ng.connections.tcp.server.Cancel(ref peerServer, true);
                }
            }

        /// <summary>
        /// A framework of its own (the test process's runs without the LSR) whose client loses its
        /// only server: the alarm that too few servers are connected reaches the LSR stand-in.
        /// </summary>
        [Fact]
        public void ClientDownAlarmReachesTheStatusReporter()
            {
            // A GUID in the file name keeps each run's LSR output apart.
            string file = Path.Combine(Path.GetTempPath(), "surestore-lsr-" + Guid.NewGuid().ToString("N") + ".txt");
            var lsr = new Lsr(file);
            lsr.Start(10311);
            // A second AppDomain with the current setup holds its own static framework state.
            AppDomain domain = AppDomain.CreateDomain("SureStoreAlarm", null, AppDomain.CurrentDomain.SetupInformation);
            try
                {
                // SureStoreAlarmProcess derives from MarshalByRefObject, so this is a proxy and
                // its calls run in the other domain.
                var process = (SureStoreAlarmProcess)domain.CreateInstanceAndUnwrap(typeof(SureStoreAlarmProcess).Assembly.FullName, typeof(SureStoreAlarmProcess).FullName);
                string link = process.LoseTheServer(10311);
                // The link name is "Link" plus hex digits, so it needs no regex escaping.
                string alarm = " eError eErrorSureStoreClient .*Value=" + link + ", Key=True, Name=eFieldErrorDescription, Value=Expecting at least:1 surestore servers to be connected";
                // Polls up to 10 s until the file exists and holds the alarm.
                for (int i = 0; i < 100 && !(File.Exists(file) && Regex.IsMatch(File.ReadAllText(file), alarm)); i++)
                    Thread.Sleep(100);
                Assert.Matches(alarm, File.ReadAllText(file));
                process.Exit();
                }
            finally
                {
                lsr.Cancel();
                }
            }

        [Fact]
        public void WriteWithoutConnectedServerFails()
            {
            object client;
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.surestore.client.Start(this, null, out client, "Nowhere" + Guid.NewGuid().ToString("N"), 1);
            Assert.Equal("error Write failed because no connected servers", Write(client, Order("lost", 1)));
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.surestore.client.Cancel(client);
            }
        }

    /// <summary>
    /// Runs inside the second AppDomain as a client of its own framework; only IClient_Up is acted
    /// on.
    /// </summary>
    public class SureStoreAlarmProcess : MarshalByRefObject, IClient
        {
        readonly ManualResetEventSlim up = new ManualResetEventSlim();

        public void IClient_Up(object systemReferenceClient, object clientReference, string name) { up.Set(); }
        public void IClient_Down(object systemReferenceClient, object clientReference, string name) { }

        /// <summary>Starts the framework towards the LSR on lsrPort, a server and a client up on it, then ends the server.</summary>
        public string LoseTheServer(int lsrPort)
            {
            MsMQ.Queues.Use();
            cynotor.InitParameters.ConnectToManagementService = false;
            cynotor.InitParameters.RegisterWithVersionServer = false;
            cynotor.InitParameters.AllowDuplicateInstancesToStart = true;
            cynotor.InitParameters.RemoteLSRPort = lsrPort;
            Assert.True(cynotor.InitCynotorFramework("CynotorSureStoreAlarm", "0", 1, 0, 0));
            // Called in this domain, so the bindings go to this domain's framework.
            string id = SureStoreConnectionTests.Link();
            object server, client;
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.connections.surestore.server.Start<StoredMessage>("Store" + id, out server);
                // The count 1 matches the alarm text "Expecting at least:1 surestore servers to be
                // connected".
                cynotor.ng.connections.surestore.client.Start(this, null, out client, "Link" + id, 1);
                }
            Assert.True(up.Wait(10000), "client not up");
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.surestore.server.Cancel(server);
            // The returned link name is matched in the alarm's Value field.
            return "Link" + id;
            }

        /// <summary>
        /// Ends the framework in this domain once the alarm has been seen.
        /// </summary>
        public void Exit() { cynotor.ExitCynotorFramework(); }
        }
    }
