/*
 * Defines a versioned message exchanged with a payment data server, built entirely from nested CIE
 * element classes. EMessageType names one of eight requests. The same class holds request inputs
 * (session, header, customer, filter options) and result members for payments, countries,
 * currencies, payment methods, vouchers and purchases. Result reports success, a description and
 * an EError code. Several elements reuse others: Payment embeds Currency, Country and the outer
 * PaymentMethodInfo. Several members carry CynotorFieldInfo names that differ from the member
 * names.
 */
using System;
using Cynotor.Ng.Messaging;
using Messages.Enums;

namespace Messages
{
  public class PaymentDataServerMessageV2 : CMessage
  {
    #region IE-Classes
    public class MessageType : CIE
    {
      /// <summary>
      /// Only some enum fields in this file carry EnumValueAsString.
      /// PaymentMethodInfo.PaymentMethod and the voucher enum fields do not, so check each one when
      /// adding a field.
      /// </summary>
      [EnumValueAsString]
      public CEnumField<EMessageType> Type;
    }

    public class Result : CIE
    {
      public CBoolField Success;		//true if Success
      public CStringField Description;	//Description of any error that may have occurred
			[EnumValueAsString]
			public CEnumField<EError> Error;	//Error code				
    }

    public class SessionInfo : CIE
    {
      public CStringField ComputerName;
      public CStringField Instance;
      public CStringField ApplicationName;
    }

    public class Header : CIE
    {
      public CInt64Field Hash1;
      public CInt64Field Hash2;
    }

    public class CustomerInfo : CIE
    {
      public CStringField UserName;
      public CIntField ProductNr;
      public CIntField CustomerNr;
      /// <summary>
      /// The IP address travels as a 64-bit integer, not as text.
      /// </summary>
      public CInt64Field IpAddress;
    }

		public class Country : CIE
		{
			/// <summary>
			/// One country appears in three code forms side by side, the numeric IsoCode plus the
			/// two- and three-letter strings, along with a description.
			/// </summary>
			public CIntField IsoCode;
			public CStringField Iso2;
			public CStringField Iso3;
			public CStringField Description;
		}

		public class Currency : CIE
		{
			public CIntField IsoCode;
			public CStringField Iso3;
			public CStringField Description;
		}

    /// <summary>
    /// One payment record. Money values are decimals. The PSP side has its own PSPAmount and
    /// PSPCurrency next to PaymentAmount and PaymentCurrency, so the two amounts may be in
    /// different currencies.
    /// </summary>
    public class Payment : CIE
    {
			public CInt64Field						PaymentId;
 			public CIntField							ProductNr;
	    public CIntField							CustomerNr;
			public CDecimalField					PaymentAmount;			
			[CynotorFieldInfo("PaymentCurrency")]
			public Currency						  PaymentCurrency;
      public CDecimalField					CreditAmount;
      public CDecimalField					TransCost;
			public CDecimalField					VatCost;
			public CIntField							FreeDays;
			[EnumValueAsString]
      public PaymentMethodInfo	PaymentMethodInfo;
			public CStringField				    ReferencePsp;
			public CStringField         	ReferenceExt;
			[EnumValueAsString]
			public CEnumField<EPaymentStatus>	PaymentStatus;
			public CDateTimeField				  CreationUTC;
			public CDateTimeField				  LastChangeUTC;
			public CIntField							StatusReason;
      [EnumValueAsString]
      public CEnumField<ERecurringType> RecurringType;
			public CIntField              LastRuleId;
      [CynotorFieldInfo("UserIsoCountry")]
      public Country                UserIsoCountry;
      public CDecimalField          PSPAmount;
      [CynotorFieldInfo("PSPCurrency")]
      public Currency               PSPCurrency;
      [EnumValueAsString]
      public CEnumField<EPSP>       Acquirer;
      public CIntField              PsPPaymentType;
    }

    /// <summary>
    /// Each criterion is its own element. The status, method, voucher type and voucher status
    /// criteria hold arrays of enum values rather than a single value.
    /// </summary>
    public class FilterOptions : CIE
    {
      public class IEPeriodUTC : CIE
      {
        public CDateTimeField From;
        public CDateTimeField Till;
      }

      public class IEPaymentStatus : CIE
      {
          public CFieldArray<CEnumField<EPaymentStatus>> PaymentStatuses;
      }

        public class IEPaymentMethod : CIE
        {
            public CFieldArray<CEnumField<EPaymentMethod>> PaymentMethods;
        }

      /// <summary>
      /// Picks one month by Year and Month, with IsUTC as an explicit flag beside them rather than
      /// implied by the class name as in IEPeriodUTC.
      /// </summary>
      public class IEMonth : CIE
      {
        public CIntField Year;
        public CIntField Month;
        public CBoolField IsUTC;
      }

