/*
 * Only Default exists, at 1, so default(EVoucherType) is 0 and names no member.
 */
namespace Messages.Enums
{
    public enum EVoucherType
    {
        Default = 1
    }
}
