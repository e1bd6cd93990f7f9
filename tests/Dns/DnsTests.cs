/*
 * Runs cynotor.ng.dns end to end against a local DnsServer that serves a temporary zone file on
 * port 15353. The tests cover an A lookup, a TXT lookup, an unknown name, a cancelled request, and
 * shutdown with a query still pending. Each test hands in an Answer and blocks on its event with a
 * timeout. The answer's callbacks fill it on a framework thread, and the test reads it back on its
 * own thread. The shutdown test starts a second framework in its own AppDomain, whose
 * configuration points DNS at a UDP socket that never replies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cynotor.Ng.Dns;
using Cynotor.Stubs.DnsServer;
using Xunit;

namespace Cynotor.Tests
    {
    /// <summary>
    /// A framework in an AppDomain of its own (with its own "DnsServers"), so that it can stop.
    /// </summary>
    public class DnsProcess : MarshalByRefObject, IDns
        {
        /// <summary>
        /// Initialises a framework inside this AppDomain with its outside connections switched off,
        /// then fires one host lookup. That lookup sends a query to the DnsServers address in this
        /// domain's configuration file, and the test picks it up on its silent socket.
        /// </summary>
        public void Start()
            {
            cynotor.InitParameters.ConnectToLSR = false;
            cynotor.InitParameters.ConnectToManagementService = false;
            cynotor.InitParameters.RegisterWithVersionServer = false;
            cynotor.InitParameters.AllowDuplicateInstancesToStart = true;
            // Duplicate instances are allowed here because the test process already runs a
            // framework of its own through Framework.Start.
            Assert.True(cynotor.InitCynotorFramework("CynotorDnsTests", "0", 1, 0, 0));
            DnsRequest request;
            cynotor.ng.dns.ResolveHost("versionserver.example", null, this, out request);
            }

        /// <summary>
        /// Shuts this domain's framework down; the test expects this to close the socket of the
        /// query still waiting for an answer.
        /// </summary>
        public void Exit() { cynotor.ExitCynotorFramework(); }

        /// <summary>
        /// The callbacks do nothing, because the outcome is judged only from the socket.
        /// </summary>
        void IDns.HostResolved(List<IPAddress> Addresses, object UserRef) { }
        void IDns.Results(List<string> ResultStrings, object UserRef) { }
        void IDns.Failed(object UserRef) { }
        }

    /// <summary>
    /// cynotor.ng.dns against the DNS stand-in on 127.0.0.1:15353 (App.config "DnsServers").
    /// </summary>
    public class DnsTests
        {
        private static DnsServer server;

        /// <summary>
        /// Records whichever callback a request delivers and sets Done. The fields are written on a
        /// framework thread and are only read after Done.WaitOne has returned true.
        /// </summary>
        private class Answer : IDns
            {
            public List<IPAddress> Addresses;
            public List<string> Strings;
            public bool Failed;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);

            void IDns.HostResolved(List<IPAddress> Addresses, object UserRef) { this.Addresses = Addresses; Done.Set(); }
            void IDns.Results(List<string> ResultStrings, object UserRef) { Strings = ResultStrings; Done.Set(); }
            void IDns.Failed(object UserRef) { Failed = true; Done.Set(); }
            }

        /// <summary>
        /// xUnit builds a new instance for every test, so the static server field, checked under a
        /// lock on the type, starts the DnsServer only once. The first construction writes the zone
        /// and starts the server, and every later one returns early.
        /// </summary>
        public DnsTests()
            {
            Framework.Start();
            lock (typeof(DnsTests))
                {
                if (server != null)
                    return;
                string zone = Path.GetTempFileName();
                // One A record for the host name, and one TXT record made of two quoted strings,
                // which ResolveTxt has to hand back as two separate strings.
                File.WriteAllLines(zone, new[]
                    {
                    "versionserver.example A 127.0.0.1",
                    "MasterManagementServer.management.example TXT \"10.1.2.3 10.1.2.4\" \"127.0.0.1 127.0.0.1\"",
                    });
                server = new DnsServer();
                server.Start(15353, zone);
                }
            }

        [Fact]
        public void ResolveHostGivesTheARecord()
            {
            var answer = new Answer();
            DnsRequest request;
            cynotor.ng.dns.ResolveHost("versionserver.example", null, answer, out request);
            Assert.True(answer.Done.WaitOne(10000));
            Assert.Equal(new[] { IPAddress.Loopback }, answer.Addresses);
            }

        [Fact]
        public void ResolveTxtGivesEveryStringOfTheRecord()
            {
            var answer = new Answer();
            // The query is lowercase while the zone entry is mixed-case, so this also checks that
            // the name matches regardless of case.
            cynotor.ng.dns.ResolveTxt("mastermanagementserver.management.example", null, answer);
            Assert.True(answer.Done.WaitOne(10000));
            Assert.Equal(new[] { "10.1.2.3 10.1.2.4", "127.0.0.1 127.0.0.1" }, answer.Strings);
            }

        [Fact]
        public void UnknownNameIsReportedAsFailed()
            {
            var answer = new Answer();
            DnsRequest request;
            // A name missing from the zone has to end in the Failed callback, not in an empty
            // address list.
            cynotor.ng.dns.ResolveHost("nowhere.example", null, answer, out request);
            Assert.True(answer.Done.WaitOne(10000));
            Assert.True(answer.Failed);
            }

        [Fact]
        public void CancelledRequestReportsNothing()
            {
            var answer = new Answer();
            DnsRequest request;
            // Holding cynotor.ng.synchronization keeps the framework from delivering the answer
            // between ResolveHost and Cancel, so the one-second wait below shows that no callback
            // arrives at all.
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.dns.ResolveHost("versionserver.example", null, answer, out request);
                request.Cancel();
                }
            Assert.False(answer.Done.WaitOne(1000));
            }
        
        /// <summary>
        /// A query pending at a server that receives and never answers: the stop ends it, so the socket
        /// of the last query sent is closed (a datagram to it comes back refused).
        /// </summary>
        [Fact]
        public void Exit_EndsAQueryPendingAtASilentServer()
            {
            // The silent socket binds to an ephemeral loopback port. Its endpoint becomes the
            // DnsServers setting in a temporary configuration file used only by the new AppDomain.
            using (var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
                setup.ConfigurationFile = Path.GetTempFileName();
                File.WriteAllText(setup.ConfigurationFile, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                    "<add key=\"DnsServers\" value=\"" + silent.Client.LocalEndPoint + "\" /></appSettings></configuration>");
                AppDomain domain = AppDomain.CreateDomain("DnsProcess", null, setup);
                var process = (DnsProcess)domain.CreateInstanceAndUnwrap(typeof(DnsProcess).Assembly.FullName, typeof(DnsProcess).FullName);
                process.Start();
                IPEndPoint query = null;
                silent.Client.ReceiveTimeout = 10000;
                // Blocks until the first query arrives, or throws after 10 s, and records the
                // sender's endpoint in query.
                silent.Receive(ref query);
                process.Exit();
                // The pause lets any retries already sent land. Draining them leaves query
                // pointing at the sender of the last one.
                Thread.Sleep(500);
                while (silent.Available > 0)
                    silent.Receive(ref query);
                // Connecting to that sender and sending one byte makes the OS report the ICMP
                // port-unreachable reply as ConnectionRefused on the next receive. That only
                // happens once the sender's socket is closed.
                silent.Connect(query);
                silent.Send(new byte[1], 1);
                Assert.Equal(SocketError.ConnectionRefused, Assert.Throws<SocketException>(() => silent.Receive(ref query)).SocketErrorCode);
                // The domain is unloaded only after the check, so its framework has already
                // exited.
                AppDomain.Unload(domain);
                }
            }
        }
    }
