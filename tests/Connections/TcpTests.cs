using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Cynotor.Ng.Connections;

namespace Cynotor.Tests.Connections
    {
    /// <summary>
    /// cynotor.ng.connections.tcp on 127.0.0.1 with the Cynotor framing.
    /// </summary>
    public class TcpTests
        {
        public TcpTests()
            {
            // xUnit builds a new instance per test, so this runs before each test.
            Framework.Start();
            }

        [Fact]
        public void ServerAndClientExchangeFramesAndIdentifyAndReportTheClose()
            {
            var peer = new Peer();
            int port = Peer.FreePort();
            object server, client;
            lock (cynotor.ng.synchronization)
                {
                // Server and client start inside one hold of the lock; the client then connects to
                // the server's free loopback port.
                cynotor.ng.connections.tcp.server.Start(peer, null, out server, new IPEndPoint(IPAddress.Loopback, port), DataProtocol.Cynotor, "TcpTestServer");
                cynotor.ng.connections.tcp.client.Start(peer, null, out client, "127.0.0.1", port, DataProtocol.Cynotor, "TcpTestClient");
                }
            peer.WaitFor("success");
            peer.WaitFor("connected");

            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.connection.Send(peer.ClientConnection, Encoding.UTF8.GetBytes("hello"));
            peer.WaitFor("server data:hello");
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.connection.Send(peer.ServerConnection, Encoding.UTF8.GetBytes("xxworldxx"), 2, 5);
            peer.WaitFor("client data:world");

            // The client probes identification, the server answers with its own, and the client
            // then identifies itself: both records name this application.
            for (int i = 0; i < 50 && Identified() < 2; i++)
                Thread.Sleep(100);
            Assert.Equal(2, Identified());

            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.connection.Stop(peer.ClientConnection);
            peer.WaitFor("server stopped:False");
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.server.Cancel(ref server, true);
            }

        /// <summary>
        /// Counts live statistics records of the two test endpoints whose remote identification
        /// starts with "CynotorTests[0]". The count reaches 2 only when both sides have received
        /// the other's identification.
        /// </summary>
        private static int Identified()
            {
            lock (cynotor.ng.synchronization)
                return cynotor.ng.connections.tcp.statistics.Get().Count(r => (r.DisplayName == "TcpTestServer" || r.DisplayName == "TcpTestClient")
                    && r.State != Ng.Connections.Tcp.StatisticsRecord.EState.Disconnected && r.RemoteInfo != null && r.RemoteInfo.StartsWith("CynotorTests[0]"));
            }

        /// <summary>
        /// A plain socket speaks the wire format: its watchdog request is answered with a
        /// response, its identification test with a test response and an identification.
        /// </summary>
        [Fact]
        public void WatchdogAndIdentificationFramesAreAnsweredOnTheWire()
            {
            var peer = new Peer();
            int port = Peer.FreePort();
            object server;
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.server.Start(peer, null, out server, new IPEndPoint(IPAddress.Loopback, port), DataProtocol.Cynotor, "TcpWireServer");
            using (var socket = new TcpClient("127.0.0.1", port))
                {
                NetworkStream stream = socket.GetStream();
                stream.ReadTimeout = 10000;
                peer.WaitFor("connected");
                // Byte 4 is the frame type; the server sends this first frame unprompted.
                Assert.Equal(1, ReadFrame(stream)[4]);   // the server's own watchdog request
                // Two empty frames: length 0 with type 1 (watchdog request), then length 0 with
                // type 5 (identification test). The answers come in that order: type 2, then 6 and
                // 7.
                stream.Write(new byte[] { 0, 0, 0, 0, 1, 0, 0, 0, 0, 5 }, 0, 10);
                Assert.Equal(2, ReadFrame(stream)[4]);
                Assert.Equal(6, ReadFrame(stream)[4]);
                Assert.Equal(7, ReadFrame(stream)[4]);
                }
            // Leaving the using block closes the socket, which the server reports as stopped.
            peer.WaitFor("server stopped:False");
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.server.Cancel(ref server, true);
            }

        /// <summary>
        /// A header announcing more than 100 MB is a protocol error: the server drops the link.
        /// </summary>
        [Fact]
        public void OversizedFrameClosesTheConnection()
            {
            var peer = new Peer();
            int port = Peer.FreePort();
            object server;
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.server.Start(peer, null, out server, new IPEndPoint(IPAddress.Loopback, port), DataProtocol.Cynotor, "TcpWireServer");
            using (var socket = new TcpClient("127.0.0.1", port))
                {
                peer.WaitFor("connected");
                // A length of 0x10000000 (268435456 bytes) followed by type 3 is over the 100 MB
                // limit. The server closes without waiting for any payload.
                socket.GetStream().Write(new byte[] { 0x10, 0, 0, 0, 3 }, 0, 5);
                peer.WaitFor("server stopped:");
                }
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.server.Cancel(ref server, true);
            }

        /// <summary>
        /// TPKT framing on the wire: version 3, then the length of the data in the next three
        /// bytes, both ways.
        /// </summary>
        [Fact]
        public void TpktFramesCarryVersionAndLength()
            {
            var peer = new Peer();
            int port = Peer.FreePort();
            object server;
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.server.Start(peer, null, out server, new IPEndPoint(IPAddress.Loopback, port), DataProtocol.Tpkt, "TcpTpktServer");
            using (var socket = new TcpClient("127.0.0.1", port))
                {
                NetworkStream stream = socket.GetStream();
                stream.ReadTimeout = 10000;
                peer.WaitFor("connected");
                // Version 3, a zero byte, then 0x0005: five bytes of "hello" follow.
                stream.Write(new byte[] { 3, 0, 0, 5, (byte)'h', (byte)'e', (byte)'l', (byte)'l', (byte)'o' }, 0, 9);
                peer.WaitFor("server data:hello");
                lock (cynotor.ng.synchronization)
                    cynotor.ng.connections.tcp.connection.Send(peer.ServerConnection, Encoding.UTF8.GetBytes("answer"));
                Assert.Equal(new byte[] { 3, 0, 0, 6 }, ReadExactly(stream, 4));
                Assert.Equal("answer", Encoding.UTF8.GetString(ReadExactly(stream, 6)));
                lock (cynotor.ng.synchronization)
                    cynotor.ng.connections.tcp.connection.Send(peer.ServerConnection, new byte[70000]);
                // 70000 is 0x011170, so the three length bytes are 0x01, 0x11, 0x70; the length
                // counts only the data, not the four header bytes.
                Assert.Equal(new byte[] { 3, 0x01, 0x11, 0x70 }, ReadExactly(stream, 4));
                }
            peer.WaitFor("server stopped:");
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.server.Cancel(ref server, true);
            }

        /// <summary>A server started on a host name listens on that host's address.</summary>
        [Fact]
        public void ServerStartedByHostNameAcceptsAClient()
            {
            var peer = new Peer();
            int port = Peer.FreePort();
            object server;
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.server.Start(peer, null, out server, "localhost", port, DataProtocol.Cynotor, "TcpHostServer");
            using (var socket = new TcpClient("127.0.0.1", port))
                peer.WaitFor("connected");
            peer.WaitFor("server stopped:");
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.server.Cancel(ref server, true);
            }

        [Fact]
        public void ClientToAClosedPortFails()
            {
            var peer = new Peer();
            object client;
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.tcp.client.Start(peer, null, out client, "127.0.0.1", Peer.FreePort(), DataProtocol.Cynotor);
            Assert.Equal("failed:ConnectionRefused", peer.WaitFor("failed:"));
            }

        /// <summary>Reads one Cynotor frame: 4-byte big-endian length, type byte, payload.</summary>
        internal static byte[] ReadFrame(NetworkStream stream)
            {
            byte[] header = ReadExactly(stream, 5);
            // Big-endian: header 0,0,1,2 gives 258, and the returned frame is 263 bytes including
            // the five header bytes.
            int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
            byte[] frame = new byte[5 + length];
            header.CopyTo(frame, 0);
            ReadExactly(stream, length).CopyTo(frame, 5);
            return frame;
            }

        private static byte[] ReadExactly(NetworkStream stream, int count)
            {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count; )
                {
                // Read may return fewer bytes than asked, hence the loop. A 0 means the peer
                // closed, which fails the test. With ReadTimeout set, a stall raises an exception
                // instead.
                int n = stream.Read(buffer, read, count - read);
                Assert.True(n > 0, "connection closed");
                read += n;
                }
            return buffer;
            }
        }
    }
