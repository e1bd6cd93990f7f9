/*
 * Defines the payload for an Apple in-app payment request as a message of information elements.
 * Each element wraps one typed field, except LocalizedPrice, which groups four price strings. The
 * message type picks one of two request kinds. The other elements carry the customer, product,
 * transaction, device, country, user name and the binary receipt.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
	public class ApplePaymentMessage : CMessage
	{
		#region IE Class definitions
		public class MessageType : CIE
		{
			/// <summary>
			/// Implicit values make ePerformPayment 0 and ePerformMayDoPayment 1, so a new value
			/// added at the end keeps those numbers, while one inserted earlier shifts them.
			/// </summary>
			public enum EMessageType
			{
				ePerformPayment,
                ePerformMayDoPayment
			}

			public CEnumField<EMessageType>	eMessageType;
		}

		public class Customernr : CIE
		{
			public CIntField				iCustomernr;
		}

		public class Productnr : CIE
		{
			public CIntField				iProductnr;
		}

		public class ProductID : CIE
		{
			public CStringField				sProductID;
		}

		public class TransactionID : CIE
		{
			public CStringField				sTransactionID;
		}

		public class Receipt : CIE
		{
			/// <summary>
			/// The receipt is held as raw bytes, unlike the product and transaction identifiers,
			/// which are strings.
			/// </summary>
			public CBinaryField				btReceipt;
		}

		public class Country : CIE
		{
			public CIntField				iCountryCode;
		}

		public class Username : CIE
		{
			public CStringField				sUsername;
		}

		public class DeviceID : CIE
		{
			public CStringField				sDeviceID;
		}

		public class LocalizedPrice : CIE
		{
			public CStringField				sLocalizedPrice;
			public CStringField				sPrice;
			public CStringField				sCurrencySymbol;
			public CStringField				sCurrencyCode;
		}
		#endregion

		#region Public Members
		public MessageType				ieMessageType;
		public Customernr				ieCustomernr;
		public Productnr				ieProductnr;
		public ProductID				ieProductID;
		public TransactionID			ieTransactionID;
		public Receipt					ieReceipt;
		public Country					ieCountryCode;
		public Username					ieUserName;
		public DeviceID					ieDeviceID;
		public LocalizedPrice			CLocalizedPrice;
		#endregion
	}
}
