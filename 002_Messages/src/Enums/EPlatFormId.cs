/*
 * Platform ids 0 to 7, then the two test platforms at 10 and 11; 8 and 9 name no member.
 */
namespace Messages.Enums
{
    public enum EPlatFormId
    {
        NotDetermined = 0,
        MyAccountMobile = 1,
        MyAccountDesktop = 2,
        MyAccountOrderService = 3,
        OfflinePayments = 4,
        Apps = 5,
        TunnelDesktop = 6,
        TunnelMobile = 7,
        TestPaymentCYNOTOR  = 10,
        TestPaymentMyAccount = 11
    }
}
