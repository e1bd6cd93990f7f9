/*
 * Recurring kinds with Default at 0, then 10 and 12 to 16; value 11 names no member.
 */
namespace Messages.Enums
{
    public enum ERecurringType
    {
        Default = 0,
        EnableAutoRecharge = 10,
        AutoRecharge = 12,
        EasyRecharge = 13,
        InstantRecharge = 14,
        EnableEasyOrInstantRecharge = 15,
        EasyInstantEnableAutoRecharge = 16
    }
}
