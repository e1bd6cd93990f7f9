/*
 * Event kinds and the single send call of an event-analysis client: a caller names one EventType
 * and attaches any mix of named features grouped by value type (string, int, long, uint,
 * IPAddress, DateTime). Every group defaults to null, so a caller passes only the groups it uses.
 */
using System.Collections.Generic;
using System.Net;
using Cynotor.Ng.EventAnalysis;
using Cynotor.Ng.LogTrace.Private;
using System;
using System.Xml.Serialization;
using log4net;
using System.Runtime.Remoting.Channels;

namespace Cynotor.Ng.EventAnalysis
{
    /// <summary>
    /// Only ClientLogon and CallEnd have explicit values; every other member takes the previous
    /// value plus one, so inserting or removing a member in the middle shifts the integer value of
    /// every member after it.
    /// </summary>
    public enum EventType 
    {
        ClientLogon = 1,
             ClientLogoff,
             ClientRegister,

        /// <summary>
        /// The explicit 4 equals what ClientRegister (3) plus one would give, so the numbering runs
        /// on without a gap and NAWUpdate below is 5.
        /// </summary>
        CallEnd = 4,  

        NAWUpdate,
            NAWRequest,
            AllPurchasesRequest,
            MyCallListPerMonthRequest,
            MyRecentCallListRequest,
            ResellerDetailsRequest,
            GetAllVouchersRequest,
            AutoRechargeSettingsRequest,
            ChamberOfCommerceNrAndVatNrRequest,
            GeoShortCutsRequest,
            GeoShortCutInsertRequest,
            GeoShortCutDeleteRequest,
            GeoShortCutUpdateRequest,
            CCInfoRequest,
            GetUserResellerListRequest,
            GetVoucherDetailsRequest,
            InsertChamberOfCommerceNrAndVatNrRequest,
            InvoiceRequest,
            ResetPasswordRequest,
            ValidateChangeForgottenPasswordLink,
            ChangeForgottenPassword,
            GetUserCallInfoRequest,
            ForgotUserNameRequest,
            StartPayment,
            Sms,
            ChangeEmailAddress, 
            UserAction,
            AddContact,
            DelContact,
            ModifyContact,
            Email,
            ResellerDetailsUpdate,
            RedeemVoucher,
            WebCall,
            BulkSms,
        ChangeProfile,
        WebSms,
            ChangePaymentDetails,
            GetNotifications,
            ChangePassword,
            PaymentStatusChanged, 
            VerifyStarted,
            VerifyEnded,
            EmailRevocation,
            PayPerCall,
            RequestPassword,
            WebLogon,
            MoneyToFriend,
            ResellerStatusChange, 
            GenerateVouchersRequest,
            WebRegister,
            SetAutoRechargeSetting,
            TopupNoCodeRequest,
            LinkLogon,
            TwoFactorWebLogon,
            ResellerRegisterUser,
             GetIpAllowedList,
             InsertIpAllowed,
             UpdateIpAllowed,
             DeleteIpAllowed,
             PrepareLogon,
             SetIpAllowedOptions,
             ResetCreditCardVisible,
             ResellerGetTransferOptions,
             ClientForgotPassword,
             ClientSendInvitation,
             ClientSetPhoneNumbers,
             ClientSendFeedBack,
             ClientRequestAutoLoginCode,
             ClientChangePassword,
             ClientChangeEmailAddress,
             ClientChangePhoneNumbers,
             ClientAddContact,
             ClientDeleteContact,
             ClientModifyContact,
             SetSipAllowed,
             ClientDisconnected,
             WebLogoff,
             RTCPStart,
             RTCPData,
             RTCPStop,
             RTCPCarrierContainer,
             RTCPClientContainer,
             ORFData,
             RuleEvaluation,
             /// <summary>
             /// Last member: counting on from NAWUpdate = 5 one per line gives WebLogon 51,
             /// RTCPStart 83 and this member 90.
             /// </summary>
             ORFDataBestRoute
    }

    public interface Client
    {
        /// <summary>
        /// Each feature is a name/value pair; passing only stringFeatures, for example, leaves the
        /// other five groups null.
        /// </summary>
        void Send(EventType eventType,
                IEnumerable<KeyValuePair<string, string>> stringFeatures = null,
                IEnumerable<KeyValuePair<string, int>> intFeatures = null,
                IEnumerable<KeyValuePair<string, long>> int64Features = null,
                IEnumerable<KeyValuePair<string, uint>> uintFeatures = null,
                IEnumerable<KeyValuePair<string, IPAddress>> ipAddressFeatures = null,
                IEnumerable<KeyValuePair<string, DateTime>> dateTimeFeatures = null);
    }
}
