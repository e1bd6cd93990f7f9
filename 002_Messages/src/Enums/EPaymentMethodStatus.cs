/*
 * Payment method availability states are numbered 0 to 8 by declaration order; Active is 0 and is
 * therefore the default.
 */
namespace Messages.Enums
{
    public enum EPaymentMethodStatus
    {
        Active,
        Inactive,
        NotForUserType,
        CountryLimited,
        CountryOverruled,
        CreditCardDisallowed,
        RiskDisallowed,
        MediumRiskDisallowed,
        NonRiskDisallowed
    }
}
