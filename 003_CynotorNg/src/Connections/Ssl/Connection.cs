/*
 * Operations on an established SSL connection, addressed by the system reference from
 * IClient.Success or IServer.Connected. They cover sending whole arrays or slices, cancel and
 * stop, watchdog control, swapping the callback and endpoint queries.
 */
using System.Net.Sockets;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;




namespace Cynotor.Ng.Connections.Ssl
{
    public interface Connection
    {
        /// <summary>
        /// Send bytes to.
        /// </summary>
        void Send(object SystemReference, byte[] data);
        /// <summary>
        /// Send bytes to.
        /// </summary>
        void Send(object SystemReference, byte[] data, int offset, int count);
        void Cancel(object SystemReference);
        void Cancel(ref object SystemReference);
        void Stop(object SystemReference);
        void Stop(ref object SystemReference);
        void DisableWatchdog(object SystemReference);
        /// <summary>
        /// Redirects this connection's data and stop callbacks to another IConnection.
        /// </summary>
        void SetInterface(object systemReference, IConnection interFace);
        string RemoteEndPoint(object systemReference);
        /// <summary>
        /// Remote and local endpoints as IPEndPoint, not as the text that RemoteEndPoint gives.
        /// </summary>
        System.Net.IPEndPoint RemoteEndPointIP(object systemReference);
        System.Net.IPEndPoint LocalEndPointIP(object systemReference);
    }
}
