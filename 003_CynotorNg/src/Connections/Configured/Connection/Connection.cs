/*
 * Operations on one configured connection, each addressed by the system reference that
 * IConfigured.Connected supplied: sending, cancelling or stopping, watchdog control, swapping the
 * callback interface, and querying endpoints, registration key and name.
 */
using System.Net;

namespace Cynotor.Ng.Connections.Configured.Connection
{
    public interface Connection
    {
        void Send(object systemReferenceConnection, byte[] data);
        void Send(object systemReferenceConnection, byte[] data, int offset, int count);
        void Cancel(object systemReferenceConnection);
        void Cancel(ref object systemReferenceConnection);
        void Stop(object systemReferenceConnection);
        void Stop(ref object systemReferenceConnection);
        void DisableWatchdog(object systemReferenceConnection);
        /// <summary>
        /// Replaces the IConnection that receives this connection's data and stop notices.
        /// </summary>
        void SetInterface(object systemReferenceConnection, IConnection interFace);

        /// <summary>
        /// e.g. connected with tcp: "127.0.0.1:4034"
        /// </summary>
        string RemoteEndPoint(object systemReferenceConnection);

        /// <summary>
        /// The remote endpoint as an IPEndPoint, not as the text that RemoteEndPoint gives.
        /// </summary>
        System.Net.IPEndPoint RemoteEndPointIP(object systemReferenceConnection);

        System.Net.IPEndPoint LocalEndPointIP(object systemReferenceConnection);

        string RegistrationKey(object systemReferenceConnection);

        /// <summary>
        /// The name of the connection.
        /// </summary>
        string Name(object systemReferenceConnection);
    }

    namespace Private
    {
        /// <summary>
        /// Transport kinds for configured connections: plain TCP, SSL or UDP.
        /// </summary>
        internal enum EConnectionClass { eTcp, eSsl, eUdp };
    }
}