			public class IEPaging : CIE
			{
				public CIntField PageNr;
				public CIntField PageSize;
			}

      public class IEVoucher : CIE
      {
        public CInt64Field VoucherNumber;
      }

      public class IEVoucherType : CIE
      {
          public CFieldArray<CEnumField<EVoucherType>> VoucherTypes;
      }

      public class IEVoucherStatus : CIE
      {
          public CFieldArray<CEnumField<EVoucherStatus>> VoucherStatuses;
      }

      /// <summary>
      /// Two instances of the same From/Till shape let creation time and last-change time be
      /// bounded independently.
      /// </summary>
      public IEPeriodUTC ieCreationPeriod;
      public IEPeriodUTC ieLastChangePeriod;
      public IEPaymentStatus iePaymentStatus;
      public IEPaymentMethod iePaymentMethod;
      public IEMonth ieMonth;
			public IEPaging iePaging;
      public IEVoucher ieVoucher;
      public IEVoucherType ieVoucherType;
      public IEVoucherStatus ieVoucherStatus;
    }

    public class PaymentMethodInfo : CIE
    {
        public CEnumField<EPaymentMethod> PaymentMethod;
        public CStringField Description;
    }

    /// <summary>
    /// Splits methods into two arrays labelled Active and Other through CynotorFieldInfo, both
    /// using the PaymentMethodInfo declared just above.
    /// </summary>
    public class PaymentMethods : CIE
    {
			[CynotorFieldInfo("Active")]
			public CIEArray<PaymentMethodInfo> ieaActive;
			[CynotorFieldInfo("Other")]
			public CIEArray<PaymentMethodInfo> ieaOther;
    }

    public class MyAccountInfo : CIE
    {
      public CStringField BrowserId;
      public CStringField LocalStorageId;
	}

	/// <summary>
	/// This class declares its own nested PaymentMethodInfo, which hides the outer one inside it.
	/// So the PaymentMethods array here holds entries with risk type, status, status info and
	/// amounts. Code outside must name that type AvailablePaymentMethods.PaymentMethodInfo.
	/// </summary>
	public class AvailablePaymentMethods : CIE
	{
		public CIEArray<PaymentMethodInfo> PaymentMethods;
		public CIEArray<TopUpNumber> TopUpNumbers;
		public CIEArray<SMSTopUpNumber> SMSTopUpNumbers;
		public CIEArray<SuccesfulPaymentMethodInfo> SuccesfulPaymentMethods;

		/// <summary>
		/// Credit and paid amounts each appear twice, as a decimal and as an Int64 field named
		/// InMilliCents. They are independent fields, so each has to be set on its own.
		/// </summary>
		public class PaymentAmount : CIE
		{
			public CIntField Code;
			public CDecimalField CreditAmount;
			public CInt64Field CreditAmountInMilliCents;
			public CDecimalField Amount;
			public CInt64Field AmountInMilliCents;
			public CIntField FreeDays;
		}

		public class PaymentMethodInfo : CIE
		{
			/// <summary>
			/// Values run in declaration order from Active = 0 to HighBalance = 9, so inserting one
			/// shifts every later number.
			/// </summary>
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
				NonRiskDisallowed,
				HighBalance
			}

			public CEnumField<EPaymentMethod> PaymentMethod;
			public CIntField RiskType;
			public CEnumField<EPaymentMethodStatus> PaymentMethodStatus;
			public CInt64Field PaymentMethodStatusInfo;

			public CIEArray<PaymentAmount> PaymentAmounts;
		}

		/// <summary>
		/// Carries the same pricing fields as SMSTopUpNumber (decimal and Int64 Cents pairs,
		/// FreeDays, IsoCurrency). It is identified by Number and NoCode instead of KeyWord,
		/// ShortCode and AutoRecharge.
		/// </summary>
		public class TopUpNumber : CIE
		{
			public CIntField Code;
			public CStringField Number;
			public CIntField NoCode;
			public CDecimalField PricePerCall;
			public CInt64Field PricePerCallCents;
			public CDecimalField TopupWith;
			public CInt64Field TopupWithCents;
			public CIntField FreeDays;
			public CIntField IsoCurrency;
		}

		public class SMSTopUpNumber : CIE
		{
			public CIntField Code;
			public CStringField KeyWord;
			public CStringField ShortCode;
			public CIntField AutoRecharge;
			public CDecimalField PricePerCall;
			public CInt64Field PricePerCallCents;
			public CDecimalField TopupWith;
			public CInt64Field TopupWithCents;
			public CIntField FreeDays;
			public CIntField IsoCurrency;
		}

