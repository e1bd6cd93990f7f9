/*
 * Callback for a new configured connection; the client returns its IConnection and may set its own
 * reference for the link.
 */
namespace Cynotor.Ng.Connections.Configured
{
    public interface IConfigured
    {
        void Connected(object systemReferenceConfigured, object clientReferenceServer, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection);
    }
}
