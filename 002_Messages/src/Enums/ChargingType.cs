/*
 * Charging modes nested in a static class; Default is 0, so an unset field reads as Default, while
 * Error and Disabled are negative.
 */
namespace Messages.Enums
{
    public static class ChargingType
    {
        public enum EChargingType
        {
            Error       = -666,
            Disabled    = -1,
            Default     = 0,
            Action      = 1,
            FreeDays    = 2,
            Demo        = 3,
        }
    }
}
