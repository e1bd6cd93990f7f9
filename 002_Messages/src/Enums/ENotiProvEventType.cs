/*
 * Notification event codes with sparse explicit values; NotSet is 0 and is the default, and the
 * PayOK_Airtime outcomes occupy 142 to 145.
 */
namespace Messages.Enums
{
    public enum ENotiProvEventType
    {
        NotSet                           = 0,
        PaymentNGwithAutoRechargeDisabled   = 115,
        PaymentNGwithAutoRechargeEnabled    = 116,
        BankTransferInstructionNG           = 121,
        CustomerIdentityNewUserRequested    = 126,
        CustomerIdentityExpiredRequested    = 127,       
        PayOK_AirtimeOK                     = 142,
        PayOK_AirtimeFAIL_RefundStarted     = 143,
        PayOK_AirtimeFAIL_RefundNotPossible = 144,
        PayOK_AirtimeOK_NoPayment           = 145
        
    }
}
