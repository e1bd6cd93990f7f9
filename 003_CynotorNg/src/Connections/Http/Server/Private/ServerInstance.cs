/*
 * Adapts the HTTP listener to the caller's IServer. It owns one HttpServerInstance and receives
 * each parsed request through IHttpServer. It forwards each request with a new RequestReference
 * that remembers this instance and the request's connection for the later reply.
 */
using System;
using System.Collections.Generic;

namespace Cynotor.Ng.Connections.Http.Server.Private
{
    internal class ServerInstance : IHttpServer
    {
        private IServer _Interface;
        private HttpServerInstance _HtmlServer;

        public void Start(IServer interfaceServer, Object clientReference, int listenport, string certificateNameToUse = null, IEnumerable<string> allowThisClientCertificatesOnly = null)
        {
            _Interface = interfaceServer;
            _HtmlServer = new HttpServerInstance();
            _HtmlServer.Start(this, clientReference, certificateNameToUse, listenport, allowThisClientCertificatesOnly);
        }

        public void Start(IServer interfaceServer, Object clientReference, string configuredConnectionName)
        {
            _Interface = interfaceServer;
            _HtmlServer = new HttpServerInstance();
            _HtmlServer.Start(this, clientReference, configuredConnectionName);
        }

        /// <summary>
        /// Clearing _Interface first drops requests that arrive afterwards.
        /// HttpServerInstance.Cancel then closes tracked connections but not the listener, which
        /// only its Stop closes.
        /// </summary>
        public void Cancel()
        {
            _Interface = null;
            _HtmlServer.Cancel();
        }

        public void Write(Connection connection, Response response)
        {
            _HtmlServer.SendResponse(connection, response);
        }

        /// <summary>
        /// Requests that arrive after Cancel are dropped without any reply.
        /// </summary>
        void IHttpServer.IHttpServerRequestReceived(Object systemReferenceRequest, Object clientReference, Request reader)
        {
            if (_Interface != null)
            {
                RequestReference requestReference = new RequestReference();
                requestReference.serverInstance = this;
                requestReference.connection = reader.Connection;
                _Interface.IServerRequest(this, clientReference, requestReference, reader);
            }
        }
    }
}
