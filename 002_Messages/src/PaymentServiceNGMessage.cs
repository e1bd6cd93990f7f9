/*
 * Declares PaymentServiceNGMessage, which extends StepMessageBase with public information-element
 * fields, each typed as a nested class derived from CIE and built from typed field wrappers such
 * as CStringField, CEnumField and CIEArray. The nested EMessageType enum, carried by
 * ieMessageType, lists the kinds of request. Most other elements hold the data for one of these
 * kinds. ieResult carries the outcome: Success and Error both set all of its fields together, and
 * the static EErrorToString turns an EError into short text.
 */
namespace Messages
{
	using System;
	using Cynotor;
	using static Cynotor.Enums;
	using Cynotor.Ng.Messaging;

	public class PaymentServiceNGMessage : Cynotor.Ng.DbsV2.StepControl.Handler.StepMessageBase
	{
		/// <summary>
		/// Written only through Success and Error below, which always set Present, Success,
		/// Description and Error together so the four never disagree.
		/// </summary>
		public Result					ieResult;
		public RuleResult				ieRuleResult;
		public Header					ieHeader;
		public SessionInfo				ieSessionInfo;
		public MessageType				ieMessageType;
		public CustomerInfo				ieCustomerInfo;
		public PaymentRequestInfo		iePaymentRequestInfo;
		public PaymentResponseInfo		iePaymentResponseInfo;
		public RedirectRequestInfo		ieRedirectRequestInfo;
		public RedirectResponseInfo		ieRedirectResponseInfo;
		public RedirectParameters		ieRedirectParameters;
		public CostInfo					ieCostInfo;
		public ConvertedCostInfo		ieConvertedCostInfo;
		public AccountProfile			ieAccountProfile;
		public SimplePaymentStatus		ieSimplePaymentStatus;
		public AccountInfo				ieAccountInfo;
		public NotificationClientReference		ieNotificationClientReference;
		public CreditCardUsageRequestInfo		ieCreditCardUsageRequestInfo;
		public CreditCardUsageResponseInfo		ieCreditCardUsageResponseInfo;
		public LastSuccessfulCCPaymentResponseInfo ieLastSuccessfulCCPaymentResponseInfo;
		public PaymentActionInfo		iePaymentActionInfo;
		public TransactionActionInfo	ieTransactionActionInfo;
		public CustomerActionInfo		ieCustomerActionInfo;
		public CorrectionInfo			ieCorrectionInfo;
		public DeviceInfo				ieDeviceInfo;		
		public CIEArray<InAppPurchaseProduct> ieInAppPurchaseProductList;
		public InAppNotification		ieInAppNotification;
		public NotificationConfirmation	ieNotificationConfirmation;
		public PSPErrorInfo				iePSPErrorInfo;
		public MyAccountInfo			ieMyAccountInfo;
		public AvailablePaymentMethods	ieAvailablePaymentMethods;

		/// <summary>
		/// Its ErrorCode and ErrorDescription are plain strings, separate from the EError enum kept
		/// in ieResult.
		/// </summary>
		public IEFailReason				ieFailReason;
		public ErrorServerMessage		ieErrorServerMessage;

		public AirTime					ieAirTime;
		public BrowserInfo				ieBrowserInfo;

		public PaymentNotificationInfo  iePaymentNotificationInfo;

		public VoucherGenerationInfo ieVoucherGenerationInfo;

		public class Result : CIE
		{
			public CBoolField			Success;
			public CStringField			Description;
			public CEnumField<EError>	Error;
		}

		public class RuleResult : CIE
		{
			public CIntField LastRuleId;

			public CInt64Field ClientInfoId;
			public CStringField ClientInfo;
			
			public CIntField StatusReason;
		}

		public class Header : CIE
		{
			public CInt64Field Hash1;
			public CInt64Field Hash2;
		}

		public class SessionInfo : CIE
		{
			public CStringField ComputerName;
			public CStringField Instance;
			public CStringField ApplicationName;
		}

