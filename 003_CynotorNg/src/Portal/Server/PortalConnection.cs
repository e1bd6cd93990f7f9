/*
 * Holds the identity of one configured portal connection: its name and registration key, both
 * lower-cased, and its local and remote IP endpoints. All four values are read once in the
 * constructor from an opaque system connection object through the configured-connection accessors
 * and stay fixed after that. Only UserReference can be changed by callers.
 */
using System;
using System.Net;

namespace Cynotor.Ng.Portal.Server
{
    public class PortalConnection
    {
        string _sConnectionName;
        string _sRegistrationKey;
        IPEndPoint _localEndPoint;
        IPEndPoint _remoteEndPoint;

        internal PortalConnection(object systemReferenceConnection)
        {
            // Lower-casing here means callers always see the key and the name in lower case,
            // whatever case the configuration uses.
            _sRegistrationKey = cynotor.ng.connections.configured.connection.RegistrationKey(systemReferenceConnection).ToLower();
            _sConnectionName = cynotor.ng.connections.configured.connection.Name(systemReferenceConnection).ToLower();
            _localEndPoint = cynotor.ng.connections.configured.connection.LocalEndPointIP(systemReferenceConnection);
            _remoteEndPoint = cynotor.ng.connections.configured.connection.RemoteEndPointIP(systemReferenceConnection);
        }

        /// <summary>
        /// When the object is collected, its string, endpoint and user references are dropped.
        /// </summary>
        ~PortalConnection()
        {
            _sRegistrationKey = null;
            _sConnectionName = null;
            _localEndPoint = null;
            _remoteEndPoint = null;
            UserReference = null;
        }

        public object UserReference { get; set; }

        public string RegistrationKey { get { return _sRegistrationKey; } }

        public string ConnectionName { get { return _sConnectionName; } }

        public IPEndPoint localEndpoint { get { return _localEndPoint; } }

        public IPEndPoint remoteEndpoint { get { return _remoteEndPoint;} }
                
        public override string ToString()
        {
            return string.Format("Portal connection {{{0}}}", _remoteEndPoint);
        }
    }
}
