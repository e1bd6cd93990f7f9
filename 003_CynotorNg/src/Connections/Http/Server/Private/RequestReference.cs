/*
 * Pairs a request's owning server instance with its connection, for replying later.
 */
namespace Cynotor.Ng.Connections.Http.Server.Private
{
    internal class RequestReference
    {
        public ServerInstance serverInstance;
        public Connection connection;
    }
}