		public class MessageType : CIE
		{
			/// <summary>
			/// Every value is given explicitly and the numbering has gaps, such as 1, 6 and 14 to
			/// 19. Renumbering a member changes the number carried by eMessageType, not just its
			/// name.
			/// </summary>
			public enum EMessageType
            {
                ePerformPayment = 0,
                eSupportedTypes = 2,
                eCalculateCosts = 3,
                ePaymentStatusNotification = 4,
                eCheckCreditCardUsage = 5,
                eStartPayment = 7,
                eDisableRecurring = 8, 
                eAvailablePaymentMethods = 9,
                eGetPaymentMethods = 10,
                ePaymentBulkRefund = 11,
                ePaymentBlockRefund = 12,
                ePaymentBlockFraudRefund = 13,
                ePaymentToSuccess = 20,
                ePaymentToRefundInternal = 21,
                ePaymentToRefundAtPsp = 22,
                ePaymentToRefundAtPspWithFraud = 23,
                ePaymentRecalculate = 24,
                ePaymentToFraud = 25,
                ePaymentToRemoved = 26,
                ePaymentToFailed = 27,
                ePaymentToChargeBack = 28,
                ePaymentToRemovedWithUnmatch = 29,
                eCustomerIdentitySuccess = 40,
                eInAppNotification = 41,
                eMayDoPayment = 42,
                eGetPriceList = 43,
                eGetAirTimeCountries = 50,
                eGetAirTimeInfo = 51,
                eAirTimeOverview = 52,
                eStartAirTime = 53,
                ePaymentNotification = 60,
                eStartMoneyTransfer = 61,
                eGenerateVouchers = 62,
                eRedeemVoucher = 63
			}

			public CEnumField<EMessageType>	eMessageType;
		};

		public class CustomerInfo : CIE
		{
			public CStringField			UserName;   		
			public CIntField			CustomerNr;
			public CIntField			ProductNr;
			public CInt64Field			IpAddress;
			/// <summary>
			/// PlatformId is written with the Enums prefix, while CynotorPlatform below names its
			/// enum without one. The two fields use different enum types.
			/// </summary>
			public CEnumField<Enums.EPlatFormId> 	PlatformId;			
			public CStringField			EmailAddress;
            public CEnumField<EPlatform> CynotorPlatform;
        }

		/// <summary>
		/// A name/value pair whose Value is a CEncryptedStringField. PaymentRequestInfo,
		/// PaymentNotificationInfo and VoucherGenerationInfo all reuse it as an open-ended list of
		/// extra method-specific settings.
		/// </summary>
		public class PaymentSpecificInfo : CIE
		{
			public CStringField			Name;
			public CEncryptedStringField Value;
		}

		public class PaymentRequestInfo : CIE
		{
			/// <summary>
			/// The amount is an unsigned 64-bit cent count, while PaymentCurrency is a separate
			/// unsigned int field.
			/// </summary>
			public CUInt64Field								CreditAmountInCents;
			public CEnumField<Enums.EPaymentMethod>			PaymentMethod;
			public CEnumField<Enums.EPaymentMethodType>		PaymentMethodType;
			public CEnumField<Enums.ERecurringType>	RecurringType;
			public CIEArray<PaymentSpecificInfo>		PaymentSpecificInfo;
			public CUIntField PaymentCurrency;
		}

		public class PaymentResponseInfo : CIE
		{
			public CUInt64Field								PaymentId;
			public CStringField								CompanyOnStatement;
			public CEnumField<Enums.EPaymentStatus>			PaymentStatus;
			public CStringField OrderCode;
		}

		public class RedirectRequestInfo : CIE
		{
			public CStringField ReturnUrlSuccess;
			public CStringField ReturnUrlFailed;
			public CStringField ReturnUrlCancel;
			public CStringField ReturnUrlProcessing;
		}

        /// <summary>
        /// Has the same shape as RedirectParameter below, except that Value here is a plain
        /// CStringField. RedirectResponseInfo uses this type, while RedirectParameters uses the
        /// encrypted one.
        /// </summary>
        public class RedirectParam : CIE
        {
			public CStringField                 Name;
			public CStringField                 Value;
        }

		public class RedirectResponseInfo : CIE
		{
			public CStringField								ReturnUrlPsp;
			public CIEArray<RedirectParam>                  ParamValues;
		}

		public class RedirectParameter : CIE
        {
			public CStringField                 Name;
			public CEncryptedStringField        Value;
        }

