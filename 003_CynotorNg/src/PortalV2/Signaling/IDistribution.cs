/*
 * Callbacks reporting that a given distribution number has gone up or down, with both references.
 */
namespace Cynotor.Ng.PortalV2.Signaling
{
    public interface IDistribution
    {
        void IDistributionUp(object SystemReference, object ClientReference, int iDistribution);
        void IDistributionDown(object SystemReference, object ClientReference, int iDistribution);
    }
}
