/*
 * Implicit values run 0 to 3, so Success is the default value.
 */
namespace Messages.Enums
{
  public enum ESimplePaymentStatus
    {
        Success,
        Failed,
        Rejected,
        Unknown   
    }
}
