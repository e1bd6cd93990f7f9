/*
 * Notification client ids start at 1, so the default 0 names no member.
 */
namespace Messages.Enums
{
    public enum ENotificationClient
    {
        AutoRechargeSettingsServer = 1,
        AutoRechargeServer = 2,
    }
}
