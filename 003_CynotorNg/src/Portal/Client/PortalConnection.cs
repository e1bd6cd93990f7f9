/*
 * Reads the registration key, connection name and both endpoints of one configured connection
 * once, in the constructor, so portal clients can log and report connection details; nothing
 * updates them later, so they stay a snapshot.
 */
using System.Net;
using System;

namespace Cynotor.Ng.Portal.Client
{
    //
    // Class implemented to provide enhanced connection logging and status details for
    // the portal clients
    //
    public class PortalConnection
    {
        //
        // Initialize config
        //
        public PortalConnection(object systemReferenceConnection)
        {
            // Key and name are stored lower-cased, so a key returned as "Orders" reads back as
            // "orders"; both lookups must return non-null strings or ToLower throws.
            _sRegistrationKey = cynotor.ng.connections.configured.connection.RegistrationKey(systemReferenceConnection).ToLower();
            _sConnectionName = cynotor.ng.connections.configured.connection.Name(systemReferenceConnection).ToLower();
            // Endpoints are stored exactly as the connection lookup returns them, with no
            // conversion.
            _localEndPoint = cynotor.ng.connections.configured.connection.LocalEndPointIP(systemReferenceConnection);
            _remoteEndPoint = cynotor.ng.connections.configured.connection.RemoteEndPointIP(systemReferenceConnection);
        }
        ~PortalConnection()
        {
            _sRegistrationKey = null;
            _sConnectionName = null;
            _localEndPoint = null;
            _remoteEndPoint = null;
        }
        //
        // Handle1... registrationkey
        //
        public string RegistrationKey { get { return _sRegistrationKey; } }
        /// <summary>
        /// Only the constructor and finalizer assign these fields.
        /// </summary>
        private string _sRegistrationKey;
        //
        // Handle2... remote instance name and port
        //
        public string ConnectionName { get { return _sConnectionName; } }
        private string _sConnectionName;
        //
        // Handle3... local endpoint
        //
        public IPEndPoint localEndpoint { get { return _localEndPoint; } }
        private IPEndPoint _localEndPoint;
        //
        // Handle4... remote endpoint
        //
        public IPEndPoint remoteEndpoint { get { return _remoteEndPoint; } }
        private IPEndPoint _remoteEndPoint;
    }
}
