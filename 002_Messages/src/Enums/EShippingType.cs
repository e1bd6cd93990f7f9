/*
 * Shipping kinds 0 and 1; CallCredit is the default.
 */
namespace Messages.Enums
{
  public enum EShippingType
  {
      CallCredit = 0,
      CallCreditAndAirTime = 1
  };
}
