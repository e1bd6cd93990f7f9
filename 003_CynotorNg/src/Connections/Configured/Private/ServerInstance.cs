/*
 * Runs one listener for a server binding and relays its connections to a consumer behind
 * IConfigured. Start stores the binding and, unless it is disabled, starts a TCP or SSL listener
 * with this object as callback. When a client connects, Connected wraps the transport handle in a
 * ConnectionInstance, passes it to the consumer, keeps the consumer's IConnection in
 * _ServerConnections and returns itself as the connection callback. Later Data and Stopped calls
 * are looked up by handle and forwarded with the wrapper in place of the raw handle, and Stopped
 * drops the entry.
 */
using System;
using System.Collections.Generic;

using log4net;

using Cynotor.Ng;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Tcp;
using Cynotor.Ng.Connections.Ssl;
using Cynotor.Ng.LogTrace;

using Cynotor.Ng.Connections.Configured.Connection.Private;

namespace Cynotor.Ng.Connections.Configured.Private
{
    /// <summary>
    /// Acts both as the listener callback for either transport and as the per-connection callback
    /// for every accepted connection, telling connections apart by their system reference.
    /// </summary>
    internal class ServerInstance : Tcp.IServer, Ssl.IServer, IConnection
    {
        private ServerBinding _ServerBinding = null;

        /// <summary>
        /// Listener handle filled by the transport's Start through an out parameter; Cancel checks
        /// it for null to know whether a listener was opened.
        /// </summary>
        private object _SystemReferenceServer = null;
        /// <summary>
        /// Opaque value passed unchanged to the transport's Start.
        /// </summary>
        private object _ClientReference = null;

        private IConfigured _ItfConfigured = null;

        /// <summary>
        /// Maps each live transport handle to the consumer's callback and the wrapper given to it;
        /// created on the first connection and shrunk as connections stop.
        /// </summary>
        private Dictionary<object, InterfaceAdmin> _ServerConnections = null;

        /// <summary>
        /// Must run before the other members, since it sets the fields PrivateStart and the
        /// callbacks read. A disabled binding is still stored, but no listener is opened, so Cancel
        /// then finds no handle to cancel.
        /// </summary>
        public void Start(IConfigured interfaceConfigured, object clientReference, ServerBinding serverBinding)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                this._ServerBinding = serverBinding;

                this._ClientReference = clientReference;

                this._ItfConfigured = interfaceConfigured;

