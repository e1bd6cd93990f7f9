/*
 * Listens for HTTP or HTTPS connections over the framework's plain TCP, SSL or
 * configured-connection servers, and hands each accepted connection to a new Connection object.
 * The three Connected callbacks record each connection's system reference in _Connections.
 * Connection reports back through the IConnection members, which adjust the active-request counter
 * and drop finished connections. As a StoppableBase, it closes the listener in Stop, cancels
 * tracked connections in Cancel, and counts as stopped once the counter is back at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cynotor.Ng;
using Cynotor.Ng.Connections.Configured;
using Cynotor.Ng.Connections.Ssl;
using Cynotor.Ng.Connections.Tcp;
using Cynotor.Ng.Stoppable;

namespace Cynotor.Ng.Connections.Http.Server.Private
{
    public class HttpServerInstance : StoppableBase, Cynotor.Ng.Connections.Ssl.IServer, Cynotor.Ng.Connections.Tcp.IServer, IConfigured, Cynotor.Ng.Connections.Http.Server.IConnection
    {
        IHttpServer _ItfServer;
        Object _ClientReference;
        Object _SystemReferenceServer;
        /// <summary>
        /// Count of active requests, raised and lowered by Connection through IConnection;
        /// IsStopped and StopStatus read it.
        /// </summary>
        int _ConnectionCounter;
        string _CertificateName;
        /// <summary>
        /// System references of accepted connections that have not yet reported
        /// IConnection_Stopped; Cancel walks this list.
        /// </summary>
        List<Object> _Connections;
        /// <summary>
        /// Set in Start; Stop and Cancel use it to choose which transport to call.
        /// </summary>
        EMode _ConnectionMode;

        public HttpServerInstance() : base(UserStopLevel.First)
        {
            _Connections = new List<object>();
        }

        public void Start(IHttpServer interfaceServer, object clientReference, string certificateName, int listenPort, IEnumerable<string> allowThisClientCertificatesOnly)
        {
            _ItfServer = interfaceServer;
            _ClientReference = clientReference;
            _ConnectionCounter = 0;
            _CertificateName = certificateName;
            // A null certificate name selects plain TCP. Any other value, even an empty one,
            // selects SSL with that certificate, optionally limited to the listed client
            // certificates.
            if (_CertificateName == null)
            {
                _ConnectionMode = EMode.tcp;
                // This object is passed as both callback and client reference. The cast chooses
                // the Tcp.IServer interface, so the TCP server calls that Connected overload.
                cynotor.ng.connections.tcp.server.Start((Cynotor.Ng.Connections.Tcp.IServer)this, this, out _SystemReferenceServer, listenPort, DataProtocol.Raw, "Http_Server");
            }
            else
            {
                _ConnectionMode = EMode.ssl;
                cynotor.ng.connections.ssl.server.Start((Cynotor.Ng.Connections.Ssl.IServer)this, this, out _SystemReferenceServer, _CertificateName, listenPort, DataProtocol.Raw, "Https_Server", allowThisClientCertificatesOnly);
            }
        }

        /// <summary>
        /// Configured mode leaves _CertificateName as it was, so on a fresh instance InstanceName
        /// reports plain "HtmlServer".
        /// </summary>
        public void Start(IHttpServer interfaceServer, object clientReference, string configuredConnectionName)
        {
            _ItfServer = interfaceServer;
            _ClientReference = clientReference;
            _ConnectionCounter = 0;
            _ConnectionMode = EMode.configured;
            cynotor.ng.connections.configured.Start(this, this, out _SystemReferenceServer, configuredConnectionName);
        }

        public override string InstanceName
        {
            get 
            {
                if (_CertificateName == null)
                {
                    return "HtmlServer";
                }
                return "HtmlServer[" + _CertificateName + "]";
            }
        }

        /// <summary>
        /// Closes only the listener, through the transport recorded in _ConnectionMode; open
        /// connections are left to Cancel. It does nothing if Start produced no reference.
        /// </summary>
        public override void Stop()
        {
            if (_SystemReferenceServer != null)
            {
                switch (_ConnectionMode)
                {
                    case EMode.tcp:
                        cynotor.ng.connections.tcp.server.Cancel(ref _SystemReferenceServer, false);
                        break;
                    case EMode.ssl:
                        cynotor.ng.connections.ssl.server.Cancel(ref _SystemReferenceServer, false);
                        break;
                    case EMode.configured:
                        cynotor.ng.connections.configured.Cancel(ref _SystemReferenceServer);
                        break;
                    default:
                        break;
                }
            }
        }

        public enum EMode
        {
            tcp,
            ssl,
            configured
        }

        /// <summary>
        /// Stopped means no active requests, whether or not the listener or connections are still
        /// open.
        /// </summary>
        public override bool IsStopped
        {
            get { return _ConnectionCounter == 0; }
        }

        /// <summary>
        /// Example: counter 0 gives "stopped", 1 gives "1 request active" and 3 gives "3 requests
        /// active".
        /// </summary>
        public override string StopStatus
        {
            get
            {
                switch (_ConnectionCounter)
                {
                    case 0:
                        return "stopped";
                    case 1:
                        return "1 request active";
                    default:
                        return string.Format("{0} requests active", _ConnectionCounter);
                }
            }
        }

        public override void Cancel()
        {
            // Iterates a copy, so the loop stays valid if cancelling a connection leads to
            // IConnection_Stopped removing it from _Connections.
            foreach (Object systemReferenceConnection in _Connections.ToList())
            {
                switch (_ConnectionMode)
                {
                    case EMode.tcp:
                        cynotor.ng.connections.tcp.connection.Cancel(systemReferenceConnection);
                        break;
                    case EMode.ssl:
                        cynotor.ng.connections.ssl.connection.Cancel(systemReferenceConnection);
                        break;
                    case EMode.configured:
                        cynotor.ng.connections.configured.connection.Cancel(systemReferenceConnection);
                        break;
                    default:
                        break;
                }
            }

            _Connections.Clear();
        }

        /// <summary>
        /// Returns false for a null connection; otherwise the result comes from
        /// Connection.SendResponse.
        /// </summary>
        public bool SendResponse(Connection connection, Response responseToSend)
        {
            if (connection == null)
            {
                return false;
            }

            return connection.SendResponse(responseToSend);
        }
        /// <summary>
        /// The three Connected callbacks all do the same thing. Each records the connection and
        /// gives the transport a Connection bound to this server and the current mode, which
        /// becomes the connection's callback interface.
        /// </summary>
        void Cynotor.Ng.Connections.Ssl.IServer.Connected(Object systemReferenceServer, Object clientReferenceServer, Object systemReferenceConnection, out Cynotor.Ng.Connections.IConnection interfaceConnection, ref Object clientReferenceConnection)
        {
            _Connections.Add(systemReferenceConnection);
            interfaceConnection = new Connection(_ItfServer, this, _ClientReference, systemReferenceConnection, _ConnectionMode);
        }

        void Cynotor.Ng.Connections.Tcp.IServer.Connected(Object systemReferenceServer, Object clientReferenceServer, Object systemReferenceConnection, out Cynotor.Ng.Connections.IConnection interfaceConnection, ref Object clientReferenceConnection)
        {
            _Connections.Add(systemReferenceConnection);
            interfaceConnection = new Connection(_ItfServer, this, _ClientReference, systemReferenceConnection, _ConnectionMode);
        }

        void Cynotor.Ng.Connections.Configured.IConfigured.Connected(Object systemReferenceConfigured, Object clientReferenceServer, Object systemReferenceConnection, out Cynotor.Ng.Connections.IConnection interfaceConnection, ref Object clientReferenceConnection)
        {
            _Connections.Add(systemReferenceConnection);
            interfaceConnection = new Connection(_ItfServer, this, _ClientReference, systemReferenceConnection, _ConnectionMode);
        }

        #region Private.IConnection implementation
        /// <summary>
        /// Increment and Decrement must balance for IsStopped to become true.
        /// </summary>
        void Cynotor.Ng.Connections.Http.Server.IConnection.IConnection_Decrement()
        {
            _ConnectionCounter--;
        }

        void Cynotor.Ng.Connections.Http.Server.IConnection.IConnection_Increment()
        {
            _ConnectionCounter++;
        }

        /// <summary>
        /// Forgets a finished connection so that Cancel does not try it again.
        /// </summary>
        void Cynotor.Ng.Connections.Http.Server.IConnection.IConnection_Stopped(object systemRefConnection)
        {
            _Connections.Remove(systemRefConnection);
        }
        #endregion
    }
}
