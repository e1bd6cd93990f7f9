namespace Cynotor
{
    /// <summary>
    /// The rule ids are implicit and count up from 0. Every member's position is its number, and
    /// the comments record the expected number.
    /// </summary>
    public static class SPRuleId
    {
        public enum ESPRuleId
        {
            /// <summary>
            /// Rule 0 means no rule.
            /// </summary>
            sriUnknown = 0,// SPRULEID_UNKNOWN, /* rule 0: Set by robot, means nothing*/
            sriNoASideRdcResponseInternalUser, /*rule  1: no a-side rdc response and internal account */
            sriNoASideRdcResponse, /*rule  2: no a-side rdc response*/
            sriRdcCmsResponseCheck,  /*rule  3: Cms response check*/
            sriRdcNumberingPlanResponseCheck, /*rule  4: Numbering plan response check*/
            sriASideRdcCmsResponseCheck,  /*rule  5: A-Side Cms response check*/
            sriASideRdcNumberingPlanResponseCheck, /*rule  6: A-Side Numbering plan response check*/
            sriNoChargeInfo, /*rule  7: no charge info response*/
            sriCashierFraudCheck, /*rule  8: cashier fraud check */
            sriMaxTariffExceeded,  /*rule  9: max tariff exceeded */
            sriChargedCallAnnoyUser,  /*rule 10: annuy charged call user*/
            sriChargedCall, /*rule 11: charged call detected */
            sriFreeCallAnnoyUser, /*rule 12: annuy free call user */
            /// <summary>
            /// This is rule 13, the only one up to here with no comment.
            /// </summary>
            sriFreeOrSetupChargedCall,
            sriSetupChargeBalanceTooLow, /*rule 14: setup charge balance too low */
            sriVoucherFreeCall, /*rule 15: free call allowed because voucher enabled*/
            sriInternalUser, /*rule 16: internal account detected */
            sriNoUserInfoNoChargeInfo, /*rule 17: no user info and no charge info */
            sriNoUserInfo, /*rule 18: no user info */
            sriNoRdcResponseInternalUser, /*rule 19: no rdc response and internal account */
            sriNoRdcResponse, /*rule 20: no rdc response */
            sriDemoCallDestinationNotFree, /*rule 21: demo call detected */
            sriTrial2FreeDurationSumExceeded, /*rule 22: free trial duration sum exceeded */
            sriTrial2FreeDayDurationExceeded, /*rule 23: free trial day duration exceeded */
            sriTrial2FreeCountExceeded, /*rule 24: free trial 2 count exceeded */
            sriFreeTrial2Call, /*rule 25: free trial 2 call detected */
            sriTrial2DurationLimitTooLow, /*rule 26: duration limit too low */
            sriTrial2NoUserInfo, /*rule 27: no user info received  */
            sriTrial2TariffTooHigh, /*rule 28: claimed tariff too high  */
            sriFreeTrialCallAnnoyUser, /*rule 29: free trial annoy user */
            sriTrialFreeDurationSumExceeded, /*rule 30: free trial duration sum exceeded */
            sriTrialFreeDayDurationExceeded, /*rule 31: free trial day duration exceeded */
            sriTrialFreeCountExceeded, /*rule 32: free trial count exceeded */
            sriFreeTrialCall, /*rule 33: free trial call detected */
            sriTrialDurationLimitTooLow, /*rule 34: duration limit too low */
            sriFreeTrialCallNoUserInfo, /*rule 35: free trial call no response from user module */
            sriTrialDurationLimitTooLowNoUserInfo, /*rule 36: duration limit too low no response from user module */
            sriChargedSms, /*rule 37: charged sms trial detected */
            sriFreeVerificationSms, /*rule 38: free verification sms trial detected */
            sriBalanceTooLow, /*rule 39: balance too low */
            sriEmergencyCall, /*rule 40: emergency call detected */
            sriCarrierCall, /*rule 41: carrier call detected */
            sriFreeTrialSms,/*rule 42: free trial sms detected */
            sriChargedCallFupExceededByUser,/*rule 43: charged call users fair usage poligy exceeded */
            sriChargedCallFreeDaysExpired,/*rule 44: charged call free days expired */
            sriTrialSmsLimitExceededByIp,/*rule 45: trial sms limit exceeded by ip */
            sriTrialSmsLimitExceededByUser,/*rule 46: trial sms limit exceeded by user */
            sriTrial2ClickToCallNotAllowed,/*rule 47: trial 2 click to call not allowed */
            sriFreeVerificationSmsLimitExceededByUser,/*rule 48: verification sms limit exceeded by user */
            sriFreeActionSms,/* rule 49: free action sms trial detected */
            sriFreeActionSmsLimitExceededByIp,/* rule 50: free action sms limit exceeded by ip */
            sriFreeActionSmsLimitExceededByUser,/* rule 51: free action sms limit exceeded by user */
            sriActionSmsLimitExceededByUser,/* rule 52: action sms limit exceeded by user */
            sriActionSmsLimitExceededByIp,/* rule 53: action sms limit exceeded by ip */
            sriActionSms,/* rule 54: action sms session finished */
            sriChargedCallFupExceededByIp, /* rule 55: charged call ip fair usage police exceeded */
            sriDemoSms, /* rule 56: demo sms trial detected */
            sriDemoLimitExceededByIp,  /* rule 57: demo sms limit exceeded by ip */
            sriFreeActionSmsFreeDaysExpired, /* rule 58: action sms free days expired */
            sriSIPCallNotAllowed, /* rule 59: account doesn't allow sip call */
            sriDemoSmsNotAllowed, /* rule 60: account doesn't allow demo sms */
            sriFreeBillingVerificationSms, /* rule 61: free billing verification sms detected */
            sriSELDEROConditionRed, /* rule 62: seldero condition red (google security check) */
            /// <summary>
            /// Rule 63. Appending must keep the count, so check that each new member's number
            /// matches its comment.
            /// </summary>
            sriNoResellerModuleResponse, /* rule 63: no reseller spp response */

            sriTotalSmsPerHourExceededByIP,  /* rule 64: The total amount of Sms per IP in an hour exceeds the limit */
            sriTotalSmsPerHourExceededByUser,  /* rule 65: The total amount of Sms per Userin an hour exceeds the limit */
            sriSmsNotAllowed,  /* rule 66: Group is not allowed to send Sms */

            /* for geoflex we use the following rule identifiers */
            sriMobileGeoCall,  /* rule 67: mobile geo call detected */
            sriBillingVerificationSms, /* rule 68: billing verification sms detected */

            sriChargedCallTotalBNRsLimitExceeded, /* rule 69: max pay as you go total repeated b nr limit exceeded */
            sriChargedCallBNRLimitExceeded, /* rule 70: max payg v3 repeated b nr limit exceeded */

            sriFreeVerificationCall, /* rule 71: free verification call detected */
            sriFreeBillingVerificationCall, /* rule 72: free billing verification call detected */

            sriUserHasBeenSetUnderReview, /* rule 73: user has been set under review */
            sriUserStillUnderReview, /* rule 74: user still under review */
            sriUserHasStorno, /* rule 75: user set by storno under review */




            /// <summary>
            /// The blank lines above add no values, so this is 76.
            /// </summary>
            sriLowcallerSmsDownload, // sriLowcallerSmsDownload = 76
            sriLowcallerSmsDownloadexceeded, // sriLowcallerSmsDownloadexceeded = 77

            sriCallRejectedBNRFraud, // sriCallRejectedBNRFraud = 78
            sriCallRejectedBnrFraudOnAnr, // sriCallRejectedBnrFraudOnAnr = 79
            sriOnlySetupBsideNoConnect, // sriOnlySetupBsideNoConnect = 80

            sriCallsPerBnrTooHigh, // sriCallsPerBnrTooHigh = 81

            sriTrialFreeDurationSumIpExceeded, // sriTrialFreeDurationSumIpExceeded = 82
            sriTrialFreeDayDurationIpExceeded, // sriTrialFreeDayDurationIpExceeded = 83
            sriTrialFreeCountIpExceeded, // sriTrialFreeCountIpExceeded = 84

            sriTrial2FreeDurationSumIpExceeded, // sriTrial2FreeDurationSumIpExceeded = 85
            sriTrial2FreeDayDurationIpExceeded, // sriTrial2FreeDayDurationIpExceeded = 86
            sriTrial2FreeCountIpExceeded, // sriTrial2FreeCountIpExceeded = 87

            sriCallsPerUsernameTooHigh, // sriCallsPerUsernameTooHigh = 88

            sriFreeVerificationByNarratorCall, // sriFreeVerificationByNarratorCall = 89

            sriMaxGMSIPBlockRatioTooHigh, // sriMaxGMSIPBlockRatioTooHigh = 90
            sriMaxGMSCLIBlockRatioTooHigh, // sriMaxGMSCLIBlockRatioTooHigh = 91

            sriSubscription, // sriSubscription = 92

            // Ranking & Policy 
            sriRPTotalSmsPerHourExceeded, // sriRPTotalSmsPerHourExceeded = 93
            sriRPDemoSmsBlocked, // sriRPDemoSmsBlocked = 94
            sriRPNrOfCallsPerBnrOrUserExceeded, // sriRPNrOfCallsPerBnrOrUserExceeded = 95
            sriAnnoyFraudsterPlayAnnouncement, // sriAnnoyFraudsterPlayAnnouncement = 96
            sriFreeCallsPerUsernameTooHigh, // sriFreeCallsPerUsernameTooHigh = 97
            sriChargedCallTotalBNRsDurationLimitExceeded, // sriChargedCallTotalBNRsDurationLimitExceeded = 98
            sriRPIsCallAllowedDenied, // sriRPIsCallAllowedDenied = 99
            sriChargedCallTotalANRsLimitExceeded, // sriChargedCallTotalANRsLimitExceeded = 100
            sriChargedCallTotalANRsAndBNRsLimitExceeded, // sriChargedCallTotalANRsAndBNRsLimitExceeded = 101
            sriUserBlockByIpMac, // sriUserBlockByIpMac = 102
            sriPhone2PhoneNotAllowed, // sriPhone2PhoneNotAllowed = 103
            sriInviteSms, // sriInviteSms = 104
            sriSetupAndFirstMinuteBsideNoConnect, // sriSetupAndFirstMinuteBsideNoConnect = 105
            sriChargedCallFupExceededByAudioIp, // sriChargedCallFupExceededByAudioIp = 106
            sriRPFreeTrialBNRsLimitExceeded, // sriRPFreeTrialBNRsLimitExceeded = 107
            sriNotAllowed, // sriNotAllowed = 108
            sriFreeOrSetupChargedCallnoConnect, // sriFreeOrSetupChargedCallnoConnect = 109
            sriCallRejectedAnrBnrEqual, // sriCallRejectedAnrBnrEqual = 110
            sriTrialVerifyEmail, // sriTrialVerifyEmail = 111
            sriRPIsSmsAllowedDenied, // sriRPIsSmsAllowedDenied = 112
            /// <summary>
            /// This is 113. The next appended rule becomes 114.
            /// </summary>
            sriRPSmsDemoBlockAllowedDenied, // sriRPSmsDemoBlockAllowedDenied = 113
        }
    }
}
