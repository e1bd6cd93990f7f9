/*
 * Builds the configured-connection layer's internal binding objects by reflection and delivers or
 * changes them through ISubScribe, as configuration would. The class is both the IConfigured user
 * and the IConnection of every link. Each callback becomes a text event in one queue, which Next
 * takes in arrival order. Connected gives each link the reference "c0", "c1" and so on by arrival,
 * and stores its system reference in connections at that same index, so the tests can send on a
 * link and see which reference the data reaches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using Xunit;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Configured;

namespace Cynotor.Tests.Connections
    {
    /// <summary>
    /// Connections by configured name. The configuration is given locally: the test hands the
    /// client and server bindings ("connections\tcp\links", "connections\tcp\server") to the
    /// configured-connection layer through the ISubScribe interface that ConfigurationV2 feeds.
    /// </summary>
    public class ConfiguredTests : IConfigured, IConnection
        {
        /// <summary>
        /// Next blocks on this queue with a timeout, so a missing callback fails the test instead
        /// of hanging it.
        /// </summary>
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();
        private readonly List<object> connections = new List<object>();

        public ConfiguredTests()
            {
            Framework.Start();
            }

        public void Connected(object systemReferenceConfigured, object clientReferenceServer, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
            {
            interfaceConnection = this;
            // The reference is taken from the count before the Add below, so the first link is
            // "c0" and the second "c1"; Data and Stopped events start with it.
            clientReferenceConnection = "c" + connections.Count;
            connections.Add(systemReferenceConnection);
            events.Add("connected:" + cynotor.ng.connections.configured.connection.Name(systemReferenceConnection));
            }

        public void Data(object systemReference, object clientReference, byte[] data, int offset, int count) { events.Add(clientReference + " data:" + Encoding.UTF8.GetString(data, offset, count)); }
        public void Stopped(object systemReference, object clientReference, bool abnormal, string reason) { events.Add(clientReference + " stopped"); }

        private string Next()
            {
            string e;
            // The 10 s wait per event covers listening, dialling and delivery.
            Assert.True(events.TryTake(out e, 10000), "no event");
            return e;
            }

        /// <summary>A binding object as the configuration delivers it (internal class, values set by name).</summary>
        private static object Binding(string type, Dictionary<string, object> values)
            {
            // Passing true makes an unknown type name throw instead of returning null; the binding
            // classes are internal, so they are found by name in the framework's assembly.
            Type t = typeof(cynotor).Assembly.GetType("Cynotor.Ng.Connections.Configured.Private." + type, true);
            // The constructor may be non-public. Each dictionary key must match a property name
            // exactly, including case (for example "sslServerCertificateName").
            object binding = Activator.CreateInstance(t, true);
            foreach (var value in values)
                t.GetProperty(value.Key).SetValue(binding, value.Value);
            return binding;
            }

        private static void Deliver(string key, object binding)
            {
            // The interface is closed over the binding's runtime type, because the internal
            // binding type cannot be named in test code.
            Type itf = typeof(ISubScribe<>).MakeGenericType(binding.GetType());
            lock (cynotor.ng.synchronization)
                itf.GetMethod("ISubScribe_New").Invoke(cynotor.ng.connections.configured, new object[] { null, null, EConfigLocation.MACHINE_SYSTEM, key, binding });
            }

        private static void Change(string key, object oldBinding, object newBinding)
            {
            // Old and new bindings here are of the same type, so closing over the new one's type
            // also fits the old.
            Type itf = typeof(ISubScribe<>).MakeGenericType(newBinding.GetType());
            lock (cynotor.ng.synchronization)
                itf.GetMethod("ISubScribe_Changed").Invoke(cynotor.ng.connections.configured, new object[] { null, null, EConfigLocation.MACHINE_SYSTEM, key, oldBinding, newBinding });
            }

        /// <summary>
        /// Both bindings built by this helper carry RegistrationKey "s1", so in the rename test
        /// only Name differs between old and new.
        /// </summary>
        private static object ServerBinding(string name, int port)
            {
            return Binding("ServerBinding", new Dictionary<string, object> {
                { "RegistrationKey", "s1" }, { "Name", name }, { "Port", port }, { "EndpointAddress", "127.0.0.1" },
                { "DataProtocol", DataProtocol.Cynotor }, { "sslServerCertificateName", "" }, { "allowedClientCertificates", "" } });
            }

        /// <summary>
        /// A server binding changed to another connection name takes its port along: the old
        /// name's listener stops and the new name serves the port.
        /// </summary>
        [Fact]
        public void RenamedServerBindingMovesTheListener()
            {
            int port = Peer.FreePort();
            // Appending the port gives names that differ from run to run along with the port.
            string oldName = "OldLink" + port, newName = "NewLink" + port;
            object oldConfigured, newConfigured;
            lock (cynotor.ng.synchronization)
                {
                // Both names are in use before any binding arrives, so whichever name the binding
                // carries has a user to report to.
                cynotor.ng.connections.configured.Start(this, null, out oldConfigured, oldName);
                cynotor.ng.connections.configured.Start(this, null, out newConfigured, newName);
                }
            object before = ServerBinding(oldName, port);
            Deliver("connections\\tcp\\server", before);
            // The change keeps port and key and swaps only the name.
            Change("connections\\tcp\\server", before, ServerBinding(newName, port));

            // A plain socket connect is enough: the single event must name newName, which shows
            // the port now belongs to the renamed binding.
            using (new System.Net.Sockets.TcpClient("127.0.0.1", port))
                Assert.Equal("connected:" + newName, Next());
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.connections.configured.Cancel(ref oldConfigured);
                cynotor.ng.connections.configured.Cancel(ref newConfigured);
                }
            }

        [Fact]
        public void ConfiguredNameIsServedAndDialled()
            {
            int port = Peer.FreePort();
            // The server binding is delivered before the name is started; the client binding below
            // only arrives afterwards.
            Deliver("connections\\tcp\\server", Binding("ServerBinding", new Dictionary<string, object> {
                { "RegistrationKey", "s1" }, { "Name", "TestLink" }, { "Port", port }, { "EndpointAddress", "127.0.0.1" },
                { "DataProtocol", DataProtocol.Cynotor }, { "sslServerCertificateName", "" }, { "allowedClientCertificates", "" } }));

            object configured;
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.configured.Start(this, null, out configured, "TestLink");

            // A binding that arrives while the name is in use is started at once.
            Deliver("connections\\tcp\\links", Binding("ClientBinding", new Dictionary<string, object> {
                { "RegistrationKey", "c1" }, { "Name", "TestLink" }, { "EndpointAddress", "127.0.0.1" }, { "Port", port },
                { "DataProtocol", DataProtocol.Cynotor }, { "sslClientCertificate", "" } }));
            // Two connects follow, one accepted by the listener and one dialled by the client
            // binding. Both are named TestLink, so their order does not matter.
            Assert.Equal("connected:TestLink", Next());
            Assert.Equal("connected:TestLink", Next());

            // connections[0] is the link that connected first; the text must arrive on the other
            // end, which got reference "c1".
            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.configured.connection.Send(connections[0], Encoding.UTF8.GetBytes("over the link"));
            Assert.Equal("c1 data:over the link", Next());

            lock (cynotor.ng.synchronization)
                cynotor.ng.connections.configured.Cancel(ref configured);
            // EndsWith is used because the stopped link may be reported as "c0" or "c1".
            Assert.EndsWith("stopped", Next());
            }
        }
    }
