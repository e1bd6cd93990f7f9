/*
 * Runs the framework's UDP link against a plain .NET UdpClient on loopback. The class is the IUdp
 * callback and turns Up, Down and Data into text events that Next takes in order. One test sends
 * and replies in both directions; the other sends to a port with no listener and expects the link
 * to go down.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using Cynotor.Ng.Connections.Udp;

namespace Cynotor.Tests.Connections
    {
    /// <summary>
    /// cynotor.ng.connections.udp: a "connected" UDP socket to a plain peer on 127.0.0.1.
    /// </summary>
    public class UdpTests : IUdp
        {
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();

        public UdpTests()
            {
            Framework.Start();
            }

        public void Up(object systemReference, object clientReference) { events.Add("up"); }
        public void Down(object systemReference, object clientReference, string description) { events.Add("down:" + description); }
        public void Data(object systemReference, object clientReference, byte[] data, int size) { events.Add("data:" + Encoding.UTF8.GetString(data, 0, size)); }

        private string Next()
            {
            string e;
            Assert.True(events.TryTake(out e, 10000), "no udp event");
            return e;
            }

        [Fact]
        public void SendsAndReceivesDatagrams()
            {
            // Port 0 binds the remote to a free port, which is then given to the link as its
            // target.
            using (var remote = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                // With the timeout, Receive throws instead of hanging if the datagram never comes.
                remote.Client.ReceiveTimeout = 10000;
                object udp;
                lock (cynotor.ng.synchronization)
                    cynotor.ng.connections.udp.Start(this, null, out udp, "127.0.0.1", ((IPEndPoint)remote.Client.LocalEndPoint).Port);
                // The link reports Up before anything is sent.
                Assert.Equal("up", Next());

                lock (cynotor.ng.synchronization)
                    cynotor.ng.connections.udp.Send(udp, Encoding.UTF8.GetBytes("ping!"), 4);
                IPEndPoint from = null;
                // Receive fills from with the link's own address, which the reply below is sent
                // to.
                Assert.Equal("ping", Encoding.UTF8.GetString(remote.Receive(ref from)));

                remote.Send(Encoding.UTF8.GetBytes("pong"), 4, from);
                Assert.Equal("data:pong", Next());
                lock (cynotor.ng.synchronization)
                    cynotor.ng.connections.udp.Cancel(ref udp);
                }
            }

        /// <summary>
        /// A datagram to a port nobody listens on comes back as ICMP unreachable: the link goes down.
        /// </summary>
        [Fact]
        public void UnreachablePeerTakesTheLinkDown()
            {
            object udp;
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.udp.Start(this, null, out udp, "127.0.0.1", Peer.FreePort());
            Assert.Equal("up", Next());
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.udp.Send(udp, new byte[] { 1 }, 1);
            // Only the "down:" prefix is checked; the description after it is left open.
            Assert.StartsWith("down:", Next());
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.udp.Cancel(ref udp);
            }
        }
    }