		public class RedirectParameters : CIE
		{
			public CStringField									ReturnUrlPsp;
			public CIEArray<RedirectParameter>                  ParamValues;
		}

		/// <summary>
		/// The fields mix two scales: names ending in Cents use 32-bit unsigned fields, and those
		/// ending in MilliCents use 64-bit ones. Values from the two groups must be brought to one
		/// scale before they are added or compared.
		/// </summary>
		public class CostInfo : CIE
		{			
			public CUIntField				Freedays;
			public CUIntField	FreedaysCost;
			public CUIntField				CreditAmountCents;
			public CUInt64Field				TransCostMilliCents;
			public CUIntField	ExclusiveAmountCents;
			public CUInt64Field				VatCostMilliCents;
			public CUIntField				IncassoAmountCents;
			public CUInt64Field				VatPercentage;
		}

		/// <summary>
		/// Holds the incasso amount again, paired with a three-letter currency code, next to the
		/// IncassoAmountCents in CostInfo.
		/// </summary>
		public class ConvertedCostInfo : CIE
		{			
			public CStringField				IsoCurrency3CharCode;
			public CUIntField				IncassoAmountCents;			
		}

		public class AccountProfile : CIE
		{
			public CStringField			VoipUserName;
			public CStringField			Title;
			public CStringField			FirstName;
			public CStringField			SurName;
			public CStringField			Street;
			public CStringField			HouseNr;
			public CStringField			ZipCode;
			public CStringField			City;
			public CIntField			CountryId;
			public CIntField			Area;
			public CStringField			County;
			public CStringField			HouseName;
			public CStringField			FlatNr;
			public CStringField			PhoneNr;
			public CStringField			MobileNr;
			public CStringField			FaxNr;
			/// <summary>
			/// This is the only date field in the profile; every address and phone part is a free
			/// string.
			/// </summary>
			public CDateTimeField		LastCountryChange;

		}

		public class SimplePaymentStatus : CIE
		{
			public CEnumField<Enums.ESimplePaymentStatus>	eSimplePaymentStatus;
		}

		public class AccountInfo : CIE
		{
			public CEnumField<Enums.EAccountType>		AccountType;
			public CInt64Field							AccountID;
			public CInt64Field							SubAccountID;
			public CEnumField<Enums.EPaymentMethod>		PaymentMethod;
		}
		/// <summary>
		/// A 64-bit reference paired with an ENotificationClient value that tells which client kind
		/// the reference belongs to.
		/// </summary>
		public class NotificationClientReference : CIE
		{
			public CInt64Field							ClientReference;
			public CEnumField<Enums.ENotificationClient>	eNotificationClient;
		}

		public class CreditCardUsageRequestInfo : CIE
		{
			/// <summary>
			/// The card number is encrypted, but ExpireDate is a plain string.
			/// </summary>
			public CEncryptedStringField CardNumber;
			public CStringField ExpireDate;

			public CInt64Field AccountID;
			public CInt64Field SubAccountID;
		};

		public class CreditCardUsageResponseInfo : CIE
		{
			public CBoolField		HasPaymentServiceInitial;
			public CBoolField		HasPaymentServiceNGRegistrations;
			/// <summary>
			/// LastPaymentStatus is a raw int rather than an EPaymentStatus enum, so its values are
			/// not checked against an enum type.
			/// </summary>
			public CIntField		LastPaymentStatus;

			public CEnumField<Enums.EPaymentMethod>	PaymentMethodNGRegistration;
		}

		public class LastSuccessfulCCPaymentResponseInfo : CIE
		{
			public CInt64Field CreditAmountCents;
			public CEnumField<Enums.EPaymentMethod> PaymentMethod;
			public CEnumField<Enums.EPaymentMethodType> PaymentMethodType;
		}

		public class PaymentActionInfo : CIE
		{
			public CInt64Field PaymentId;
			public CStringField InitiatedBy;
			/// <summary>
			/// The time is stored as a 64-bit tick count in UTC, not as the CDateTimeField used
			/// elsewhere in this message. The same approach appears in TransactionActionInfo.
			/// </summary>
			public CInt64Field RequestedTimeUtcTicks;
			public CEnumField<Enums.ERefundType> RefundType;
			public CBoolField UseAutomatedRefundDaysLimit;
			public CBoolField IsEthoca;
			public CBoolField ShouldRegenerateInvoice;
		}

