/*
 * Internal callback delivering a newly fetched distribution size.
 */
namespace Cynotor.Ng.Portal.Private
{
    interface IFetchDistributionSize
    {
        void NewDistributionSize(int iDistributionSize);
    }
}
