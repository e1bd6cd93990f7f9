/*
 * Receives a new distribution number together with its priority.
 */
namespace Cynotor.Ng.PortalV2.Private
{
    internal interface IFetchDistribution
    {
        void NewDistribution(int iDistribution, int Priority);
    }
}
