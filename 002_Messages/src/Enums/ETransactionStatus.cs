namespace Messages.Enums
{
    /// <summary>
    /// Has no NotSet or Pending, unlike EPaymentStatus. The shared members do use the same numbers.
    /// </summary>
    public enum ETransactionStatus
    {
       New = 0, /*SP_NEW*/
       Success = 20, /*SP_SUCCESS*/
       Failed = 30, /*SP_FAILED*/
       Cancelled = 40, /*SP_CANCELLED*/
       Chargeback = 60, /*SP_CHARGEBACK*/
       Refund = 70, /*SP_REFUND*/
       Rejected = 90, /*SP_REJECTED*/
       Expired = 100, /*SP_EXPIRED*/
       Removed = 110, /*SP_REMOVED*/
       Unmatched = 120, /*SP_UNMATCHED*/
        Fraud = 130, /*SP_FRAUD*/
        OnHold = 140 /*SP_ONHOLD*/ 
    }
}
