/*
 * Operations on an established TCP connection, addressed by its system reference: sending whole
 * arrays or slices, cancel and stop, watchdog control, swapping the callback and endpoint queries.
 */
using System.Net.Sockets;
using System.Net;

namespace Cynotor.Ng.Connections.Tcp
{
    public interface Connection
    {
        /// <summary>
        /// Send bytes to.
        /// </summary>
        void Send(object systemReference, byte[] data);
        /// <summary>
        /// Send bytes to.
        /// </summary>
        void Send(object systemReference, byte[] data, int offset, int count);
        void Cancel(object systemReference);
        void Cancel(ref object systemReference);
        void Stop(object systemReference);
        void Stop(ref object systemReference);
        void DisableWatchdog(object systemReference);
        /// <summary>
        /// Redirects this connection's data and stop callbacks to another IConnection.
        /// </summary>
        void SetInterface(object systemReference, IConnection interFace);
        string RemoteEndPoint(object systemReference);
        System.Net.IPEndPoint RemoteEndPointIP(object systemReference);
        System.Net.IPEndPoint LocalEndPointIP(object systemReference);
    }
}
