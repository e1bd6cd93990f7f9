/*
 * Public HTTP server entry point. Start creates a ServerInstance and returns it as the opaque
 * server reference, which Cancel and Write later cast back. Each incoming request carries a
 * RequestReference, and Respond uses it to send one reply through the owning instance. Methods
 * that take a reference throw a plain Exception when it has the wrong type.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Cynotor.Ng.Connections.Http.Server.Private
{
    internal class ServerImplementation : Server
    {
        public readonly static ServerImplementation Instance = new ServerImplementation();

        public void Start(IServer interfaceHttpServer, Object clientReference, out Object systemReferenceServer, int listenport, string certificateNameToUse = null, IEnumerable<string> allowThisClientCertificatesOnly = null)
        {
            ServerInstance serverInstance = new ServerInstance();
            systemReferenceServer = serverInstance;
            serverInstance.Start(interfaceHttpServer, clientReference, listenport, certificateNameToUse, allowThisClientCertificatesOnly);
        }

        public void Start(IServer interfaceHttpServer, Object clientReference, out Object systemReferenceServer, string configuredConnectionName)
        {
            ServerInstance serverInstance = new ServerInstance();
            systemReferenceServer = serverInstance;
            serverInstance.Start(interfaceHttpServer, clientReference, configuredConnectionName);
        }

        public void Cancel(Object systemReferenceServer)
        {
            ServerInstance serverInstance = systemReferenceServer as ServerInstance;
            if (serverInstance == null)
            {
                throw new Exception("Supplied reference appears not to be a valid HttpServer systemreference");
            }

            serverInstance.Cancel();
        }

        public void Cancel(ref Object systemReferenceServer)
        {
            Cancel(systemReferenceServer);
            systemReferenceServer = null;
        }

        public void Write(Object systemReferenceServer, Connection connection, Response response)
        {
            ServerInstance serverInstance = systemReferenceServer as ServerInstance;
            if (serverInstance == null)
            {
                throw new Exception("Supplied reference appears not to be a valid HttpServer systemreference");
            }

            serverInstance.Write(connection, response);
        }

        public void Respond(Object systemReferenceRequest, Response response)
        {
            RequestReference requestReference = systemReferenceRequest as RequestReference;
            if (requestReference == null)
            {
                throw new Exception("Supplied reference appears not be a valid ReferenceRequest");
            }

            // serverInstance is cleared after the first reply, so a second Respond on the same
            // reference throws.
            if (requestReference.serverInstance == null) // response already given
            {
                throw new Exception("You tried to respond more than once??");
            }
            requestReference.serverInstance.Write(requestReference.connection, response);

            // Cleared only after Write returns, so if Write throws, the reference can still be
            // used to respond.
            requestReference.serverInstance = null;
        }

        /// <summary>
        /// Works before or after Respond, since only serverInstance is cleared and connection stays
        /// set.
        /// </summary>
        public IPEndPoint QueryEndPoint(object systemReferenceRequest)
        {
            RequestReference requestReference = systemReferenceRequest as RequestReference;
            if (requestReference == null)
            {
                throw new Exception("Supplied reference appears not be a valid ReferenceRequest");
            }

            return requestReference.connection.EndPoint;
        }
    }
}
