using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Vtp;
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.Connections.Vtp.proxy;

namespace Cynotor.Tests.Connections
    {
    /// <summary>
    /// The VTP client against the proxy/PAS stand-in (stubs/VtpProxy) on 127.0.0.1: TLS to the
    /// proxy (the code's fixed port 443), identification, echo probing, PAS session, operational;
    /// then the channels through the tunnel to local peers. The proxy address comes from the settings.
    /// </summary>
    public class VtpTests : IClient, ISettings, IConnectionServer, IMedia, IWebGateway, Ng.Connections.Http.Server.IServer, IDisposable
        {
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();
        private readonly VtpProxy.VtpProxy proxy = new VtpProxy.VtpProxy();
        /// <summary>
        /// Set by Connect; stays null in tests that never connect, which Dispose checks.
        /// </summary>
        private object client;
        /// <summary>
        /// One proxy at loopback whose ServiceName "local" matches the name the proxy is started
        /// with in Connect.
        /// </summary>
        private List<VtpSettings.Proxy> proxies = new List<VtpSettings.Proxy> { new VtpSettings.Proxy("Address[127.0.0.1] ServiceName[local]", false) };
        /// <summary>
        /// The probe limits as the PAS hands them out: an option that is missing reads as "-1",
        /// which the probe clamps to its minimum limits.
        /// </summary>
        private Dictionary<string, string> options = new Dictionary<string, string>
            {
            { "Proxy_NrOfProbePackets", "5" }, { "Proxy_ProbePayloadBytes", "36" },
            { "Proxy_ProbeMaxAllowedRoundtripMs", "1000" }, { "Proxy_ProbeMaxAllowedDelayMs", "5000" }
            };
        private List<VtpSettings.Proxy> emergency = new List<VtpSettings.Proxy>();
        private long searchTime, timedStartTime;
        private int timedStartPosition, position;

        public VtpTests()
            {
            Framework.Start();
            SslTests.InstallCertificate();
            }

        /// <summary>
        /// clientReference is the string given at each start ("vtp", "cs", "media", "web"), so
        /// event lines name their channel.
        /// </summary>
        public void Connected(object systemReference, object clientReference) { events.Add(clientReference + " connected"); }
        public void Failed(object systemReference, object clientReference, string description) { events.Add(clientReference + " failed:" + description); }
        public void Data(object systemReference, object clientReference, byte[] data, int offset, int count) { events.Add(clientReference + " data:" + Encoding.UTF8.GetString(data, offset, count)); }
        public void RtpData(object systemReference, object clientReference, byte[] data, int offset, int count, short sequenceNumber, int timestamp) { events.Add(clientReference + " rtp:" + Encoding.UTF8.GetString(data, offset, count)); }
        /// <summary>
        /// The end-of-data flag is appended, giving "web data:page /doc:True" for a complete fetch.
        /// </summary>
        public void Data(object systemReference, object clientReference, object data, bool endOfData) { events.Add(clientReference + " data:" + Encoding.UTF8.GetString((byte[])data) + ":" + endOfData); }
        public void IServerRequest(object server, object clientReference, object request, Ng.Connections.Http.Server.Request r)
            {
            // Answers every request with "page " plus the requested URL, which the web gateway
            // test reads back.
            cynotor.ng.connections.http.server.Respond(request, new Ng.Connections.Http.Server.Response { ContentString = "page " + r.Header.UrlRequested });
            }

        public List<VtpSettings.Proxy> GetEmergencyProxies() { return emergency; }
        public void SetEmergencyProxies(List<VtpSettings.Proxy> list) { emergency = list; }
        public List<VtpSettings.Proxy> GetProxies() { return proxies; }
        public void SetProxies(List<VtpSettings.Proxy> list) { proxies = list; }
        public Dictionary<string, string> GetOptions() { return options; }
        public void SetOptions(Dictionary<string, string> list) { options = list; }
        public long GetSearchPositionTime() { return searchTime; }
        public void ResetSearchPositionTime(long time) { searchTime = time; }
        public int GetTimedStartPosition() { return timedStartPosition; }
        public void SetTimedStartPosition(int value) { timedStartPosition = value; }
        public long GetTimedStartTime() { return timedStartTime; }
        public void SetTimedStartTime(long time) { timedStartTime = time; }
        public int GetPosition() { return position; }
        public void SetPosition(int index) { position = index; }
        /// <summary>
        /// Milliseconds counted from DateTime's tick origin, not the Unix epoch.
        /// </summary>
        public long GetTime() { return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond; }
        public string GetDeviceId() { return "test-device"; }

        private string Next()
            {
            string e;
            // A 20 s limit turns a missing event into a test failure instead of a hang.
            Assert.True(events.TryTake(out e, 20000), "no VTP event");
            return e;
            }

        /// <summary>The stand-in on 127.0.0.1:443 under the proxy name of the settings, and the client connected through it.</summary>
        private void Connect()
            {
            lock (cynotor.ng.synchronization)
                {
                // The proxy and the client start in one hold of the lock; the client finds the
                // proxy through GetProxies.
                proxy.Start(SslTests.CertificateName, new IPEndPoint(IPAddress.Loopback, 443), "local");
                cynotor.ng.connections.vtp.client.Start(this, "vtp", out client, this);
                }
            Assert.Equal("vtp connected", Next());
            }

        public void Dispose()
            {
            lock (cynotor.ng.synchronization)
                if (client != null)
                    {
                    cynotor.ng.connections.vtp.client.Cancel(ref client);
                    proxy.Stop();
                    }
            }

        [Fact]
        public void ClientGoesThroughProbingAndPasToConnected()
            {
            Connect();
            lock (cynotor.ng.synchronization)
                Assert.True(cynotor.ng.connections.vtp.client.IsConnected(client));
            }

        /// <summary>The delay limit holds for the average round trip: 200 quick probes pass the least limit, 10 ms, however long they take together.</summary>
        [Fact]
        public void ManyQuickProbesPassTheDelayLimitOnTheirAverage()
            {
            // 200 probes with a 10 ms delay limit; the test passes if Connect still reaches "vtp
            // connected".
            options["Proxy_NrOfProbePackets"] = "200";
            options["Proxy_ProbeMaxAllowedDelayMs"] = "10";
            Connect();
            }

        [Fact]
        public void ConnectionServerCarriesDataBothWaysToItsTarget()
            {
            var peer = new Peer();
            int port = Peer.FreePort();
            object target, cs;
            Connect();
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.connections.tcp.server.Start(peer, null, out target, new IPEndPoint(IPAddress.Loopback, port), DataProtocol.Raw, "VtpTarget");
                // Start returning true only means the channel was requested; "cs connected"
                // arrives afterwards through the tunnel.
                Assert.True(cynotor.ng.connections.vtp.connectionserver.Start(client, this, "cs", out cs, "127.0.0.1", port));
                }
            Assert.Equal("cs connected", Next());
            peer.WaitFor("connected");
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.vtp.connectionserver.Send(cs, Encoding.UTF8.GetBytes("xxhelloxx"), 2, 5);
            peer.WaitFor("server data:hello");
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.connection.Send(peer.ServerConnection, Encoding.UTF8.GetBytes("world"));
            Assert.Equal("cs data:world", Next());
            lock (cynotor.ng.synchronization)
                {
                // Stopping the target's connection and server closes the channel's far end,
                // reported as Failed with an empty description.
                cynotor.ng.connections.tcp.connection.Stop(peer.ServerConnection);
                cynotor.ng.connections.tcp.server.Cancel(ref target, true);
                }
            Assert.Equal("cs failed:", Next());
            }

        /// <summary>Each refusal comes back as Failed and sets its channel free: more refusals than the tunnel has channels.</summary>
        [Fact]
        public void RefusedTargetEndsInFailedAndFreesItsChannel()
            {
            int closed = Peer.FreePort();
            object cs;
            Connect();
            // Each iteration waits for the refusal before the next Start, so at most one channel
            // is taken at a time. Every Start after the first relies on the earlier channel being
            // free again.
            for (int i = 0; i < 256; i++)
                {
                lock (cynotor.ng.synchronization)
                    Assert.True(cynotor.ng.connections.vtp.connectionserver.Start(client, this, "cs", out cs, "127.0.0.1", closed));
                Assert.Equal("cs failed:ConnectionRefused", Next());
                }
            }

        [Fact]
        public void MediaRelaysTheRtpStreamBothWays()
            {
            object media;
            Connect();
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                peer.Client.ReceiveTimeout = 10000;
                lock (cynotor.ng.synchronization)
                    {
                    Assert.True(cynotor.ng.connections.vtp.media.Start(client, this, "media", out media, "127.0.0.1", ((IPEndPoint)peer.Client.LocalEndPoint).Port, 8, 160, 4));
                    cynotor.ng.connections.vtp.media.Send(media, Encoding.UTF8.GetBytes("xxabcdxx"), 2, 4);
                    }
                IPEndPoint from = null;
                byte[] packet = peer.Receive(ref from);
                // The RTP fixed header: 0x80 is version 2 with no flags, 8 is the payload type
                // given to Start, and 0,1 is sequence number 1.
                Assert.Equal(new byte[] { 0x80, 8, 0, 1 }, packet.Take(4));
                // The payload follows the 12-byte RTP header; offset 2 and count 4 sent "abcd".
                Assert.Equal("abcd", Encoding.UTF8.GetString(packet, 12, packet.Length - 12));
                // A 12-byte RTP header with sequence 9, timestamp 0 and SSRC 1, sent back to the
                // address the relay used, so it travels the other way.
                packet = new byte[] { 0x80, 8, 0, 9, 0, 0, 0, 0, 0, 0, 0, 1 }.Concat(Encoding.UTF8.GetBytes("wxyz")).ToArray();
                peer.Send(packet, packet.Length, from);
                Assert.Equal("media rtp:wxyz", Next());
                }
            }

        /// <summary>An RTP channel started through the generic start on a channel that carried RTP before starts its sequence and timestamp afresh.</summary>
        [Fact]
        public void GenericRtpStartOnAReusedChannelStartsItsSequenceAfresh()
            {
            object media;
            Ng.Connections.Vtp.Private.ChannelInfo channel;
            Connect();
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                peer.Client.ReceiveTimeout = 10000;
                lock (cynotor.ng.synchronization)
                    {
                    Assert.True(cynotor.ng.connections.vtp.media.Start(client, this, "media", out media, "127.0.0.1", ((IPEndPoint)peer.Client.LocalEndPoint).Port, 8, 160, 4));
                    cynotor.ng.connections.vtp.media.Send(media, Encoding.UTF8.GetBytes("abcd"));
                    }
                IPEndPoint from = null;
                peer.Receive(ref from);
                byte[] packet = new byte[] { 0x80, 8, 0, 9, 0, 0, 0, 0, 0, 0, 0, 1 }.Concat(Encoding.UTF8.GetBytes("wxyz")).ToArray();
                peer.Send(packet, packet.Length, from);
                Assert.Equal("media rtp:wxyz", Next());
                lock (cynotor.ng.synchronization)
                    {
                    // The channel is captured before Cancel, so its state can still be watched
                    // after the session is gone.
                    channel = ((Ng.Connections.Vtp.Private.VtpSession)media).Channel;
                    cynotor.ng.connections.vtp.media.Cancel(ref media);
                    }
                }
            // Polls under the lock for up to 10 s until the cancelled channel is free again.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => { lock (cynotor.ng.synchronization) return channel.State == Ng.Connections.Vtp.Private.ChannelInfo.StateEnum.STATE_FREE; }, 10000));
            lock (cynotor.ng.synchronization)
                {
                var vtp = (Ng.Connections.Vtp.Private.VtpPrivate)client;
                // Calls the protocol's session start directly; Assert.Same checks that the freed
                // channel is the one reused. Its emulated sequence and timestamp must both be back
                // to 0.
                Assert.Same(channel, vtp.VtpClientProtocol.txSessionStart(vtp.ConnectionReference, "127.0.0.1", 5004, Ng.Connections.Vtp.Private.ChannelInfo.ChannelTypeEnum.TYPE_RTP_VAR_PAYLOAD));
                Assert.Equal(0, channel.rtp.emulatedSequence);
                Assert.Equal(0, channel.rtp.emulatedTimestamp);
                }
            }

        /// <summary>The gateway is found through the DNS record of the PAS answer; a URL that answers nothing ends in Failed.</summary>
        [Fact]
        public void WebGatewayFetchesTheUrlThroughTheTunnel()
            {
            int port = Peer.FreePort();
            object http, web;
            Connect();
            lock (cynotor.ng.synchronization)
                {
                // A local HTTP server on a free port, handled by IServerRequest, for the gateway
                // to fetch through the tunnel.
                cynotor.ng.connections.http.server.Start(this, null, out http, port);
                Assert.True(cynotor.ng.connections.vtp.webgateway.Start(client, this, "web", out web, "http://127.0.0.1:" + port + "/doc"));
                }
            Assert.Equal("web data:page /doc:True", Next());
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.connections.http.server.Cancel(ref http);
                // A fresh free port has no listener, so this fetch ends in Failed.
                Assert.True(cynotor.ng.connections.vtp.webgateway.Start(client, this, "web", out web, "http://127.0.0.1:" + Peer.FreePort() + "/doc"));
                }
            Assert.StartsWith("web failed:", Next());
            }

        /// <summary>An invalid address among the PAS answer's DNS records is skipped alone: the records after it are kept.</summary>
        [Fact]
        public void PasAnswerKeepsTheValidDnsAddressesAfterAnInvalidOne()
            {
            var selection = new ProxySelection(this);
            var answer = new PasClientMessage();
            answer.ieMessageType.Present = true;
            answer.ieMessageType.m_eMessageType = PasClientMessage.MessageType.EMessageType.PasInfoResponse;
            string[] records = { "connectionserver", "0.0.0.0", "vtpwebgateway", "127.0.0.1" };
            for (int i = 0; i < 2; i++)
                {
                answer.ieDnsResponse[i].Name = records[2 * i];
                answer.ieDnsResponse[i].Addresses = new Ng.Messaging.CIEArray<PasClientMessage.CDnsResponse.Address>();
                answer.ieDnsResponse[i].Addresses[0].IpAddress = records[2 * i + 1];
                answer.ieDnsResponse[i].Addresses[0].Port = 443;
                }
            // Fed straight to the selection without any connection.
            selection.savePasResponse(answer);
            Assert.Null(selection.getDnsRecord("connectionserver"));
            Assert.NotNull(selection.getDnsRecord("vtpwebgateway"));
            }

        /// <summary>A proxy of a later group that turns out usable keeps the window on its own group.</summary>
        [Fact]
        public void UsableProxyOfALaterGroupKeepsTheWindowOnThatGroup()
            {
            proxies = Enumerable.Range(1, 6).Select(i => new VtpSettings.Proxy("Address[127.0.0." + i + "] ServiceName[local]", false)).ToList();
            timedStartPosition = 2;
            var selection = new ProxySelection(this);
            selection.proxyAppearsUsable(selection.getProxy());
            // The usable report must leave the position the settings hold at 2.
            Assert.Equal(2, timedStartPosition);
            }

        /// <summary>A later PAS answer's DNS record takes the place of the earlier one, also when that answer brings a new proxy list.</summary>
        [Fact]
        public void PasAnswerReplacesTheDnsRecordOfAnEarlierOne()
            {
            var selection = new ProxySelection(this);
            // Two answers, each with a one-entry proxy list and a "vtpwebgateway" record at the
            // same address; the second is saved after the first.
            foreach (string address in new[] { "127.0.0.1", "127.0.0.2" })
                {
                var answer = new PasClientMessage();
                answer.ieMessageType.Present = true;
                answer.ieMessageType.m_eMessageType = PasClientMessage.MessageType.EMessageType.PasInfoResponse;
                answer.ieProxyList[0].Address = address;
                answer.ieProxyList[0].ServiceName = "local";
                answer.ieDnsResponse[0].Name = "vtpwebgateway";
                answer.ieDnsResponse[0].Addresses = new Ng.Messaging.CIEArray<PasClientMessage.CDnsResponse.Address>();
                answer.ieDnsResponse[0].Addresses[0].IpAddress = address;
                answer.ieDnsResponse[0].Addresses[0].Port = 443;
                selection.savePasResponse(answer);
                }
            // The record holds its address as an int; IntToString turns it back into dotted form
            // for comparison with the second answer's address.
            Assert.Equal("127.0.0.2", Ng.Connections.Vtp.Private.IpAddress.IntToString(selection.getDnsRecord("vtpwebgateway").Endpoint.Address));
            }
        }
    }
