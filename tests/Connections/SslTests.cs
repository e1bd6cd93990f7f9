/*
 * Installs the test certificate into the user's "My" store once per process, then runs the
 * framework's Ssl server and client over loopback with one Peer as both ends. Each test starts
 * both sides in one hold of the lock and waits on Peer events. The tests cover data both ways with
 * an orderly stop, a frame rejected by the server, and a client that refuses the self-signed
 * certificate.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;
using Cynotor.Ng.Connections;

namespace Cynotor.Tests.Connections
    {
    /// <summary>
    /// cynotor.ng.connections.ssl with the test certificate ssltest.pfx (CN=CynotorConnectionsTest,
    /// legacy PBE so Mono can read it), put into the current user's "My" store.
    /// </summary>
    public class SslTests
        {
        /// <summary>
        /// The name the Ssl server uses to find the certificate in the store.
        /// </summary>
        internal const string CertificateName = "CynotorConnectionsTest";
        /// <summary>
        /// Read and set only under the lock on the type, so concurrent callers install the
        /// certificate once.
        /// </summary>
        private static bool installed;

        public SslTests()
            {
            Framework.Start();
            InstallCertificate();
            }

        /// <summary>
        /// The SSL server takes its certificate from the store by name. Mono's X509Store drops the
        /// private key of a certificate added through the API, so there Mono's certmgr imports
        /// the certificate and its key pair.
        /// </summary>
        internal static void InstallCertificate()
            {
            lock (typeof(SslTests))
                {
                if (installed)
                    return;
                string pfx = Framework.RepoPath("tests/Connections/ssltest.pfx");
                // PersistKeySet keeps the private key after this object is gone, so the store
                // entry still has it when the server looks it up.
                var certificate = new X509Certificate2(pfx, "cynotor", X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
                // Type.GetType("Mono.Runtime") is non-null only when running on Mono.
                if (Type.GetType("Mono.Runtime") != null)
                    {
                    // The .cer export holds only the public certificate; certmgr adds it first and
                    // then imports the key pair from the pfx.
                    string cer = Path.Combine(Path.GetTempPath(), CertificateName + ".cer");
                    File.WriteAllBytes(cer, certificate.Export(X509ContentType.Cert));
                    Run("certmgr", "-add -c My \"" + cer + "\"");
                    Run("certmgr", "-importKey -c -p cynotor My \"" + pfx + "\"");
                    }
                else
                    {
                    var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(certificate);
                    store.Close();
                    }
                // The flag is set only after the install finishes, so an exception leaves the next
                // caller to try again.
                installed = true;
                }
            }

        private static void Run(string file, string arguments)
            {
            var start = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(start))
                {
                // Standard output is read to the end before waiting, so the child cannot block on
                // a full pipe while the test waits for it to exit.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                }
            }

        [Fact]
        public void ServerAndClientExchangeDataOverTls()
            {
            var peer = new Peer();
            int port = Peer.FreePort();
            object server, client;
            lock (cynotor.ng.synchronization)
                {
                // The store lookup must find the certificate before the server starts with it.
                Assert.True(cynotor.ng.connections.ssl.server.CertificateExists(CertificateName));
                cynotor.ng.connections.ssl.server.Start(peer, null, out server, CertificateName, new IPEndPoint(IPAddress.Loopback, port), DataProtocol.Cynotor, "SslTestServer");
                // "caller" comes back in the client events. The true here, against false in
                // ClientRefusesAnUntrustedServerCertificate, lets the self-signed certificate
                // through.
                cynotor.ng.connections.ssl.client.Start(peer, "caller", out client, "127.0.0.1", port, DataProtocol.Cynotor, true, "SslTestClient");
                }
            // The three events may come in any order; WaitFor takes each wherever it is.
            peer.WaitFor("connected");
            peer.WaitFor("success");
            Assert.Equal("client reference:caller", peer.WaitFor("client reference:"));

            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.ssl.connection.Send(peer.ClientConnection, Encoding.UTF8.GetBytes("secret"));
            // Text sent on the client connection arrives at the server side, whose reference is
            // "server".
            peer.WaitFor("server data:secret");
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.ssl.connection.Send(peer.ServerConnection, Encoding.UTF8.GetBytes("answer"));
            peer.WaitFor("client data:answer");

            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.ssl.connection.Stop(peer.ClientConnection);
            // Stopping the client connection must end the server side as well.
            peer.WaitFor("server stopped:");
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.ssl.server.Cancel(ref server, true);
            }

        /// <summary>
        /// A header announcing more than 100 MB is a protocol error: the server drops the link and
        /// tells its user.
        /// </summary>
        [Fact]
        public void OversizedFrameOverTlsReportsTheStop()
            {
            var peer = new Peer();
            int port = Peer.FreePort();
            object server, client;
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.connections.ssl.server.Start(peer, null, out server, CertificateName, new IPEndPoint(IPAddress.Loopback, port), DataProtocol.Cynotor, "SslTestServer");
                // The client sends Raw, so the five bytes go out unframed; the server reads with
                // the Cynotor protocol and takes them as a frame header.
                cynotor.ng.connections.ssl.client.Start(peer, "caller", out client, "127.0.0.1", port, DataProtocol.Raw, true, "SslTestClient");
                }
            peer.WaitFor("connected");
            peer.WaitFor("success");

            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.ssl.connection.Send(peer.ClientConnection, new byte[] { 0x10, 0, 0, 0, 3 });
            // The server reports the stop as abnormal (True).
            Assert.Equal("server stopped:True", peer.WaitFor("server stopped:"));
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.ssl.server.Cancel(ref server, true);
            }

        /// <summary>
        /// The test certificate is self-signed: a client that does not allow untrusted server
        /// certificates refuses it.
        /// </summary>
        [Fact]
        public void ClientRefusesAnUntrustedServerCertificate()
            {
            var peer = new Peer();
            int port = Peer.FreePort();
            object server, client;
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.connections.ssl.server.Start(peer, null, out server, CertificateName, new IPEndPoint(IPAddress.Loopback, port), DataProtocol.Cynotor, "SslTestServer");
                // false: an untrusted server certificate is not allowed.
                cynotor.ng.connections.ssl.client.Start(peer, "caller", out client, "127.0.0.1", port, DataProtocol.Cynotor, false, "SslTestClient");
                }
            // The refusal comes as the client's Failed callback, followed by the client reference.
            peer.WaitFor("failed:");
            Assert.Equal("client reference:caller", peer.WaitFor("client reference:"));
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.ssl.server.Cancel(ref server, true);
            }
        }
    }
