using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Portal.Client;
using Cynotor.Ng.Portal.Server;
using Xunit;

namespace Cynotor.Tests
    {
    /// <summary>
    /// The legacy portal (Portal.PortalClient / PortalServer) in this process. Nothing in the
    /// framework starts it, and its distribution settings and connection bindings come from the
    /// management service, so the test starts it and hands those settings over itself, through
    /// the interfaces ConfigurationV2 would call.
    /// </summary>
    public class PortalV1Tests : IPortalServerStatus, IPortalServerMessages, IPortalClient, IClientSession
        {
        private static readonly Assembly framework = typeof(cynotor).Assembly;
        private static object portal;
        private readonly ManualResetEvent portalUp = new ManualResetEvent(false);
        private readonly ManualResetEvent stopped = new ManualResetEvent(false);
        private string request, reply;

        private static object Internal(string type, Dictionary<string, object> values)
            {
            Type t = framework.GetType(type, true);
            object o = Activator.CreateInstance(t, true);
            foreach (var value in values)
                t.GetProperty(value.Key).SetValue(o, value.Value);
            return o;
            }

        /// <summary>Calls method of the interface named itf (type argument arg for ISubScribe) on target.</summary>
        private static void Call(object target, string itf, string arg, string method, params object[] args)
            {
            Type i = target.GetType().GetInterfaces().First(x => x.Name == itf && (arg == null || x.GetGenericArguments()[0] == framework.GetType(arg)));
            lock (cynotor.ng.synchronization)
                i.GetMethod(method).Invoke(target, args);
            }

        private static void Deliver(object target, string key, object binding)
            {
            Call(target, "ISubScribe`1", binding.GetType().FullName, "ISubScribe_New", null, null, EConfigLocation.MACHINE_SYSTEM, key, binding);
            }

        public PortalV1Tests()
            {
            Framework.Start();
            lock (typeof(PortalV1Tests))
                {
                if (portal != null)
                    return;
                portal = framework.GetType("Cynotor.Ng.Portal.Portal").GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                portal.GetType().GetMethod("Init").Invoke(portal, null);
                object server = portal.GetType().GetField("server").GetValue(portal);
                object client = portal.GetType().GetField("client").GetValue(portal);
                // This machine: distribution 0 of 1.
                Call(server, "IFetchDistribution", null, "NewDistribution", 0);
                Call(server, "IFetchDistributionSize", null, "NewDistributionSize", 1);
                Deliver(client, "distribution", Internal("Cynotor.Ng.Portal.Private.MachineDistributionBindSet", new Dictionary<string, object> { { "Distribution", 0 } }));
                Deliver(client, "distribution", Internal("Cynotor.Ng.Portal.Private.GlobalDistributionBindSet", new Dictionary<string, object> { { "DistributionSize", 1 } }));
                }
            }

        [Fact]
        public void ClientSessionGetsTheServersReply()
            {
            int port = Connections.Peer.FreePort();
            Deliver(cynotor.ng.connections.configured, "connections\\tcp\\server", Internal("Cynotor.Ng.Connections.Configured.Private.ServerBinding", new Dictionary<string, object> {
                { "RegistrationKey", "v1s" }, { "Name", "portalv1server" }, { "Port", port }, { "EndpointAddress", "127.0.0.1" },
                { "DataProtocol", DataProtocol.Cynotor }, { "sslServerCertificateName", "" }, { "allowedClientCertificates", "" } }));
            Deliver(cynotor.ng.connections.configured, "connections\\tcp\\links", Internal("Cynotor.Ng.Connections.Configured.Private.ClientBinding", new Dictionary<string, object> {
                { "RegistrationKey", "v1c" }, { "Name", "portalv1client" }, { "EndpointAddress", "127.0.0.1" }, { "Port", port },
                { "DataProtocol", DataProtocol.Cynotor }, { "sslClientCertificate", "" } }));

            var portalServer = (PortalServer)portal.GetType().GetField("server").GetValue(portal);
            var portalClient = (PortalClient)portal.GetType().GetField("client").GetValue(portal);
            Assert.True(portalServer.Register<PortalTestMessage>("portalv1server", this, this));
            portalServer.Enable("portalv1server");
            Assert.True(portalClient.Register<PortalTestMessage>("portalv1client", this, null));
            Assert.True(portalUp.WaitOne(15000), "client portal up");

            ClientSession session;
            Assert.True(portalClient.SessionStart("portalv1client", PortalTestMessage.With("v1"), this, false, null, out session));
            Assert.True(stopped.WaitOne(15000));
            Assert.Equal("v1", request);
            Assert.Equal("pong to v1", reply);
            }

        void IPortalServerMessages.SessionStart(CMessage message, ServerSession session)
            {
            request = ((PortalTestMessage)message).m_cText.m_sText.Value;
            session.Stop(PortalTestMessage.With("pong to " + request));
            }

        void IClientSession.SessionStopped(ClientSession session, CMessage message)
            {
            reply = message == null ? null : ((PortalTestMessage)message).m_cText.m_sText.Value;
            stopped.Set();
            }

        void IClientSession.SessionFailed(ClientSession session, string sFailReason) { stopped.Set(); }
        void IClientSession.Message(ClientSession session, CMessage message) { }
        void IPortalClient.PortalUp() { portalUp.Set(); }
        void IPortalClient.PortalDown() { }
        void IPortalClient.Connected(Cynotor.Ng.Portal.Client.PortalConnection connection) { }
        void IPortalClient.Disconnected(Cynotor.Ng.Portal.Client.PortalConnection connection) { }
        void IPortalClient.ConnectionStatus(Cynotor.Ng.Portal.Client.PortalConnection connection, Cynotor.Ng.Portal.Client.PortalInfo portalInfo) { }
        void IPortalServerMessages.Notification(CMessage message, Cynotor.Ng.Portal.Server.PortalConnection connection) { }
        void IPortalServerStatus.Connected(Cynotor.Ng.Portal.Server.PortalConnection portalConnection) { }
        void IPortalServerStatus.Disconnected(Cynotor.Ng.Portal.Server.PortalConnection portalConnection) { }
        void IPortalServerStatus.ConnectStatus(Cynotor.Ng.Portal.Server.PortalConnection portalConnection, Cynotor.Ng.Portal.Server.PortalInfo portalInfo) { }
        void IPortalServerStatus.ServerUp(string sRegistrationKeyName, IPEndPoint endpoint) { }
        void IPortalServerStatus.ServerDown(string sRegistrationKeyName) { }
        void IPortalServerStatus.PortalCreated() { }
        void IPortalServerStatus.DisableCompleted() { }
        }
    }
