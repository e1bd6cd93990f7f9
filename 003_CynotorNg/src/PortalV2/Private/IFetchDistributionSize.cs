/*
 * Receives a new distribution size value.
 */
namespace Cynotor.Ng.PortalV2.Private
{
    internal interface IFetchDistributionSize
    {
        void NewDistributionSize(int iDistributionSize);
    }
}
