/*
 * Notifies the store server's owner when client connectivity goes up or down, passing back the
 * server handle and the client reference.
 */
namespace Cynotor.Ng.Connections.SureStore.Server
{
    /// <summary>
    /// Notice when client connects.
    /// </summary>
    public interface IConnectionStatus
    {
        void IConnectionStatus_Up(object systemReferenceServer, object clientReference);
        void IConnectionStatus_Down(object systemReferenceServer, object clientReference);
    }
}
