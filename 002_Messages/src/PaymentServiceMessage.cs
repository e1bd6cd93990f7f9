/*
 * Defines the top-level payment service message. It can carry an Apple, Google, query-server or
 * VoIP account tool message through small CIE wrapper classes, plus a Result element and a
 * client-facing error description. Success and Failed fill Result and mark it present.
 * EERrorToString and EPaymentPlatformToString turn the two enums into display text and return "Not
 * Set" for anything unmatched.
 */
using Cynotor.Ng.Messaging;
using Messages;

namespace Messages
{
	public class PaymentServiceMessage : CMessage
	{
		#region IE Class definitions
		public class Result : CIE
		{
			public CBoolField			bSuccess;
			public CStringField			sDescription;
			public CEnumField<EError>	eError;
		}

		public class ErrorDescriptionForClient : CIE
		{
			public CStringField			sDescription;
		}

		#endregion

		public enum EError
		{
			eNoError,
			eSystemError,
			/// <summary>
			/// Velocity codes start at 201 and run to 214 in declaration order, leaving 2 to 200
			/// unused. A value cast from that gap falls to "Not Set" in EERrorToString.
			/// </summary>
			eVelocityHitCustomerDayTrx = 201,
			eVelocityHitCustomerWeekTrx,
			eVelocityHitCustomerMonthTrx,
			eVelocityHitDeviceDayTrx,
			eVelocityHitDeviceWeekTrx,
			eVelocityHitDeviceMonthTrx,
			eVelocityHitCustomerLock,
			eVelocityHitDeviceLock,
			eVelocityHitCustomerDayAmount,
			eVelocityHitCustomerWeekAmount,
			eVelocityHitCustomerMonthAmount,
			eVelocityHitDeviceDayAmount,
			eVelocityHitDeviceWeekAmount,
			eVelocityHitDeviceMonthAmount
		}

        /// <summary>
        /// The explicit values leave 8 and 9 unassigned, and the two test platforms sit at 10 and
        /// 11.
        /// </summary>
        public enum EPaymentPlatform
        {
            eUndetermined   = 0,
            eMyAccountMobile = 1,
            eMyAccountDesktop = 2,
            eMyAccountOrderService = 3,
            eOfflinePayments = 4,
            eApps = 5,
            eTunnelDesktop = 6,
            eTunnelMobile = 7,
            TestPaymentCYNOTOR = 10,
            TestPaymentMyAccount = 11
        }


		#region Public Functions
		/// <summary>
		/// Marks ieResult present and overwrites all three fields, clearing any earlier description
		/// and error code.
		/// </summary>
		public void Success()
		{
			ieResult.Present			= true;
			ieResult.bSuccess		= true;
			ieResult.sDescription	= "";
			ieResult.eError		= EError.eNoError;
		}

		/// <summary>
		/// Sets only Present, bSuccess and sDescription. eError keeps whatever it held before, so a
		/// caller that needs a specific code must assign it separately.
		/// </summary>
		public void Failed(string sDescription)
		{
			ieResult.Present			= true;
			ieResult.bSuccess		= false;
			ieResult.sDescription	= sDescription;
		}

		/// <summary>
		/// Groups codes by period, so the customer and device variants, by count or amount, of the
		/// same day, week or month share one text. For example, 212 (eVelocityHitDeviceDayAmount)
		/// gives the "this day" message. The two lock codes, 207 and 208, share the "in progress"
		/// text.
		/// </summary>
		static public string EERrorToString(EError eResult)
		{
			switch(eResult)
			{
				case EError.eNoError:
					return "";
				case EError.eSystemError:
					return "System Error";
				case EError.eVelocityHitCustomerDayTrx:
				case EError.eVelocityHitDeviceDayTrx:
				case EError.eVelocityHitCustomerDayAmount:
				case EError.eVelocityHitDeviceDayAmount:
					return "Payment is not allowed this time because of a payment limitation this day.";
				case EError.eVelocityHitCustomerWeekTrx:
				case EError.eVelocityHitDeviceWeekTrx:
				case EError.eVelocityHitCustomerWeekAmount:
				case EError.eVelocityHitDeviceWeekAmount:
					return "Payment is not allowed this time because of a payment limitation this week.";
				case EError.eVelocityHitCustomerMonthTrx:
				case EError.eVelocityHitDeviceMonthTrx:
				case EError.eVelocityHitCustomerMonthAmount:
				case EError.eVelocityHitDeviceMonthAmount:
					return "Payment is not allowed this time because of a payment limitation this month.";
				case EError.eVelocityHitCustomerLock:
				case EError.eVelocityHitDeviceLock:
					return "Sorry, We already have a Payment in progress.";
				default:
					return "Not Set";
			}

		}

		/// <summary>
		/// eApps maps to "InAppPurchase". eUndetermined and any unlisted value, such as a cast 8,
		/// return "Not Set".
		/// </summary>
		static public string EPaymentPlatformToString(EPaymentPlatform ePaymentPlatform)
		{
			switch(ePaymentPlatform)
			{
				case EPaymentPlatform.eApps:
					return "InAppPurchase";
				case EPaymentPlatform.eMyAccountDesktop:
					return "MyAccount for Desktop";
				case EPaymentPlatform.eMyAccountMobile:
					return "MyAccount for MobileDevices";
				case EPaymentPlatform.eMyAccountOrderService:
					return "MyAccount OrderService";
				case EPaymentPlatform.eOfflinePayments:
					return "Offline Payment";
				case EPaymentPlatform.TestPaymentMyAccount:
					return "Test MyAccount";
				case EPaymentPlatform.TestPaymentCYNOTOR:
					return "Test CYNOTOR";
                case EPaymentPlatform.eTunnelDesktop:
                    return "Tunnel Desktop";
                case EPaymentPlatform.eTunnelMobile:
                    return "Tunnel Mobile";
                case EPaymentPlatform.eUndetermined:
				default:
					return "Not Set";
			}
		}
		#endregion
		#region Public Members
		public Result					ieResult;
		public ErrorDescriptionForClient ieErrorDescriptionForClient;
        /// <summary>
        /// Inside this class these four type names resolve to the nested wrapper classes below, not
        /// to the standalone messages of the same name.
        /// </summary>
        public ApplePaymentMessage      ieApplePaymentMessage;
        public GooglePaymentMessage     ieGooglePaymentMessage;
        public QueryServerPaymentMessage ieQueryServerPaymentMessage;
		public VoipAccountToolMessage         ieVoipAccountToolMessage;
		#endregion

		/// <summary>
		/// Each wrapper holds the embedded message in one CMessageField named m. The Messages.
		/// qualifier is needed because the wrapper's own name hides the outer message type here.
		/// </summary>
		public class ApplePaymentMessage : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CMessageField<Messages.ApplePaymentMessage> m;
		}

        public class GooglePaymentMessage : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CMessageField<Messages.GooglePaymentMessage> m;
		}

        public class QueryServerPaymentMessage : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CMessageField<Messages.QueryServerPaymentMessage> m;
		}

        public class VoipAccountToolMessage : Cynotor.Ng.Messaging.CIE
        {
            public Cynotor.Ng.Messaging.CMessageField<Messages.VoipAccountToolMessage> m;
        }
    }
}
