/*
 * Holds only NotUsed, which equals 0 and the default value.
 */
namespace Messages.Enums
{
    public enum EPaymentMethodType
    {
        NotUsed = 0
    }
}