		public class TransactionActionInfo : CIE
		{
			public CStringField TransactionId;
			public CStringField InitiatedBy;
			public CInt64Field RequestedTimeUtcTicks;
		}

		/// <summary>
		/// Embeds a full CustomerInfo, so an action can name the target customer separately from
		/// the top-level ieCustomerInfo.
		/// </summary>
		public class CustomerActionInfo : CIE
		{
			public CustomerInfo		ieCustomerInfo;
			public CStringField		InitiatedBy;
			public CIntField		MaxActions;
			public CBoolField		IsApiRequest;
		}

		public class CorrectionInfo : CIE
		{
			public CBoolField IsCorrection;
		}

		
		public class DeviceInfo : CIE
		{	
			public CStringField DeviceId;
		}
		
		public class InAppPurchaseProduct : CIE
		{
			public CStringField		sProductName;
			public CUIntField		uiCreditCents;
		}

		/// <summary>
		/// Holds one sub-element per store. GoogleNotification carries signed data and its
		/// signature as strings, and AppleNotification carries the receipt as binary plus price
		/// details.
		/// </summary>
		public class InAppNotification : CIE
		{
			public class GoogleNotification : CIE
			{
				public CStringField		sSignedData;
				public CStringField		sSignature;
			}
			public GoogleNotification		ieGoogle;

			public class AppleNotification : CIE
			{
				public CStringField TransactionID;
				public CBinaryField Receipt;
				
				public class PriceInfo : CIE
				{
					public CStringField LocalizedPrice;
					public CStringField Price;
					public CStringField CurrencySymbol;
					public CStringField CurrencyCode;
				}
				public PriceInfo		iePriceInfo;
				public CStringField		ProductID;

			}
			public AppleNotification		ieApple;
		}

		public class NotificationConfirmation : CIE
		{
			/// <summary>
			/// Uses CFieldArray because its items are plain string fields; lists of composite CIE
			/// items use CIEArray instead.
			/// </summary>
			public CFieldArray<CStringField>	m_NotificationIdList;
		}

		public class PSPErrorInfo : CIE
		{
			public CStringField		ErrorID;
			public CStringField		Description;

			public CStringField ErrorServerID;
			public CStringField ErrorServerText;
		}

		public class MyAccountInfo : CIE
		{
			public CStringField		BrowserId;
			public CStringField		LocalStorageId;

			public CBoolField		MobileApp;
		}

		public class AvailablePaymentMethods : CIE
		{
			/// <summary>
			/// Holds four tiers: credit card, risk, medium risk and non-risk. Each tier has the
			/// same four fields: an allowed flag, the maximum as a decimal, the same maximum as a
			/// 64-bit milli-cent count, and the id of the last rule applied. MayGetFreeDays stands
			/// alone at the end.
			/// </summary>
			public class RuleChecks : CIE
			{
				public CBoolField CreditCardAllowed;
				public CDecimalField MaxCreditCardAmount;
				public CInt64Field MaxCreditCardAmountInMilliCents;
				public CIntField LastCreditCardRuleId;
				public CBoolField RiskAllowed;
				public CDecimalField MaxRiskAmount;
				public CInt64Field MaxRiskAmountInMilliCents;
				public CIntField LastRiskRuleId;
				public CBoolField MediumRiskAllowed;
				public CDecimalField MaxMediumRiskAmount;
				public CInt64Field MaxMediumRiskAmountInMilliCents;
				public CIntField LastMediumRiskRuleId;
				public CBoolField NonRiskAllowed;
				public CDecimalField MaxNonRiskAmount;
				public CInt64Field MaxNonRiskAmountInMilliCents;
				public CIntField LastNonRiskRuleId;
				public CBoolField MayGetFreeDays;
			}
			public RuleChecks ieRuleChecks;

			/// <summary>
			/// Like RuleChecks, each amount is given both as a decimal and as a milli-cent integer.
			/// Both must be kept in step when one is filled.
			/// </summary>
			public class PaymentAmount : CIE
			{
				public CDecimalField Amount;
				public CInt64Field AmountInMilliCents;
				public CIntField FreeDays;
			}

