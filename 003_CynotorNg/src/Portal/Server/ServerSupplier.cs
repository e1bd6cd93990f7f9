using System.Linq;

using System.Net;
using System.Net.Sockets;

using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.Messaging;

using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Portal.Server
{
    /// <summary>
    /// Callbacks from the portal server about messages that start something new.
    /// </summary>
    public interface IPortalServerMessages
    {
        // Notifies the server user that a notification is avaliable from a
        // client - this is only used when using notifications.
        void Notification(CMessage message, PortalConnection connection);

        // Notifies the server user that a new "server session" has been opened by a client.
        void SessionStart(CMessage message, ServerSession session);
    }
    /// <summary>
    /// Callbacks about the server's lifecycle and its clients.
    /// </summary>
    public interface IPortalServerStatus
    {
        // A client has been connected to the server.
        void Connected(PortalConnection portalConnection);

        // A client has been disconnected from the server - also the server could be disconnected such that
        // clients can reconnect to another server.
        void Disconnected(PortalConnection portalConnection);

        // After a connection has been made the server and the client recieve some information about how things
        // are set up. The client could use this information to select a different server.
        void ConnectStatus(PortalConnection portalConnection, PortalInfo portalInfo);

        // Called when the server has been started (listening for incomming client connections).
        void ServerUp(string sRegistrationKeyName, IPEndPoint endpoint);

        // Called when the server has been stopped.
        void ServerDown(string sRegistrationKeyName);

        // Signals that the portal server can be initialized for listening...
        void PortalCreated();

        // Indicates that the server shut down has completed.
        void DisableCompleted();
    }
    /// <summary>
    /// Callbacks for one server session.
    /// </summary>
    public interface IServerSession
    {
        // Notification from the server over to the user that the session has stopped - the
        // user has to take action her / him self.
        // The mesage can be passed in the StopSession call.
        void SessionStopped(CMessage mes);

        // A regular message from the client.
        void Message(CMessage mes);
        
    }
}
