/*
 * Account types with sparse explicit values; several equal the like-named EPaymentMethod numbers,
 * e.g. CreditCard 3, Voucher 93 and Skrill 5015.
 */
namespace Messages.Enums
{
    public enum EAccountType
    {
        NotSet = 0,
        CreditCard = 3,
        WalletOne = 57,
        Webmoney = 62,
        Ukash = 81,
        Voucher = 93,
        MoneyTransfer = 95,
        Topup = 98,
        PayPal = 99,
        Customer = 111,
        DetailedCustomer = 112,
        Iban = 113,
        PeyZo = 1000,
        PaySafeCard = 4006,
        CashuDirectPay = 4014,
        MCoinz = 4015,
        Skrill = 5015
    }
}
