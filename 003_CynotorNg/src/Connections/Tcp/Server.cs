using System;
using System.Net.Sockets;
using System.Net;
using System.Collections; // queue

namespace Cynotor.Ng.Connections.Tcp
{
    /// <summary>
    /// TCP Server.
    /// </summary>
    public interface Server
    {
        /// <summary>
        /// The three overloads differ only in how the listening address is given: a port only, a
        /// host string with a port, or an EndPoint. Cancel keeps existing connections unless
        /// stopConnections is true.
        /// </summary>
        void Start(IServer interFace, object clientReference, out object systemReference, int port, DataProtocol dataProtocol, string displayName = "");
        void Start(IServer interFace, object clientReference, out object systemReference, string endPoint, int port, DataProtocol dataprotocol, string displayName = "");
        void Start(IServer interFace, object clientReference, out object systemReference, System.Net.EndPoint endPoint, DataProtocol dataprotocol, string displayName = "");
        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReference.
        /// </summary>
        void Cancel(object systemReference,Boolean stopConnections = false);

        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReference. The systemReference 'll get a zero.
        /// </summary>
        void Cancel(ref object systemReference,Boolean stopConnections = false);
    }
}
