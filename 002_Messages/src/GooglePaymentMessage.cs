/*
 * Defines the payload for Google in-app purchase traffic. A message type picks among a price-list
 * request, a purchase-state change and a payment. Separate elements carry the product list, the
 * customer identity, the signed notification and the notification IDs being confirmed.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
	public class GooglePaymentMessage : CMessage
	{
		#region IE Class definitions
		public class MessageType : CIE
		{
			public enum EMessageType
			{
				eGetPriceList,
				eInAppPurchaseStateChanged,
				ePreformPayment,
			}

			public CEnumField<EMessageType>	eMessageType;
		}

		public class InAppPurchaseProduct : CIE
		{
			public CStringField	sProductName;
			public CUIntField	uiCreditCents;
		}

		public class CustomerIdentifier : CIE
		{
			public CStringField				sUserName;
			/// <summary>
			/// Customer and product numbers are unsigned here, while ApplePaymentMessage carries
			/// them as signed CIntField values, so mapping between the two needs a range check.
			/// </summary>
			public CUIntField				uiCustomerNr;
			public CUIntField				uiProductNr;
			public CStringField				sDeviceID;
			public CIntField				nCompanyID;
		}

		public class InAppNotification : CIE
		{
			public CStringField				sSignedData;
			public CStringField				sSignature;
		}
 
		public class NotificationConfirmation : CIE
		{
			/// <summary>
			/// Holds any number of notification IDs, one CStringField per entry.
			/// </summary>
			public CFieldArray<CStringField> m_NotificationIdList;
		}
		#endregion

		#region Public Members
		public MessageType				ieMessageType;
		public CIEArray<InAppPurchaseProduct> m_cInAppPurchaseProductList;
		public CustomerIdentifier		CCustomerIdentifier;
		public InAppNotification		CInAppNotification;
		public NotificationConfirmation CNotificationConfirmation;
		#endregion
	}
}
