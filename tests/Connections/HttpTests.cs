/*
 * Exercises the framework's HTTP get and post clients against its own HTTP server, with this class
 * as both the request handler and the client callbacks. The handler echoes the method, URL and
 * sorted form fields, so a client's answer shows exactly what the server received. Server markers
 * and client results share one queue, which Answer takes from in order. One test answers through a
 * .NET HttpListener instead, so a chunked binary body can reach a separate BinaryPoster that keeps
 * the bytes undecoded.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using Cynotor.Ng.Connections.Http.Client.Get;
using Cynotor.Ng.Connections.Http.Client.Post;
using Cynotor.Ng.Connections.Http.Server;

namespace Cynotor.Tests.Connections
    {
    /// <summary>
    /// The framework's HTTP client (get, post) against its own HTTP server on this machine.
    /// </summary>
    public class HttpTests : IServer, IHttpGet, IHttpPost
        {
        /// <summary>
        /// One queue takes server-side markers such as "held" and client results alike, so the
        /// tests read them in the order they happened.
        /// </summary>
        private readonly BlockingCollection<string> answers = new BlockingCollection<string>();

        public HttpTests()
            {
            Framework.Start();
            }

        /// <summary>Answers "METHOD url [form fields]", or 404 for /missing.</summary>
        public void IServerRequest(object systemReferenceServer, object clientReference, object systemReferenceRequest, Request request)
            {
            // A request to /hold gets no Respond call and stays open; "held" tells the test it has
            // reached the handler.
            if (request.Header.UrlRequested.EndsWith("/hold"))
                {
                answers.Add("held");
                return;
                }
            var response = new Response { ContentType = "text/plain" };
            // /missing gets a 404 with no body. Any other request is echoed, with form fields
            // sorted by key so their order is fixed; for example user=jan smit and nr=7 become
            // "POST /form nr=7,user=jan smit", and the URL keeps its query, as in "GET
            // /hello?x=1".
            if (request.Header.UrlRequested.EndsWith("/missing"))
                response.StatusCode = HttpStatusCode.NotFound;
            else
                response.ContentString = request.Header.RequestType + " " + request.Header.UrlRequested
                    + (request.PostData == null ? "" : " " + string.Join(",", request.PostData.KeyValues.OrderBy(kv => kv.Key).Select(kv => kv.Key + "=" + kv.Value)));
            cynotor.ng.connections.http.server.Respond(systemReferenceRequest, response);
            }

        public void IHttpGet_Success(object systemRef, object clientReference, byte[] content, WebHeaderCollection headers) { answers.Add(Encoding.UTF8.GetString(content)); }
        /// <summary>
        /// Failures are prefixed "fail:" so they can be told apart from a body;
        /// ErrorStatusIsReportedAsFailure looks for "404" in the reason.
        /// </summary>
        public void IHttpGet_Fail(object systemRef, object clientReference, string reason) { answers.Add("fail:" + reason); }
        public void IHttpPost_Success(object systemRef, object clientReference, byte[] content, WebHeaderCollection headers) { answers.Add(Encoding.UTF8.GetString(content)); }
        public void IHttpPost_Fail(object systemRef, object clientReference, string reason) { answers.Add("fail:" + reason); }

        private string Answer()
            {
            string answer;
            // A 20 s limit per answer keeps a lost request from hanging the test.
            Assert.True(answers.TryTake(out answer, 20000), "no http answer");
            return answer;
            }

        [Fact]
        public void GetAndPostAreAnsweredByTheHandler()
            {
            int port = Peer.FreePort();
            object server, get, post;
            lock (cynotor.ng.synchronization)
                {
                // The server and the GET start in one hold of the lock the tests keep around
                // framework calls.
                cynotor.ng.connections.http.server.Start(this, null, out server, port);
                cynotor.ng.connections.http.client.get.Start(this, null, out get, "http://127.0.0.1:" + port + "/hello?x=1");
                }
            Assert.Equal("GET /hello?x=1", Answer());

            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.http.client.post.Start(this, null, out post, "http://127.0.0.1:" + port + "/form",
                    new Dictionary<string, string> { { "user", "jan smit" }, { "nr", "7" } });
            // The two fields come back sorted by key.
            Assert.Equal("POST /form nr=7,user=jan smit", Answer());
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.http.server.Cancel(ref server);
            }

        /// <summary>Cancelling the server closes a connection whose request is still open.</summary>
        [Fact]
        public void CancelClosesOpenConnections()
            {
            int port = Peer.FreePort();
            object server;
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.http.server.Start(this, null, out server, port);
            // A raw socket is used so that a request can be left open with no client library
            // waiting on it.
            using (var socket = new TcpClient("127.0.0.1", port))
                {
                NetworkStream stream = socket.GetStream();
                // With the read timeout, a server that never closes makes Read throw a timeout
                // IOException, which the catch below does not take, so the test fails instead of
                // waiting forever.
                stream.ReadTimeout = 10000;
                byte[] request = Encoding.ASCII.GetBytes("GET /hold HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                stream.Write(request, 0, request.Length);
                // Waiting for "held" first makes sure the request is open at the server when it is
                // cancelled.
                Assert.Equal("held", Answer());
                lock (cynotor.ng.synchronization)
                    cynotor.ng.connections.http.server.Cancel(ref server);
                try
                    {
                    // Either an orderly close (Read returns 0) or a reset, caught below, shows
                    // that the connection was closed.
                    Assert.Equal(0, stream.Read(new byte[16], 0, 16));
                    }
                catch (System.IO.IOException e) when (e.InnerException is SocketException && ((SocketException)e.InnerException).SocketErrorCode == SocketError.ConnectionReset)
                    {
                    }
                }
            }

        /// <summary>A binary answer without a content length (chunked) reaches the poster byte for byte.</summary>
        [Fact]
        public void ChunkedBinaryAnswerIsPassedUnchanged()
            {
            int port = Peer.FreePort();
            // The body is compared as bytes, so it has to reach the caller without any text
            // decoding.
            byte[] body = { 0xFF, 0xFE, 0x41, 0x00, 0x80, 0xC3 };
            // A .NET HttpListener answers here, because SendChunked lets it send a body with no
            // Content-Length.
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var answering = System.Threading.Tasks.Task.Run(() =>
                {
                // GetContext is called once, so the listener serves exactly one request.
                HttpListenerContext context = listener.GetContext();
                context.Response.SendChunked = true;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                });
            // HttpTests' own post callbacks decode to a string, so a separate receiver keeps the
            // raw bytes.
            var poster = new BinaryPoster();
            object post;
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.http.client.post.Start(poster, null, out post, "http://127.0.0.1:" + port + "/binary", new byte[] { 1, 2, 3 }, "application/octet-stream");
            byte[] content;
            Assert.True(poster.Contents.TryTake(out content, 20000), "no http answer");
            Assert.Equal(body, content);
            // Waiting on the task after the answer arrived surfaces any exception the listener
            // thread threw.
            answering.Wait();
            listener.Close();
            }

        private class BinaryPoster : IHttpPost
            {
            public readonly BlockingCollection<byte[]> Contents = new BlockingCollection<byte[]>();
            public void IHttpPost_Success(object systemRef, object clientReference, byte[] content, WebHeaderCollection headers) { Contents.Add(content); }
            /// <summary>
            /// A failure is queued as the bytes of its text, so the byte comparison fails and shows
            /// the reason.
            /// </summary>
            public void IHttpPost_Fail(object systemRef, object clientReference, string reason) { Contents.Add(Encoding.UTF8.GetBytes("fail:" + reason)); }
            }

        /// <summary>An error status from the server is reported to the client as a failure.</summary>
        [Fact]
        public void ErrorStatusIsReportedAsFailure()
            {
            int port = Peer.FreePort();
            object server, get;
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.connections.http.server.Start(this, null, out server, port);
                cynotor.ng.connections.http.client.get.Start(this, null, out get, "http://127.0.0.1:" + port + "/missing");
                }
            // The 404 arrives through the Fail callback, so the queued answer starts with "fail:"
            // and contains the status.
            Assert.Contains("404", Answer());
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.http.server.Cancel(ref server);
            }
        }
    }
