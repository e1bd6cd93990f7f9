/*
 * Callbacks a server connection raises toward its owner. Session start, session messages and
 * remote session end arrive with a byte buffer, a length and the ServerSession they belong to,
 * while notifications carry the buffer and length with the ServerConnection. Connection-down
 * acknowledgement, disconnection and connect status are reported per ServerConnection, and the
 * last two also pass the PortalInfo.
 */
using System.Diagnostics.Eventing.Reader;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using Cynotor.Ng.Messaging;
namespace Cynotor.Ng.Portal.Server.Private
{
    internal interface IServerConnection
    {
        void ServerSessionStarted(byte[] buf, int iBufLen, ServerSession session);
        void ServerSessionMessage(byte[] buf, int iBufLen, ServerSession session);
        void RemoteSessionEndRcvd(byte[] buf, int iBufLen, ServerSession session);
        void NotificationReceived(byte[] buf, int iBufLen, ServerConnection ServerCon);
        void ConnectionDownAck(ServerConnection ServerCon);
        void Disconnected(ServerConnection ServerCon, PortalInfo portalInfo);
        void ConnectStatus(ServerConnection ServerCon, PortalInfo portalInfo);
    }
}
