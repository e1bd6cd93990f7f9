/*
 * Increment and decrement notices, plus a stop notice carrying the connection's reference.
 */
namespace Cynotor.Ng.Connections.Http.Server
{
    public interface IConnection
    {
        void IConnection_Decrement();
        void IConnection_Increment();
        void IConnection_Stopped(object systemRefConnection);
    }
}
