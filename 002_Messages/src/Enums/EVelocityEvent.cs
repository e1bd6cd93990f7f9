/*
 * Velocity event kinds, each with an explicit value and mostly a Description attribute holding its
 * display text. The values run 0 to 55 without gaps and then 60 to 82, so 56 to 59 name no member.
 * Because the values are explicit, members can be reordered freely, but changing a number changes
 * what any stored integer maps to.
 */
namespace Messages.Enums
{
    /// <summary>
    /// Describes the type of event that timestamps the velocity
    /// </summary>
    public enum EVelocityEvent
    {
        /// <summary>
        /// eOrderOk is 0, so a default-initialized EVelocityEvent reads as eOrderOk.
        /// </summary>
        [System.ComponentModel.Description("Order Ok")]eOrderOk = 0,
        [System.ComponentModel.Description("Order Refused")]eOrderRefused = 1,
        [System.ComponentModel.Description("New User")]eNewUser = 2,
        [System.ComponentModel.Description("Payment")]ePayment = 3,
        [System.ComponentModel.Description("Free Trial Sms")]eFreeTrialSMS = 4,
        [System.ComponentModel.Description("IP Country Risk")]eIpCountryRisk = 5,
        [System.ComponentModel.Description("Free Verification Sms")]eFreeVerificationSMS = 6,
        [System.ComponentModel.Description("IP FUP")]eIP_FUP = 7,
        [System.ComponentModel.Description("Phone Verify")]ePhoneVerify = 8,
        [System.ComponentModel.Description("Moneybookers Payment")]eMoneybookersPayment = 9,
        [System.ComponentModel.Description("Action Sms")]eActionSMS = 10,
        [System.ComponentModel.Description("Demo Sms")]eDemoSMS = 11,
        [System.ComponentModel.Description("Action Cs Web Sms")]eActionCsWebSMS = 12,
        [System.ComponentModel.Description("Sms FUP")]eSMS_FUP = 13,
        [System.ComponentModel.Description("Sms IP FUP")]eSMS_IP_FUP = 14,
        /// <summary>
        /// The Description text and the member name can differ in form, e.g. "Call Succeeded" here;
        /// Enum.Parse and ToString use the member name, while only reflection over
        /// DescriptionAttribute sees the text.
        /// </summary>
        [System.ComponentModel.Description("Call Succeeded")]eCallSucceeded = 15,
        [System.ComponentModel.Description("Customer DDI FUP")]eCustomerDDI_FUP = 16,
        /// <summary>
        /// ePurchaseAttempt 17 and ePaymentAttempt 37 are separate kinds, as are ePayment 3 and
        /// ePaymentAttemptAmount 38.
        /// </summary>
        [System.ComponentModel.Description("Purchase Attempt")]ePurchaseAttempt = 17,
        [System.ComponentModel.Description("Paypal Payment")]ePayPalPayment = 18,
        [System.ComponentModel.Description("Sms Verify")]eSMSVerify = 19,
        [System.ComponentModel.Description("Phone2Phone Call")]ePhone2PhoneCall = 20,
        [System.ComponentModel.Description("ELV Payment")]eELVPayment = 21,
        [System.ComponentModel.Description("Sms Sent")]eSMS_Sent = 22,
        [System.ComponentModel.Description("Forgot Password")]eForgotPassword = 23,
        [System.ComponentModel.Description("Failed Login Username")]eFailedLoginUserName = 24,
        [System.ComponentModel.Description("Failed Login IP Address")]eFailedLogingIPAddress = 25,
        /// <summary>
        /// Bnr and Anr events come in pairs at different points: eNewBnr 26 with eUserBnrs 27, and
        /// eNewAnr 42 with eUserAnrs 43.
        /// </summary>
        [System.ComponentModel.Description("New Bnr")]eNewBnr = 26,
        [System.ComponentModel.Description("Used Bnrs")]eUserBnrs = 27,
        [System.ComponentModel.Description("Fixed Phone Verify")]eFixedPhoneVerify = 28,
        [System.ComponentModel.Description("Storno")]eStorno = 29,
        [System.ComponentModel.Description("LowCaller SMS Ip Download")]eLowCallerSMSIPDownload = 30,  
        [System.ComponentModel.Description("LowCaller Sms Nmr Download")]eLowCallerSMSBnrDownload = 31,
        [System.ComponentModel.Description("First Risk Payment Blocked")]eFirstRiskPaymentBlocked = 32,
        [System.ComponentModel.Description("IP Free Trial")]eIpFreeTrail = 33,
        [System.ComponentModel.Description("Password Changed")]ePasswordChanged = 34,
        [System.ComponentModel.Description("Email Changed")]eEmailChanged = 35,
        [System.ComponentModel.Description("Callback")]eCallback = 36,
        [System.ComponentModel.Description("Payment Attempt")]ePaymentAttempt = 37,
        [System.ComponentModel.Description("Payment Attempt Amount")]ePaymentAttemptAmount = 38,
        [System.ComponentModel.Description("Free Call")]eFreeCall = 39,
        /// <summary>
        /// The card bin events sit at 40 here and at 69 for eLastSuccessfulCCBin.
        /// </summary>
        [System.ComponentModel.Description("Bad CC Bin")]eBadCcBin = 40,  
        [System.ComponentModel.Description("Sms Verify Attempt")]eSmsVerifyAttempt = 41,  
        [System.ComponentModel.Description("New Anr")]eNewAnr = 42,  
        [System.ComponentModel.Description("Used Anrs")]eUserAnrs = 43,  
        [System.ComponentModel.Description("Risk Payment")]eRiskPayment = 44,
        [System.ComponentModel.Description("Offline Payment Ok")]eOfflinePaymentOk = 45,
        /// <summary>
        /// Verification attempt and success are adjacent values, 46 and 47.
        /// </summary>
        [System.ComponentModel.Description("Verification Attempt")]eVerificationAttempt = 46,
        [System.ComponentModel.Description("Verification Success")]eVerificationSuccess = 47,
        [System.ComponentModel.Description("Poli Payment")]ePoliPayment = 48,
        [System.ComponentModel.Description("Zong Payment")]eZongPayment = 49,
        [System.ComponentModel.Description("Ukash Payment")]eUkashPayment = 50,
        [System.ComponentModel.Description("Apple Payment")]eApplePayment = 51,
        /// <summary>
        /// The risk payment outcomes are spread out: eRiskPayment 44, eRiskPaymentSuccess 52,
        /// eRiskPaymentFailed 53 and eRiskPaymentRejected 64, so no single numeric range selects
        /// them all.
        /// </summary>
        [System.ComponentModel.Description("Risk Payment Success")]eRiskPaymentSuccess = 52,
        [System.ComponentModel.Description("Risk Payment Failed")]eRiskPaymentFailed = 53,
        [System.ComponentModel.Description("Google Payment")]eGooglePayment = 54,
        /// <summary>
        /// FailedLoginPassword and the members at 60 to 63 have no e prefix, so name-based lookups
        /// must use these exact spellings.
        /// </summary>
        [System.ComponentModel.Description("Failed Login Password")]FailedLoginPassword = 55,
	    /// <summary>
	    /// Value 60 resumes after a gap; 56 to 59 are undefined, so Enum.IsDefined returns false
	    /// for them, and a cast from 57 yields an unnamed value that prints as 57.
	    /// </summary>
	    [System.ComponentModel.Description("Pin Code Failed")] PinCodeFailed = 60,
		[System.ComponentModel.Description("Short Code Auto Login Failed")] ShortCodeAutoLoginFailed = 61,
		[System.ComponentModel.Description("Short Code Auto Login Success")] ShortCodeAutoLoginSuccess = 62,
		[System.ComponentModel.Description("Payment Rule Hit")] PaymentRuleHit = 63,
		[System.ComponentModel.Description("Risk Payment Rejected")] eRiskPaymentRejected = 64,
        [System.ComponentModel.Description("Bnr Free Trial")]eBnrFreeTrail = 65,
        /// <summary>
        /// Free trial events exist per IP, Bnr and Anr, at 33, 65 and 66.
        /// </summary>
        [System.ComponentModel.Description("Anr Free Trial")]eAnrFreeTrail = 66,
        [System.ComponentModel.Description("Topup")]eTopUp = 67,
        [System.ComponentModel.Description("AB Call B Side Not Connected")]eABCallBSideNotConnected = 68,
        [System.ComponentModel.Description("Last Successful CC Bin")]eLastSuccessfulCCBin = 69,
        [System.ComponentModel.Description("Short Test Velocity")]eShortTestVelocity = 70,
        [System.ComponentModel.Description("Logon")]eLogon = 71,
        [System.ComponentModel.Description("Last Successful Ip Country")]eLastSuccessfulIpCountry = 72,
        eRegistration = 73,
        /// <summary>
        /// The Ukash events sit at 50, 74 and 75 and the PaySafeCard ones at 78 and 79, with each
        /// outcome as its own value.
        /// </summary>
        [System.ComponentModel.Description("Ukash Payment Failed")] eUkashPaymentFailed = 74,
        [System.ComponentModel.Description("Ukash Payment Rejected")] eUkashPaymentRejected = 75,
        [System.ComponentModel.Description("AirTime")] eAirTime = 76,
        [System.ComponentModel.Description("Send Email Attempt")] eSendEmailAttempt = 77,
        [System.ComponentModel.Description("PaySafeCard Payment Success")] ePaySafeCardSuccess = 78,
        [System.ComponentModel.Description("PaySafeCard Payment Rejected")] ePaySafeCardRejected = 79,
        [System.ComponentModel.Description("AnonymousAccountSuccess")] eAnonymousAccountSuccess = 80,

        /// <summary>
        /// eMCoinSuccess at 82 is the highest value in use.
        /// </summary>
        [System.ComponentModel.Description("TeaszThrottle")] eTeaszThrottle = 81,
        [System.ComponentModel.Description("MCoinSuccess")] eMCoinSuccess = 82
    }
}
