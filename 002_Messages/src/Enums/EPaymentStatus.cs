namespace Messages.Enums
{
    /// <summary>
    /// The status codes go in steps of ten, and the trailing comments name matching constants. Keep
    /// the numbers as they are because they are shared across services.
    /// </summary>
    public enum EPaymentStatus
    {
        /// <summary>
        /// NotSet is -1, so a default instance reads New (0) and not NotSet.
        /// </summary>
        NotSet = -1, /*SP_NOT_SET*/
        New = 0, /*SP_NEW*/
        Pending = 10, /*SP_PENDING*/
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
        OnHold = 140, /*SP_ONHOLD*/
        Correction = 150 /*SP_CORRECTION*/
    }
}
