/*
 * Defines a request message built from five information elements: a header holding two 64-bit
 * values, a request type, customer details, payment details and a pair of return strings. Each
 * element is a CIE subclass whose public field objects carry the data.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
	public class QueryServerPaymentMessage : CMessage
	{
		public QueryServerPaymentMessage.Header              CHeader;
		public QueryServerPaymentMessage.MessageType         ieMessageType;
		public QueryServerPaymentMessage.CustomerInfo        CCustomerInfo;
		public QueryServerPaymentMessage.PaymentInfo         CPaymentInfo;
		public QueryServerPaymentMessage.RedirectInfo        CRedirectInfo;

		public class Header : CIE
		{
			public CInt64Field i64Hash1;
			public CInt64Field i64Hash2;
		}

		public class MessageType : CIE
		{
			/// <summary>
			/// Members take the implicit values 0 to 3 in declaration order, so reordering or
			/// inserting members changes what each number means.
			/// </summary>
			public enum EMessageType
			{
				ePerformPayment,
				eConfirmPayment,
				eSupportedTypes,
				eGetBankList
			};
			public CEnumField<EMessageType> eMessageType;
		}
		
		public class CustomerInfo : CIE
		{
			public CStringField sUserName;
			public CUIntField uiCustomerNr;
			public CUIntField uiProductNr;
			public CInt64Field i64IpAddress;
			public CIntField uiPlatformId;
		}
		
		public class PaymentInfo : CIE
		{
			public CUInt64Field ui64CreditAmountInCents;
			public CUIntField uiPaymentMethod;
			public CIntField iCode;
		}
		
		public class RedirectInfo : CIE
		{
			public CStringField sReturnUrlSuccess;
			public CStringField sReturnUrlFailed;
		}
	}
}
