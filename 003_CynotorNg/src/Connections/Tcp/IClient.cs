/*
 * Outcome of a TCP client connect: on success the client returns an IConnection and may set its
 * connection reference; otherwise it gets a description.
 */
namespace Cynotor.Ng.Connections.Tcp
{
    public interface IClient
    {
        void Success(object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection);
        void Failed(object systemReferenceClient, object clientReferenceClient, string description);
    }
}
