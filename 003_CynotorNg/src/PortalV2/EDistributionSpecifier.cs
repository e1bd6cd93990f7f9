/*
 * Ways a distribution can be chosen: user server, MD5 or modulo; eUserServer is zero.
 */
namespace Cynotor.Ng.PortalV2
{
    public enum EDistributionSpecifier
    {
        eUserServer = 0,
        eMD5 = 1,
        eModulo = 2,
    }
}
