
/*
 * Starts a subscription to global, remote-status or distribution callbacks and returns a system
 * reference through out, which Cancel accepts. The remote-status and distribution forms also take
 * a portal reference; the ref form of Cancel lets the implementation change the caller's variable.
 */
namespace Cynotor.Ng.PortalV2.Signaling
{
    public interface Signaling
    {
        void Start(IGlobal IGlobal, object ClientReference, out object SystemReference);
        void Start(object SystemReferencePortal, IRemoteStatus IRemoteStatus, object ClientReference, out object SystemReference);
        void Start(object SystemReferencePortal, IDistribution IDistribution, object ClientReference, out object SystemReference);
        void Cancel(object SystemReference);
        void Cancel(ref object SystemReference);
    }
}
