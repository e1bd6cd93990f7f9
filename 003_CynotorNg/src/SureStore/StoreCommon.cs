/*
 * Host usage codes 101 to 103 and an interface through which a host reports its EHostUsage.
 */
namespace Cynotor.Ng.SureStore
{
    public enum EHostUsage
    {
        eStoreHostUsage_eContinue       = 101,
        eStoreHostUsage_eNoMore         = 102,
        eStoreHostUsage_eQuickBuddies   = 103
    };

    public interface HostUsage
    {
        EHostUsage GetHostUsage();
    };
}
