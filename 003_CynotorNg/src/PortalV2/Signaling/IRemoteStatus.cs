/*
 * Callbacks telling the client that the remote side has gone up or down.
 */
namespace Cynotor.Ng.PortalV2.Signaling
{
    public interface IRemoteStatus
    {
        void IRemoteStatusUp(object SystemReference, object ClientReference);
        void IRemoteStatusDown(object SystemReference, object ClientReference);
    }
}