			public class PaymentMethodInfo : CIE
			{
				/// <summary>
				/// Active is 0, and every other value gives a reason the method is unavailable.
				/// Values 5 to 8 match by name, in order, the four tiers of RuleChecks.
				/// </summary>
				public enum EPaymentMethodStatus
				{
					Active = 0,
					Inactive = 1,
					NotForUserType = 2,
					CountryLimited = 3,
					CountryOverruled = 4,
					CreditCardDisallowed = 5,
					RiskDisallowed = 6,
					MediumRiskDisallowed = 7,
					NonRiskDisallowed = 8
				}

				public CEnumField<Enums.EPaymentMethod> PaymentMethod;
				public CIntField RiskType;
				public CEnumField<EPaymentMethodStatus> PaymentMethodStatus;
				/// <summary>
				/// PaymentMethodStatusInfo is a free 64-bit value kept next to the status enum.
				/// </summary>
				public CInt64Field PaymentMethodStatusInfo;
				public CIEArray<PaymentAmount> PaymentAmounts;
			}

			public class InfoIpAddress : CIE
			{
				public CIntField IsoCountry;
			}
			/// <summary>
			/// One entry per offered method. Each entry carries its own list of PaymentAmounts.
			/// </summary>
			public CIEArray<PaymentMethodInfo> PaymentMethods;
			public InfoIpAddress ieInfoIpAddress;
		};
		
		public class IEFailReason : CIE
		{
			public CStringField ErrorCode;

			public CEnumField<Enums.EPaymentMethod> PaymentMethod;
			public CStringField ErrorDescription;
		}

		public class ErrorServerMessage : CIE
		{													
			/// <summary>
			/// The global:: qualifier makes the name resolve from the root namespace. Without it,
			/// the name would point at this nested ErrorServerMessage class rather than the
			/// top-level Messages.ErrorServerMessage message type.
			/// </summary>
			public CMessageField<global::Messages.ErrorServerMessage> mMessage;			
		}

		/// <summary>
		/// Groups the sub-elements for the airtime message kinds. The two countries and info
		/// responses carry their data as strings named XmlNode..., while the overview is a typed
		/// array of AirTimeInfo.
		/// </summary>
		public class AirTime : CIE
		{
			public class AirTimeCountriesResponse : CIE
			{
				public CStringField XmlNodePromotions;
				public CStringField XmlNodeAvailableCountries;
			}
			public AirTimeCountriesResponse ieAirTimeCountriesResponse;

			public class AirTimeInfoResponse : CIE
			{
				public CStringField XmlNodeAirTimeInfo;
			}
			public AirTimeInfoResponse ieAirTimeInfoResponse;
			
			public class Destination : CIE
			{
				public CStringField Number;
			}
			/// <summary>
			/// (Phone) number of the destination. Sometimes needed by Airtime Request
			/// </summary>
			public Destination ieDestination;

			public class AirTimeDetails : CIE
			{
				public CIntField ProductID;
				public CIntField OperatorID;
				public CDecimalField Charge;
				public CStringField NotificationUrl;
				public CStringField AirtimeProductID;
			}
			public AirTimeDetails ieAirTimeDetails;

			/// <summary>
			/// Holds a count of recent items plus a year and a month, all as plain int fields.
			/// </summary>
			public class AirTimeOverviewOptions : CIE
			{
				public CIntField NumberOfRecentAirTimes;
				public CIntField Year;
				public CIntField Month;
			}
			public AirTimeOverviewOptions ieAirTimeOverviewOptions;
			
			/// <summary>
			/// Array with recent AirTime requests for the customer
			/// </summary>
			public CIEArray<AirTimeInfo> ieAirTimeOverview;

			/// <summary>
			/// Payment information for the AirTime request
			/// </summary>
			public class PaymentInfo : CIE
			{
				/// <summary>
				/// PaymentMethod and IsoCurrency are raw ints here, unlike the enum-typed payment
				/// method fields elsewhere in this message.
				/// </summary>
				public CInt64Field PaymentID;
				public CIntField PaymentMethod;
				public CStringField PaymentStatus;
				public CIntField IsoCurrency;
				public CStringField Currency;
				public CDecimalField Amount;
			}

