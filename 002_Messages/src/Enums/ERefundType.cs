/*
 * Refund kinds are numbered 0 to 3, with NotSet as the default.
 */
namespace Messages.Enums
{
    public enum ERefundType
    {
        NotSet = 0,
        Internal = 1,
        RefundAtPSP = 2,
        RefundAtPSPWithFraud = 3
    }
}
