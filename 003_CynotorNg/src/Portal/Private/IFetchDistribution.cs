/*
 * Internal callback delivering a newly fetched distribution number.
 */
namespace Cynotor.Ng.Portal.Private
{
    interface IFetchDistribution
    {
        void NewDistribution(int iDistribution);
    }
}
