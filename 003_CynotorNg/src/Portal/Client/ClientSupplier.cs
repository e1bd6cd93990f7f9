using System.Linq;
using System.Net.Sockets;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Portal;
using Cynotor.Ng.Portal.Client;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Portal.Client.Private;

namespace Cynotor.Ng.Portal.Client
{   
    /// <summary>
    /// Receives notifications that a server pushes over a portal connection.
    /// </summary>
    public interface IClientNotification
    {
        /// <summary>
        /// serverMessage holds the notification content.
        /// </summary>
        void ClientNotification(PortalConnection con, CMessage serverMessage);

    }
    /// <summary>
    /// Callbacks for a client session.
    /// </summary>
    public interface IClientSession
    {
        // Notofies the client from the protal that the session has been stopped. Sessions can
        // stopoped if the connection to the server goes down or if the "server" side stops the
        // session. 
        void SessionStopped(ClientSession session, CMessage message);

        // Notifies the new session from the portal that the session got a message from the server.
        void Message(ClientSession session, CMessage message);

        // Notifies the user that the session won't work (i.e. there is no server to server). This will in a
        // case where you actively stop a session right after starting this session. (it's a single threaded
        // user block operation)
        void SessionFailed(ClientSession session, string sFailReason);
      
    }
    /// <summary>
    /// Callbacks about the portal client's link to the servers.
    /// </summary>
    public interface IPortalClient
    {
        // A connection to the portal server was made.
        // (Strings can be requested at this point.)
        void Connected     (PortalConnection connection);
        
        // The connection to the portal server has been lost.
        void Disconnected(PortalConnection connection);

        // A new list of connection strings was fetched.
        void ConnectionStatus(PortalConnection connection, PortalInfo portalInfo);
       
        // A connection to the "best located" node / portalserver was made.
        // (Messages can be requested at this point)
        void PortalUp   ();

        // The connection to the previous "best located" node / portalserver has gone down...
        // It might be possible to make a new connection if more nodes are avaliable which 
        // in that case a PortalUp could be called after.
        void PortalDown ();
    }
}
