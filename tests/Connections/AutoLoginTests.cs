/*
 * Runs AutoLogin against the framework's HTTP server on a loopback port. Run stores the JSON reply
 * in answer, starts the server with this class as handler, starts the login and waits for
 * AutoLoginCompleted. The handler records what the login posted into form and answers with answer,
 * so each test checks both what was sent and what the login made of the reply.
 */
using System.Threading;
using Xunit;
using Cynotor.Ng.Connections.Http.Server;
using Cynotor.Ng.Connections.AutoLogin;

namespace Cynotor.Tests.Connections
    {
    /// <summary>
    /// AutoLogin against a stand-in of the web endpoint on this machine: the framework's own HTTP
    /// server, with BaseUrl (the code's setting for the address) pointed at it.
    /// </summary>
    public class AutoLoginTests : IServer
        {
        private string answer;
        private string form;

        public AutoLoginTests()
            {
            Framework.Start();
            }

        public void IServerRequest(object systemReferenceServer, object clientReference, object systemReferenceRequest, Request request)
            {
            // With the login built as ("Jan", "pwhash", 42), the posted fields give "42/Jan",
            // which Run asserts; a request without post data leaves form null and fails that
            // check.
            form = request.PostData == null ? null : request.PostData.KeyValues["productnr"] + "/" + request.PostData.KeyValues["user"];
            cynotor.ng.connections.http.server.Respond(systemReferenceRequest, new Response { ContentType = "application/json", ContentString = answer });
            }

        private AutoLogin.AutoLoginEventArgs Run(string reply)
            {
            answer = reply;
            int port = Peer.FreePort();
            object server;
            AutoLogin.AutoLoginEventArgs result = null;
            var done = new ManualResetEvent(false);
            var login = new AutoLogin("Jan", "pwhash", 42);
            login.BaseUrl = "http://127.0.0.1:" + port + "/mobile/autologin/";
            // result is set before the event is released, so it is filled whenever WaitOne returns
            // true.
            login.AutoLoginCompleted += (sender, e) => { result = e; done.Set(); };
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.connections.http.server.Start(this, null, out server, port);
                login.Start();
                }
            // The 20 s wait turns a login that never completes into a failed assertion instead of
            // a hang.
            Assert.True(done.WaitOne(20000), "AutoLogin did not complete");
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.http.server.Cancel(ref server);
            Assert.Null(result.Exception);
            Assert.Equal("42/Jan", form);
            return result;
            }

        [Fact]
        public void NonceAnswerBecomesTheLoginUrl()
            {
            // Status 1 puts the nonce into a query on BaseUrl, followed by hex id and hash and
            // productnr 42; the reply's trailing newline does not reach the URL.
            string url = Run("[1,\"0123456789abcdef\"]\n").AutoLoginUrl;
            Assert.Matches(@"^http://127\.0\.0\.1:\d+/mobile/autologin/\?nonce=0123456789abcdef&id=[0-9a-f]+&hash=[0-9a-f]+&productnr=42$", url);
            }

        /// <summary>A status other than 1 is no login: the event still fires, with an empty URL.</summary>
        [Fact]
        public void RefusedNonceGivesNoUrl()
            {
            // Run's checks still hold here: no exception, and the form was posted before the
            // refusal came back.
            Assert.Equal("", Run("[0,\"0123456789abcdef\"]").AutoLoginUrl);
            }
        }
    }
