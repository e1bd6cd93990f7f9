/*
 * NotPresent is 0, so an unset recurring status reads as NotPresent.
 */
namespace Messages.Enums
{
    public enum ERecurringStatus
    {
        NotPresent = 0,
        Enabled = 1,
        Disabled = 2
    }
}
