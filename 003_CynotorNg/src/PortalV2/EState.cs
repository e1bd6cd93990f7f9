/*
 * Up/down flag; eDown is zero, so an unset value reads as down.
 */
namespace Cynotor.Ng.PortalV2
{
    public enum EState
    {
        eDown = 0,
        eUp = 1,
    }
}
