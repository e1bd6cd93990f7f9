/*
 * Defines a message of six elements: payment status, message type, payment identifier, fraud flag,
 * error text and description. Each element is a CIE subclass wrapping one typed field.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
	public class VoipAccountToolMessage : CMessage
	{
		public VoipAccountToolMessage.PaymentStatus             iePaymentStatus;
		public VoipAccountToolMessage.MessageType               ieMessageType;
		public VoipAccountToolMessage.PaymentId                 iePaymentId;
		public VoipAccountToolMessage.IsFraud                   ieIsFraud;
		public VoipAccountToolMessage.Error                     ieError;
		public VoipAccountToolMessage.Description               ieDescription;

		//PaymentStatus
		public class PaymentStatus : CIE 
		{
			/// <summary>
			/// Values are explicit and spaced in steps of ten, with gaps at 50 and 80, so each
			/// number stays fixed whatever the declaration order.
			/// </summary>
			public enum EPaymentStatus
			{
				eNew=0,
				ePending=10,
				eSuccess=20,
				eFailed=30,
				eCancelled=40,
				eChargeback=60,
				eRefund=70,
				eRejected=90,
				eExpired=100,
				eRemoved=110,
				eUnmatched=120,
				eFraud=130,
				eSuspicious=140
			};
			public CEnumField<EPaymentStatus>   ePaymentStatus;
		}

		//MessageType
		public class MessageType : CIE 
		{
			/// <summary>
			/// Implicit members continue from the previous value, giving 0 to 4, 6, 7 and 9 to 14;
			/// each number times ten equals the matching EPaymentStatus value, for example
			/// ePaymentRefund 7 and eRefund 70.
			/// </summary>
			public enum EMessageType
			{
				ePaymentNew,
				ePaymentPending,
				ePaymentSuccess,
				ePaymentFailed,
				ePaymentCancelled,
				ePaymentChargeback=6,
				ePaymentRefund,
				ePaymentRejected=9,
				ePaymentExpired,
				ePaymentRemoved,
				ePaymentUnmatched,
				ePaymentFraud,
				ePaymentSuspicious
			};
			public CEnumField<EMessageType>     eMessageType;
		}

		//PaymentId
		public class PaymentId : CIE 
		{
			public CInt64Field                  ui64PaymentId;
		}

		//IsFraud
		public class IsFraud : CIE 
		{
			public CBoolField                   bIsFraud;
		}

		//Error
		public class Error : CIE 
		{
			public CStringField                 sError;
		}

		//Description
		public class Description : CIE 
		{
			public CStringField                 sDescription;
		}
	}
}
