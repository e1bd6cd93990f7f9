using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;
using Cynotor.Ng.Connections.Vtp;
using Cynotor.Ng.Connections.Vtp.proxy;

namespace Cynotor.Tests.Connections
    {
    /// <summary>
    /// The VTP client against the proxy/PAS stand-in (stubs/VtpProxy) on 127.0.0.1: TLS to the
    /// proxy (the code's fixed port 443), identification, echo probing, PAS session, operational.
    /// The proxy address comes from the settings.
    /// </summary>
    public class VtpTests : IClient, ISettings
        {
        private readonly ManualResetEvent done = new ManualResetEvent(false);
        private string result;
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

        public void Connected(object systemReference, object clientReference) { result = "connected"; done.Set(); }
        public void Failed(object systemReference, object clientReference, string description) { result = "failed:" + description; done.Set(); }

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
        public long GetTime() { return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond; }
        public string GetDeviceId() { return "test-device"; }

        [Fact]
        public void ClientGoesThroughProbingAndPasToConnected()
            {
            var proxy = new VtpProxy.VtpProxy();
            object client;
            lock (cynotor.ng.synchronization)
                {
                proxy.Start(SslTests.CertificateName, new IPEndPoint(IPAddress.Loopback, 443));
                cynotor.ng.connections.vtp.client.Start(this, null, out client, this);
                }
            Assert.True(done.WaitOne(20000), "no VTP result");
            Assert.Equal("connected", result);
            lock (cynotor.ng.synchronization)
                {
                Assert.True(cynotor.ng.connections.vtp.client.IsConnected(client));
                Assert.Equal(new[] { "0:ClientIdentification", "0:EchoDataRequest", "0:PasServerSessionRequest", "1:EndPointData", "0:EndSession" },
                    proxy.Received.Where(r => !r.EndsWith("Ack")).Distinct().ToArray());
                cynotor.ng.connections.vtp.client.Cancel(ref client);
                proxy.Stop();
                }
            }
        }
    }
