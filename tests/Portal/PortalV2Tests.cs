/*
 * Runs a server portal and a client portal in one process over the loopback address and drives
 * sessions and signaling between them. The test class itself is the session accepter, the
 * client-side session and the remote-status listener. Its callbacks record the request text, the
 * reply or the failure, and set wait handles that the tests block on with timeouts. Connect starts
 * both portals with their signaling and TCP endpoints under the framework lock, then waits until
 * each side sees the other up; Close cancels the signaling and then the portals. Some tests put a
 * relay between client and server and dispose it to drop the link, and one drives the
 * distribution-size configuration callbacks by reflection.
 */
using System;
using System.Linq;
using System.Threading;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.PortalV2;
using Cynotor.Ng.PortalV2.Signaling;
using Xunit;

namespace Cynotor.Tests
    {
    public class PortalTestMessage : CMessage
        {
        public class Text : CIE
            {
            public CStringField m_sText;
            }

        public Text m_cText;

        public static PortalTestMessage With(string text)
            {
            var message = new PortalTestMessage();
            message.m_cText.Present = true;
            message.m_cText.m_sText = text;
            return message;
            }
        }

    /// <summary>
    /// PortalV2 server and client portals in this process, joined over 127.0.0.1.
    /// </summary>
    public class PortalV2Tests : ISessionAccepter, ISession, IRemoteStatus
        {
        /// <summary>
        /// Handles filled by the Start calls and handed back by reference to Cancel in Close.
        /// </summary>
        private object serverPortal, clientPortal, serverSignal, clientSignal;
        /// <summary>
        /// Each event is set by one callback and waited on by the tests with a timeout.
        /// </summary>
        private readonly ManualResetEvent serverSeesUp = new ManualResetEvent(false);
        private readonly ManualResetEvent clientSeesUp = new ManualResetEvent(false);
        private readonly ManualResetEvent clientDone = new ManualResetEvent(false);
        private readonly ManualResetEvent serverGotSession = new ManualResetEvent(false);
        /// <summary>
        /// When false, the server never stops the session, so the session stays open until the link
        /// fails.
        /// </summary>
        private bool answerRequests = true;
        private string receivedText, reply, failure;

        public PortalV2Tests()
            {
            Framework.Start();
            }

        /// <summary>
        /// Starts a server portal (with an instance specifier if given) on serverPort and a client portal dialling clientPort, both
        /// accepting sessions, and waits until each sees the other up.
        /// </summary>
        private void Connect(int serverPort, int clientPort, string serverSpecifier = null)
            {
            // The waits below come only after this lock is released.
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.portalV2.Start(null, serverSpecifier, "server", out serverPortal);
                // The client reference "server" or "client" given here is what IRemoteStatusUp
                // uses to choose which event to set.
                cynotor.ng.portalV2.signaling.Start(serverPortal, (IRemoteStatus)this, "server", out serverSignal);
                cynotor.ng.portalV2.StartAcceptingSessions(serverPortal, this);
                cynotor.ng.portalV2.AddTcpServer(serverPortal, serverPort, "127.0.0.1");
                cynotor.ng.portalV2.Start(null, "client", out clientPortal);
                cynotor.ng.portalV2.signaling.Start(clientPortal, (IRemoteStatus)this, "client", out clientSignal);
                cynotor.ng.portalV2.StartAcceptingSessions(clientPortal, this);
                // The client dials clientPort, which is either the server's own port or a relay in
                // front of it.
                cynotor.ng.portalV2.AddTcpClient(clientPortal, "127.0.0.1", clientPort);
                }
            Assert.True(clientSeesUp.WaitOne(15000), "client sees the server up");
            Assert.True(serverSeesUp.WaitOne(15000), "server sees the client up");
            }

        /// <summary>
        /// Cancels the signaling on each portal before cancelling the portals themselves.
        /// </summary>
        private void Close()
            {
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.portalV2.signaling.Cancel(ref clientSignal);
                cynotor.ng.portalV2.signaling.Cancel(ref serverSignal);
                cynotor.ng.portalV2.Cancel(ref clientPortal);
                cynotor.ng.portalV2.Cancel(ref serverPortal);
                }
            }

        [Fact]
        public void SessionGetsTheServersReply()
            {
            // The same free port is used for both sides, so the client dials the server directly.
            int port = Connections.Peer.FreePort();
            Connect(port, port);
            object session;
            lock (cynotor.ng.synchronization)
                cynotor.ng.portalV2.StartSessionV2(clientPortal, PortalTestMessage.With("ping"), this, null, out session);
            Assert.True(clientDone.WaitOne(15000));
            // Close runs before the assertions, so a failed check still leaves no portal running.
            Close();
            Assert.Equal("ping", receivedText);
            Assert.Null(failure);
            Assert.Equal("pong to ping", reply);
            }

        [Fact]
        public void SyncSessionByInstanceSpecifierReachesOnlyThatInstance()
            {
            int port = Connections.Peer.FreePort();
            Connect(port, port, "site-a");
            // The server answers only as "site-a", so a session aimed at "site-b" is expected to
            // fail.
            bool other = SyncSession.Run(clientPortal, "site-b", PortalTestMessage.With("b"));
            var message = PortalTestMessage.With("a");
            // The synchronous run writes the reply back into the message it was given, which the
            // last assertion reads.
            bool ok = SyncSession.Run(clientPortal, "site-a", message);
            Close();
            Assert.False(other);
            Assert.True(ok);
            Assert.Equal("pong to a", message.m_cText.m_sText.Value);
            }

        [Fact]
        public void ServerGoingAwayFailsOpenSessions()
            {
            answerRequests = false;
            int port = Connections.Peer.FreePort(), relayPort = Connections.Peer.FreePort();
            // The client dials through a relay whose Dispose drops the link, as a server that goes away would.
            var relay = new Config004.ConfigTests.Relay("127.0.0.1", relayPort, port);
            Connect(port, relayPort);
            object session;
            lock (cynotor.ng.synchronization)
                cynotor.ng.portalV2.StartSessionV2(clientPortal, PortalTestMessage.With("hold"), this, null, out session);
            // Waits until the server holds the session, so the link drops while the session is
            // still open.
            Assert.True(serverGotSession.WaitOne(15000));
            relay.Dispose();
            Assert.True(clientDone.WaitOne(15000));
            Close();
            Assert.NotNull(failure);
            Assert.Null(reply);
            }

        /// <summary>
        /// A subscriber that cancels its signaling inside IRemoteStatusDown, as 005's PControl sessions do when they fail,
        /// leaves the next subscriber of the portal still told.
        /// </summary>
        [Fact]
        public void SubscriberCancellingInRemoteStatusDownLeavesTheNextOneTold()
            {
            int port = Connections.Peer.FreePort(), relayPort = Connections.Peer.FreePort();
            var relay = new Config004.ConfigTests.Relay("127.0.0.1", relayPort, port);
            Connect(port, relayPort);
            // Both subscribe to signaling on the client portal, and the first one cancels its own
            // subscription from inside its down callback.
            var cancelling = new Subscriber { CancelOnDown = true };
            var next = new Subscriber();
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.portalV2.signaling.Start(clientPortal, cancelling, null, out cancelling.Signal);
                cynotor.ng.portalV2.signaling.Start(clientPortal, next, null, out next.Signal);
                }
            relay.Dispose();
            Assert.True(cancelling.Down.WaitOne(15000));
            // The result is asserted only after cleanup, so a failure still closes the portals.
            bool told = next.Down.WaitOne(5000);
            lock (cynotor.ng.synchronization)
                cynotor.ng.portalV2.signaling.Cancel(ref next.Signal);
            Close();
            Assert.True(told);
            }

        /// <summary>
        /// Once the machine distribution size is deleted, a later change of the global size is the size in effect.
        /// </summary>
        [Fact]
        public void GlobalSizeChangeAfterMachineSizeDeletedIsReported()
            {
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            var ng = typeof(cynotor).Assembly;
            // Portal and FetchDistributionSize are created through non-public constructors, and
            // the fetcher's _Itf field is pointed at the portal so the size it settles on lands
            // there.
            object portal = Activator.CreateInstance(typeof(Portal), true);
            object fetch = Activator.CreateInstance(ng.GetType("Cynotor.Ng.PortalV2.Private.FetchDistributionSize", true), true);
            fetch.GetType().GetField("_Itf", flags).SetValue(fetch, portal);
            // Creates a named internal bind set and sets its DistributionSize.
            Func<string, int, object> bindSet = (type, size) =>
                {
                object set = Activator.CreateInstance(ng.GetType("Cynotor.Ng.PortalV2.Private." + type, true), true);
                set.GetType().GetProperty("DistributionSize").SetValue(set, size);
                return set;
                };
            // Invokes the named ISubScribe callback for the sets' type with null references, the
            // machine-system location and the key "distribution", followed by the bind sets; for
            // Changed, that is the old set and then the new one.
            Action<string, object[]> tell = (callback, sets) =>
                typeof(Cynotor.Ng.ConfigurationV2.ISubScribe<>).MakeGenericType(sets[0].GetType()).GetMethod(callback)
                    .Invoke(fetch, new object[] { null, null, Cynotor.Ng.ConfigurationV2.EConfigLocation.MACHINE_SYSTEM, "distribution" }.Concat(sets).ToArray());
            // Machine size 2 is added and then deleted, after which the global size changes from 1
            // to 3; the portal's size is expected to end at 3.
            object machine = bindSet("MachineDistributionBindSet", 2);
            tell("ISubScribe_New", new[] { machine });
            tell("ISubScribe_Deleted", new[] { machine });
            tell("ISubScribe_Changed", new[] { bindSet("GlobalDistributionBindSet", 1), bindSet("GlobalDistributionBindSet", 3) });
            Assert.Equal(3, typeof(Portal).GetProperty("m_iDistributionSize", flags).GetValue(portal));
            }

        /// <summary>
        /// A minimal remote-status listener whose Down event records that it was told the link went
        /// down.
        /// </summary>
        private class Subscriber : IRemoteStatus
            {
            public object Signal;
            public bool CancelOnDown;
            public readonly ManualResetEvent Down = new ManualResetEvent(false);

            void IRemoteStatus.IRemoteStatusUp(object SystemReference, object ClientReference) { }

            void IRemoteStatus.IRemoteStatusDown(object SystemReference, object ClientReference)
                {
                // Down is set first; the optional cancel of its own signaling then runs inside the
                // callback, which is the case the test exercises.
                Down.Set();
                if (CancelOnDown)
                    cynotor.ng.portalV2.signaling.Cancel(ref Signal);
                }
            }

        /// <summary>
        /// Decodes the request, records its text, hands back a ServerSide session and signals that
        /// the server holds the session. Only when answerRequests is true does it stop the session
        /// with "pong to" plus the text.
        /// </summary>
        void ISessionAccepter.ISessionAccepterNewSession(object SystemReferencePortal, object ClientReferencePortal, object SystemReferenceSession, CBinaryField Message, out ISession ISession, ref object ClientReferenceSession)
            {
            var request = new PortalTestMessage();
            request.Decode(Message);
            receivedText = request.m_cText.m_sText.Value;
            // The out parameter must be assigned on every path, including when the session is left
            // open.
            ISession = new ServerSide();
            serverGotSession.Set();
            if (answerRequests)
                cynotor.ng.portalV2.session.Stop(SystemReferenceSession, PortalTestMessage.With("pong to " + receivedText));
            }

        /// <summary>
        /// Server-side events go to these empty handlers, so they never touch the reply, the
        /// failure or clientDone, which the client-side handlers below set.
        /// </summary>
        private class ServerSide : ISession
            {
            void ISession.ISessionFailed(object SystemReference, object ClientReference, string sError) { }
            void ISession.ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message) { }
            void ISession.ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message) { }
            }

        void ISession.ISessionFailed(object SystemReference, object ClientReference, string sError)
            {
            failure = sError;
            clientDone.Set();
            }

        void ISession.ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message)
            {
            var answer = new PortalTestMessage();
            answer.Decode(Message);
            reply = answer.m_cText.m_sText.Value;
            clientDone.Set();
            }

        void ISession.ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message)
            {
            }

        /// <summary>
        /// Sets serverSeesUp when the signaling was started with "server" as its client reference,
        /// and clientSeesUp otherwise.
        /// </summary>
        void IRemoteStatus.IRemoteStatusUp(object SystemReference, object ClientReference)
            {
            (ClientReference as string == "server" ? serverSeesUp : clientSeesUp).Set();
            }

        void IRemoteStatus.IRemoteStatusDown(object SystemReference, object ClientReference)
            {
            }
        }
    }
