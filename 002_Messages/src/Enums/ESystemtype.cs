/*
 * Implicit values run 0 to 3 by declaration order, with Unknown as the default.
 */
namespace Messages.Enums
{
    public enum ESystemtype
    {
        Unknown,
        PaymentServiceOld,
        PaymentServiceNGOld,
        PaymentServiceNG
    }
}
