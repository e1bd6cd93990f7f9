/*
 * Velocity server result codes are numbered 0 to 19 without gaps; Ok is 0, so a default value
 * reads as success, and ConditionHit is a result code that is not a failure.
 */
namespace Messages.Enums
{
    public enum EVelocityServerError
    {
        Ok = 0,
        UnspecifiedError = 1,
        MissingItemInformation = 2,
        MissingLockInformation = 3,
        NoItemFound = 4,
        NoEventsFound = 5,
        LockAlreadyAcquired = 6,
        ConditionHit = 7, /*not an error, just information*/
        AddEventError = 8,
        UnknownAction = 9,
        Standby = 10,
        ExceptionWhileParsing = 11,
        ExceptionOccurredOnStart = 12,
        ExceptionOccurredWhileExecuting = 13,
        FailOverModeNotChanged = 14,
        ArbitratorAlreadyRegistered = 15,
        SaveItemFailed = 16,
        GetItemFailed = 17,
        CreateItemFailed = 18,
        QueueTimeOut = 19
    }
}
