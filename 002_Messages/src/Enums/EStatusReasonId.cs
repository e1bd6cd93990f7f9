/*
 * Status reasons with NotSet at 0, values 9 to 22 in sequence, and two overrule reasons set apart
 * at 998 and 999; values 1 to 8 name no member.
 */
namespace Messages.Enums
{
    public enum EStatusReasonId
    {
        NotSet = 0,
        AlreadyLocked = 9,
        RejectByByPsp = 10,
        OnHoldByPsp = 11,
        OnHoldDueToIdentityCheck = 12,
        OnHoldDueToSuspiciousCheck = 13,
        CountryNotEnabled = 14,
        VelocityHitCustomerLock  = 15,
        VelocityHitDeviceLock = 16,
        RefundEthoca = 17,
        AirtimeChargeDiffers = 18,
        PincodeRequired = 19,
        PincodeIsNotValid = 20,
        PincodeCheckIsTemporaryBlocked = 21,
        PincodeCheckFailed = 22,

        RuleNotOverrulledException = 998,
        RuleOverruledByApplication = 999
    }
}
