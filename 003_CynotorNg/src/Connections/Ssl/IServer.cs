/*
 * Called for each accepted SSL connection; the handler returns its IConnection and may set its
 * reference.
 */
namespace Cynotor.Ng.Connections.Ssl
{
    public interface IServer
    {
        void Connected(object systemReferenceServer, object clientReferenceServer, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection);
    }
}
