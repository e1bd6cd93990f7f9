/*
 * NotSet is -1, so the default 0 reads as Refund.
 */
namespace Messages.Enums
{
    public enum EReversalType
    {
        NotSet = -1,
        Refund = 0,
        Chargeback = 1,
        Fraud = 2,
    }
}
