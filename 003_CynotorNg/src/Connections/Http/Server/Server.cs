using System;
using System.Collections.Generic;
using System.Net; // IPEndPoint, DNS
using System.Net.Sockets; // socket
using System.Collections.Specialized; // name value collection
using System.Collections;

namespace Cynotor.Ng.Connections.Http.Server
{
    /// <summary>
    /// The first Start takes its port and certificate settings as arguments. Leaving both optional
    /// lists null adds no certificate filtering.
    /// </summary>
    public interface Server
    {

        /// <param name="certificateNameToUse">If specified the greatest not-expired certificate with this name will be used - probably SERIAL.CU is the safest bet.</param>
        /// <param name="allowThisClientCertificatesOnly">If specified only client certificates (to be supplied by a client) matching these SERIAL.CU values will be accepted</param>
        void Start(IServer interfaceServer, object clientReference, out object systemReferenceServer, int listenport, string certificateNameToUse = null, IEnumerable<String> allowThisClientCertificatesOnly = null);

        /// <summary>
        /// Takes the listening settings from a configured connection by name instead of from a port
        /// and certificate.
        /// </summary>
        void Start(IServer interfaceServer, object clientReference, out object systemReferenceServer, string configuredConnectionName);

        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReferenceServer.
        /// </summary>
        void Cancel(object systemReferenceServer);

        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReferenceServer. The systemReferenceServer will get a zero.
        /// </summary>
        void Cancel(ref object systemReferenceServer);

        /// <summary>
        /// systemReferenceRequest is the value delivered to IServer.IServerRequest. A request is
        /// answered by passing it here.
        /// </summary>
        void Respond(object systemReferenceRequest, Response response);

        IPEndPoint QueryEndPoint(Object systemReferenceRequest);
    }
}