			public class AirTimeInfo : CIE
			{
				/// <summary>
				/// Keeps both a local and a UTC creation time. Consumers should pick one
				/// consistently.
				/// </summary>
				public CDateTimeField Creation;
				public CDateTimeField CreationUtc;
				public CInt64Field AirTimeID;
				public CStringField AirTimeStatus;

				public CIntField ProductID;
				public CIntField OperatorID;
				public CStringField Destination;

				public CStringField AirTimeCurrency;
				public CDecimalField AirTimeAmount;
				public CStringField ChargeCurrency;
				public CDecimalField ChargeAmount;

				public PaymentInfo iePaymentInfo;
				public CStringField AirtimeProductID;
			}           
		    
            public class AirTimeResponseInfo : CIE
            {
                /// <summary>
                /// The id is an unsigned 64-bit field, while AirTimeInfo.AirTimeID is signed
                /// 64-bit. Moving a value between the two needs a range check.
                /// </summary>
                public CUInt64Field AirTimeid;
				public CEnumField<Enums.Airtime.EAirtimeStatus> AirTimeStatus;
            }
			public AirTimeResponseInfo ieAirTimeResponseInfo;
		};

		public class BrowserInfo : CIE
		{
			public CStringField UserAgent;
			public CStringField AcceptHeader;
		}

		/// <summary>
		/// Repeats PaymentRequestInfo's amount, method, recurring type and specific-info list, but
		/// has no PaymentMethodType or PaymentCurrency.
		/// </summary>
		public class PaymentNotificationInfo : CIE
		{
			public CUInt64Field CreditAmountInCents;
			public CEnumField<Enums.EPaymentMethod>			PaymentMethod;
			public CEnumField<Enums.ERecurringType>	RecurringType;
			public CIEArray<PaymentSpecificInfo>		PaymentSpecificInfo;
		}

		public class VoucherGenerationInfo : CIE
		{
			/// <summary>
			/// The count is unsigned 32-bit and the per-voucher amount is unsigned 64-bit. Each
			/// generated Voucher instead stores signed 64-bit number and amount fields.
			/// </summary>
			public CUIntField iNrOfVouchers;
			public CUInt64Field AmountInCentsPerVoucher;
			public CIEArray<PaymentSpecificInfo>		PaymentSpecificInfo;
			public CIEArray<Voucher> Vouchers;
		}

		public class Voucher : CIE
		{
			public CInt64Field VoucherNumber;
			public CInt64Field AmountInCents;
		}

		/// <summary>Failure reasons used in result</summary>
		public enum EError
		{
			eNoError = 0,
			eSystemError = 1,
			ePaymentRejected = 2,
			ePSPError = 3,
			eAirTimeRejected = 4,
			eAirTimeError = 5,
			VoucherRejected = 6,
			UserDisabled = 7,
			MoneyTransferRecipientNoSelderoCustomerNr = 8,
			VoucherFailed = 9, 
			VoucherUnknown = 10, 
			VoucherAlreadyRedeemed = 11
		};

		/// <summary>Returns the string representation of an EError object</summary>
		/// <param name="eResult">The result</param>
		/// <returns>A string that describes the result</returns>
		public static string EErrorToString(EError eResult)
		{
            switch (eResult)
            {
                case EError.eNoError: return "";
				case EError.eSystemError: return "System Error";
				case EError.ePaymentRejected: return "Payment Rejected";
				case EError.ePSPError: return "PSP Error";
                case EError.eAirTimeRejected: return "AirTime Rejected";
                default: return "Not Set";
            }
		}

		/// <summary>Sets the result to failed</summary>
		/// <param name="sDescription">The description</param>
		/// <param name="error">The failure reason</param>
		public void Error(string sDescription, EError error)
		{
			ieResult.Present = true;
			ieResult.Success.Value		= false;
			ieResult.Description.Value	= sDescription;
			ieResult.Error.Value		= error;
		}

		/// <summary>Sets the result to success</summary>
		public void Success()
		{
			ieResult.Present			= true;
			ieResult.Success.Value		= true;
			ieResult.Description.Value	= "";
			ieResult.Error.Value		= EError.eNoError;
		}
	}
}