                if (serverBinding.Disabled == false)
                {
                    this.PrivateStart();
                }
            }
        }

        /// <summary>
        /// Closes the listener through the transport chosen by the same UseSsl flag as at start,
        /// passing the field by ref to the transport. The binding is then cleared, so PrivateStart
        /// and Connected cannot run again until Start supplies a new one.
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                if (this._SystemReferenceServer != null)
                {
                    if (this._ServerBinding.UseSsl == true)
                    {
                        cynotor.ng.connections.ssl.server.Cancel(ref this._SystemReferenceServer, true);
                    }
                    else
                    {
                        cynotor.ng.connections.tcp.server.Cancel(ref this._SystemReferenceServer, true);
                    }
                }

                // Listener is canceled
                this._ServerBinding = null;
            }
        }

        /// <summary>
        /// Opens the listener for the stored binding. TCP gets the endpoint address object itself,
        /// while SSL gets its string form plus the server certificate name and the allowed client
        /// certificates.
        /// </summary>
        private void PrivateStart()
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                if (this._ServerBinding.UseSsl == true)
                {
                    // With no allowed-certificate list configured, null is passed as the list.
                    if (string.IsNullOrEmpty(this._ServerBinding.allowedClientCertificates))
                    {
                        cynotor.ng.connections.ssl.server.Start(this, this._ClientReference, out this._SystemReferenceServer, this._ServerBinding.sslServerCertificateName, this._ServerBinding.EndpointAddress.ToString(), this._ServerBinding.Port, this._ServerBinding.DataProtocol, this._ServerBinding.Name, null);
                    }
                    else
                    {
                        // The allowed certificates are split on ';' or ',' with empty pieces
                        // dropped, so "A;B,,C" becomes A, B and C.
                        cynotor.ng.connections.ssl.server.Start(this, this._ClientReference, out this._SystemReferenceServer, this._ServerBinding.sslServerCertificateName, this._ServerBinding.EndpointAddress.ToString(), this._ServerBinding.Port, this._ServerBinding.DataProtocol, this._ServerBinding.Name, this._ServerBinding.allowedClientCertificates.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries));
                    }
                }
                else
                {
                    cynotor.ng.connections.tcp.server.Start(this, this._ClientReference, out this._SystemReferenceServer, this._ServerBinding.EndpointAddress, this._ServerBinding.Port, this._ServerBinding.DataProtocol, this._ServerBinding.Name);
                }
            }
        }

        #region IServerCallback Implementierung

        /// <summary>
        /// Called by the TCP listener for each accepted connection.
        /// </summary>
        void Tcp.IServer.Connected(object systemReferenceServer, object clientReferenceServer, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                IConnection itfConnectionServer;
                // The wrapper carries the binding's key and name, so the consumer can tell which
                // binding the connection came from.
                ConnectionInstance connectionInstance = new ConnectionInstance(EConnectionClass.eTcp, systemReferenceConnection, this._ServerBinding.RegistrationKey, this._ServerBinding.Name);

                // Ueber das Interface rufen ...
                this._ItfConfigured.Connected(this, clientReferenceServer, connectionInstance, out itfConnectionServer, ref clientReferenceConnection);

                // The transport gets this object, not the consumer's interface, so its Data and
                // Stopped calls pass through here and can be translated to the wrapper.
                interfaceConnection = this;

                if (this._ServerConnections == null)
                {
                    this._ServerConnections = new Dictionary<object, InterfaceAdmin>();
                }

                // Registered only after the consumer's Connected returns; if that call throws, no
                // entry is added. Add throws if the same handle is already registered.
                this._ServerConnections.Add(systemReferenceConnection, new InterfaceAdmin { ConnectionInstance = connectionInstance, ItfConnection = itfConnectionServer });
            }
        }

        #endregion

        #region IServerCallback Ssl Implementierung

        /// <summary>
        /// Same steps as the TCP callback, except that the wrapper is marked eSsl so
        /// ConnectionImplementation routes its calls to the SSL API.
        /// </summary>
        void Ssl.IServer.Connected(object systemReferenceServer, object clientReferenceServer, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                IConnection itfConnectionServer;
                ConnectionInstance connectionInstance = new ConnectionInstance(EConnectionClass.eSsl, systemReferenceConnection, this._ServerBinding.RegistrationKey, this._ServerBinding.Name);

                // Ueber das Interface rufen ...
                this._ItfConfigured.Connected(this, clientReferenceServer, connectionInstance, out itfConnectionServer, ref clientReferenceConnection);

                interfaceConnection = this;

                if (this._ServerConnections == null)
                {
                    this._ServerConnections = new Dictionary<object, InterfaceAdmin>();
                }

                this._ServerConnections.Add(systemReferenceConnection, new InterfaceAdmin { ConnectionInstance = connectionInstance, ItfConnection = itfConnectionServer });
            }
        }

        #endregion

        #region IConnection Implementierung

        /// <summary>
        /// Forwards received bytes to the consumer registered for this handle, with the wrapper in
        /// place of the raw handle; data for a handle with no entry is dropped.
        /// </summary>
        void IConnection.Data(object systemReference, object clientReference, byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                InterfaceAdmin interfaceAdmin;

                if (this._ServerConnections.TryGetValue(systemReference, out interfaceAdmin))
                {
                    interfaceAdmin.ItfConnection.Data(interfaceAdmin.ConnectionInstance, clientReference, data, offset, count);
                }
            }
        }

        /// <summary>
        /// Forwards the stop and then removes the entry, so the consumer is told once and any later
        /// Data or Stopped for the handle is dropped.
        /// </summary>
        void IConnection.Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                InterfaceAdmin interfaceAdmin;

                if (this._ServerConnections.TryGetValue(systemReference, out interfaceAdmin))
                {
                    interfaceAdmin.ItfConnection.Stopped(interfaceAdmin.ConnectionInstance, clientReference, bAbnormal, abnormalReason);

                    this._ServerConnections.Remove(systemReference);
                }
            }
        }

        #endregion

        /// <summary>
        /// Keeps the consumer's callback together with the very wrapper the consumer received, so
        /// forwarded calls give the consumer the same object it got in Connected.
        /// </summary>
        private class InterfaceAdmin
        {
            public IConnection ItfConnection;
            public ConnectionInstance ConnectionInstance;
        }
    }
}