		public class SuccesfulPaymentMethodInfo : CIE
		{
			public CIntField AccountType;
			public CIntField SubAccountType;
			public CDateTimeField LastSuccessfulPayment;
		}
	}

	/// <summary>
	/// Holds the same voucher and redeemer fields as Voucher, without the reseller product number,
	/// customer number and name.
	/// </summary>
	public class VoucherDetails : CIE
    {
      public CInt64Field VoucherNumber;
      public CEnumField<EVoucherType> VoucherType;
      public CDateTimeField tCreation;
      public CDecimalField VoucherAmount;
      public CEnumField<EVoucherStatus> VoucherStatus;
      public CDateTimeField Redeemed;
      public CIntField RedeemerProductNr;
      public CIntField RedeemerCustomerNr;
      public CStringField RedeemerName;
    }

    public class Voucher : CIE
    {
      public CInt64Field VoucherNumber;
      public CEnumField<EVoucherType> VoucherType;
      public CDateTimeField tCreation;
      public CIntField ResellerProductNr;
      public CIntField ResellerCustomerNr;
      public CStringField ResellerName;
	    public CDecimalField VoucherAmount;
      public CEnumField<EVoucherStatus> VoucherStatus;
      public CDateTimeField Redeemed;
      public CIntField RedeemerProductNr;
      public CIntField RedeemerCustomerNr;
      public CStringField RedeemerName;
    }

    /// <summary>
    /// Vouchers and PurchaseViewInfo both return a MaxPageNr beside their list, matching the PageNr
    /// and PageSize sent in FilterOptions.iePaging.
    /// </summary>
    public class Vouchers : CIE
    {
		public CIntField MaxPageNr;
		public CIEArray<Voucher> VoucherList;
    }

    /// <summary>
    /// Amounts here are Int64 fields, not the decimals used in Payment. Type, SubAccountType and
    /// Status are plain integers rather than enums.
    /// </summary>
    public class PurchaseViewData : CIE
    {
      public CDateTimeField BookTime;
      public CDateTimeField PurchaseTime;
      public CIntField Type;
      public CIntField SubAccountType;
      public CStringField Description;
      public CInt64Field ExclAmount;
      public CInt64Field InclAmount;
      public CInt64Field VatCost;
      public CInt64Field TransCost;
      public CIntField CompanyId;
      public CIntField ContractId;
      public CIntField Status;
      public CStringField OrderCode;
    }

    public class PurchaseViewInfo : CIE
    {
	    public CIntField MaxPageNr;
		public CIEArray<PurchaseViewData> PurchaseViewDataList;
	}
    #endregion
    #region Enums
    /// <summary>
    /// Numbering starts at 1, so GetPaymentOverview is 1 and GetAllPurchases is 8. A zero,
    /// default-valued type matches no request.
    /// </summary>
    public enum EMessageType
    {
		GetPaymentOverview = 1,
		GetAllCountries,
		GetAllCurrencies,
		GetPaymentMethods,
		GetAvailablePaymentMethods,
		GetVouchers,
		GetVoucherDetails,
		GetAllPurchases

    }

    /// <summary>
    /// NoError is 0, so a default-valued code reads as NoError. VoucherNotFound is 4.
    /// </summary>
    public enum EError
    {
      NoError,
      SystemError,
      UserNotFound,
      NawDetailsNotFound,
      VoucherNotFound
    }
    #endregion
    #region Public Members
    public MessageType		ieMessageType;
    public Result					ieResult;
    public SessionInfo		ieSessionInfo;
    public Header					ieHeader;
    public CustomerInfo		ieCustomerInfo;
    public FilterOptions	ieFilterOptions;
    public PaymentMethods iePaymentMethods;
    /// <summary>
    /// CynotorFieldInfo gives these arrays the names Payments, Countries and Currencies, without
    /// the iea prefix of the members.
    /// </summary>
    [CynotorFieldInfo("Payments")]
    public CIEArray<Payment>	ieaPayments;
		[CynotorFieldInfo("Countries")]
		public CIEArray<Country> ieaCountries;
		[CynotorFieldInfo("Currencies")]
		public CIEArray<Currency> ieaCurrencies;
    public MyAccountInfo ieMyAccountInfo;
    public AvailablePaymentMethods ieAvailablePaymentMethods;
    public VoucherDetails	ieVoucherDetails;
    public Vouchers 	ieVouchers;
    public PurchaseViewInfo iePurchaseViewInfo;
    #endregion

    /// <summary>
    /// Adds no initialisation beyond what the CMessage base constructor does.
    /// </summary>
    public PaymentDataServerMessageV2()
		{

		}
  };
}
