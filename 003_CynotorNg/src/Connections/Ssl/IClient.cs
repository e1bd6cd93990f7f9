/*
 * Outcome of an SSL client connect: on success the client returns an IConnection for data and may
 * set its connection reference; otherwise it gets a description.
 */
namespace Cynotor.Ng.Connections.Ssl
{
    public interface IClient
    {
        void Success(object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection);
        void Failed(object systemReferenceClient, object clientReferenceClient, string description);
    }
}
