/*
 * Pending here is 0 and Fraud is 80, unlike the 10 and 130 that EPaymentStatus uses.
 */
namespace Messages.Enums
{
    public enum EPurchaseStatus
    {
        Pending = 0,
        Ok = 20,
        Failed = 30,
        Chargeback = 60,
        Refund = 70,
        Fraud = 80        
    }
}
