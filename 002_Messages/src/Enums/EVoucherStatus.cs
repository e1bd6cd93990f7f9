/*
 * Implicit values run 0 to 2; Unused is 0 and is the default.
 */
namespace Messages.Enums
{
    public enum EVoucherStatus
    {
        Unused,
        Redeemed,
        Locked
    }
}
