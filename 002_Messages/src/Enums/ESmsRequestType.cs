namespace Messages.Enums
{
    /// <summary>
    /// Defines SMS Request Types
    /// </summary>
    public enum ESmsRequestType
    {
        /// <summary>
        /// Unknown, only used for initialization
        /// </summary>
        srtUnknown = 0, //SMS_REQUEST_TYPE_UNKNOWN

        /// <summary>
        /// Sms is sent from the Web Client
        /// </summary>
        srtClientSms = 1, //srtClientSms

        /// <summary>
        /// Sms is sent from the Web
        /// </summary>
        srtWebSms = 2, //srtWebSms

        /// <summary>
        /// Sms is sent from the Connection Server
        /// </summary>
        srtGsmProxy = 3, //srtGsmProxy

        /// <summary>
        /// Sms is a verification
        /// </summary>
        [PreferPremiumCarriersAttribute(true)]
        srtVerification = 4, //srtVerification

        /// <summary>
        /// Free verification Sms
        /// </summary>
        [PreferPremiumCarriersAttribute(true)]
        srtVerificationFree = 5, //srtVerificationFree

        /// <summary>
        /// Bulk Sms
        /// </summary>
        srtBulkSms = 6, // srtBulkSms

        /// <summary>
        /// Cancel Scheduled Sms
        /// </summary>
        srtCancelScheduledSms = 7, // srtCancelScheduledSms

        /// <summary>
        /// Test Sms
        /// </summary>
        srtTestSms = 8, // srtTestSms

        /// <summary>
        /// Customer Service Sms
        /// </summary>
        srtCsWebSms = 9, // srtCsWebSms

        /// <summary>
        /// Sms sent from the Connection server to url
        /// </summary>
        srtUrlSms = 10, // srtUrlSms

        /// <summary>
        /// Sms is resent from VPN/QA
        /// </summary>
        srtResendByRemcoS = 11, // srtResendByRemcoS
        
        /// <summary>
        /// Sms sent from the Client for Verification request
        /// </summary>
        [PreferPremiumCarriersAttribute(true)]
        srtFreeBillingVerificationSms = 12,// srtFreeBillingVerificationSms

        /// <summary>
        /// Premium carriers are preferred here, as for the other verification kinds.
        /// </summary>
        [PreferPremiumCarriersAttribute(true)]
        srtBillingVerificationSms = 13, // srtBillingVerificationSms

        /// <summary>
        /// Matches sriLowcallerSmsDownload in ESPRuleId.
        /// </summary>
        srtLowCallerSms = 14, // srtLowCallerSms

        /// <summary>
        /// Matches sriInviteSms in ESPRuleId.
        /// </summary>
        srtInviteSms = 15, // srtInviteSms

        /// <summary>
        /// The values must stay explicit and unique. Append new kinds after this one.
        /// </summary>
        srtSmsProxy = 16, // srtSmsProxy
    }
}
