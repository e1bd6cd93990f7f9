/*
 * Holds fixed configuration numbers as explicitly valued enum members inside CBaseConfig, read for
 * example as (int)CBaseConfig.EConfig.GC_TCP_CONTROL_PORT, which gives 10550.
 */
namespace Messages
{
    public class CBaseConfig
    {
        public enum EConfig
        {
            GC_ETH_MAX_VLAN                   = 16,
            GC_ETH_MAX_IP_IN_VLAN             = 8,
            GC_TCP_CONTROL_PORT               = 10550,
        }
    }
}
