using System;
using Cynotor.Ng.Messaging;
using static Cynotor.Enums;

namespace Messages
{
	/// <summary>
	/// Message definition for the verification service. Each nested CIE subclass is one information
	/// element, and each m_ie field below carries one of them.
	/// </summary>
	public class VerificationServerMessage : CMessage
	{
		/// <summary>
		/// Shared default instance, created once when the type is first used. Each constructor call
		/// still makes a separate, independent message.
		/// </summary>
		public static VerificationServerMessage Instance { get { return _instance; } }

		private static VerificationServerMessage _instance = new VerificationServerMessage();

		public VerificationServerMessage()
		{
		}

		#region Message-Specific Enumerations (to select IE repetition)
		public class MessageType : CIE
		{
			/// <summary>
			/// Values are implicit, counting from 0 (Unknown = 0, SetVerifiedStatus = 15). Add new
			/// members only at the end; inserting or reordering shifts every later numeric value.
			/// </summary>
			public enum EMessageType
			{
				Unknown,
				StartSmsVerify,
				StartNarratorVerify,
				ValidateVerification,
				StartEmailVerify,

				// New account, change email account, reset password
				StartEmailRevocation, // Reset password
				StartEmailChange,
				StartEmailNewAccount,

				// Authenticate if user is likely to get welcome bonus
				StartBonusQuery,

				// Call to a fixed telephone number from your mobile number
				PayPerCall,
				
				// Get Verification Types a user has successfully used
				GetVerificationInfo,

				// Get Verification Types allowed to be used for payment
				GetAllowedVerificationTypesForPayments,

				IsVerified,
				ClearVerifiedNumbers,

				// "Copy verification type to verification info tables"
				SetVerifiedStatus
			} /// Specifies the message's type.

			public CEnumField<EMessageType> m_eType;
		}

		public class VerificationStatus : CIE
		{
			/// <summary>
			/// Implicit values from 0 (SmsEnded = 5), so append only.
			/// </summary>
			public enum EVerificationStatus
			{
				Unknown,
				NarratorCallStarted,
				NarratorCallEnded,
				ValidateReady,
				SmsStarted,
				SmsEnded
			}

			public CEnumField<EVerificationStatus> m_eStatus;
		}
		#endregion

		#region Message-Specific Enumerations (to select IE repetition)
		public class UserName : CIE { public CStringField m_sUsername; }
		public class Password : CIE { public CStringField m_sPassword; }
		public class PhoneNumber : CIE { public CStringField m_sNumber; }
		public class EmailAddress : CIE 
		{ 
			public string m_sEmailAddress;
			public string m_sNewEmailAddress;
		}
		public class Guid : CIE { public CInt64Field m_i64Guid; }
		public class SelderoInfo : CIE
		{
			public CUIntField m_uiSelderoCustomerNumber;
			public CUIntField m_uiSelderoProductNumber;
		}
		public class ProductInfo : CIE
		{
			public CUIntField m_uiProduct;
			public CUIntField m_uiBrand;
		}
		public class Label : CIE
		{
			public CIntField m_iLabel;
		}
		public class VerificationTime : CIE { public CDateTimeField m_tVerificationTime; }
		public class VerificationCode : CIE { public CStringField m_sCode; }
		public class Country : CIE { public CIntField m_iCountry; }
		public class Language : CIE { public CStringField m_sLanguage; }
		public class Result: CIE
		{
			/// <summary>
			/// Codes are grouped by decade. 0 to 2 are general, 100s are account checks, 1000s are
			/// narrator calls, 10000s are SMS and 100000 is code validation. Keep a new code inside
			/// the range of its group.
			/// </summary>
			public enum EResultCode 
			{
				rcUnknown,
				rcSuccess,
				rcSystemError,
				/// <summary>
				/// rcUnknown, rcSuccess and rcSystemError stay implicit (0, 1, 2). The explicit
				/// numbers start here.
				/// </summary>
				rcAccountCliInBlockedPrefixes = 100,
				rcAccountCliInBnrFraudBlock = 101,
				rcAccountCliInBlockedPRSPrefixes = 102,
				rcAccountCliInvalidNumber = 103,
				rcAccountCliVelocityExceeded = 104,
				rcAccountUsernameVelocityExceeded = 105,
				rcAccountLockVelocityExceeded = 106,
				rcAccountFraudDetectionByHitList = 107,
				rcAccountCliInGmsBlockedPrefixes = 108,
				/// <summary>
				/// 1001 is not assigned in the narrator range.
				/// </summary>
				rcNarratorFailedToStartCall = 1000,
				rcNarratorConnectedNoCodePlayed = 1002,
				rcNarratorNoAnswer = 1003,
				rcNarratorBusy = 1004,
				rcSmsNotMobileNumber = 10000,
				rcSmsFailed = 10001,
				rcValidateInvalidCode = 100000	
			}

			/// <summary>
			/// Implicit values from 0 (BonusDisabled = 18). The comment lines between members do
			/// not affect numbering, so any insertion renumbers everything after it.
			/// </summary>
			public enum EVerificationResult
			{
				Unknown, // Unknown result

				// System ends with the following reason codes
				ServerError, // System error on server
				CliBlocked, // Blocked caller's phone number 
				Fraud, // fraud activity detected
				VelocityExceeded, // Too many request attempts by a user through the phone number

				IncorrectCode, // Verification code not equal to the registration code

				// Narrator ends with the following reason codes
				NarratorNoCodeAnnounced, // Call was accept but the Narrator failed to play the code
				NarratorNoanswer, // Online status findout failed due to nobody answering the phone
				NarratorBusy, // Online status findout failed due to busy tone
				NarratorInvalidNumber, // Online status findout failed due to invalid phone number
				NarratorDialingFailed, // Online status findout failed due to other reason
				NarratorUndefined, // Undefined 

				// SMS ends with the following reason codes
				NotMobileNumber, // Tried using a non-mobile phone number when using the SMS verification method

				// Message rejected due to mismatching SMS carrier - note that the system 
				// automatically tries carrier #2 and #3, so this should result in an error 
				// if this is not the case
				SmsFailed, // Someting went wrong with the SMS carrier (e.g. no internet 
				// connectivity or wrong SMS account details)

				// Pay-Per-Call
				InvalidSearchString, // The password contains unallowed characters (real error)
				InvalidPhoneNumber, // The fixed line telephone number is not in the allowed list
				BonusReceived, // The user (already) received the welcome bonus
				BonusNotReceived, // The user is not yet using the service and is (already) expected 
				// to receive the welcome bonus
				BonusDisabled // The service does not support the welcome bonus for this reseller
			}

			/// <summary>
			/// m_eResult and m_eResultCode come from two unrelated enums and are set independently.
			/// Neither is derived from the other or from m_bSuccess here.
			/// </summary>
			public CBoolField m_bSuccess;
			public CStringField m_sDescription;
			public CEnumField<EVerificationResult> m_eResult;
			public CEnumField<EResultCode> m_eResultCode;
		}
		public class EndCause : CIE
		{
			/// <summary>
			/// The members up to CallSetupTimeout have explicit values 0 to 60. Everything after it
			/// is implicit and continues the count (NoCode = 61, WrongCode = 62,
			/// MediaTypeNotSupported = 77). An explicit value added or changed below 60 does not
			/// move these, but inserting among the implicit members does.
			/// </summary>
			public enum EVerificationEndCause
			{
				Undefined			= 0,
				Normal				= 1,
				Busy				= 2,
				NoAnswer			= 3,
				NetworkFailure		= 4,
				BalanceTooLow		= 5,
				DestinationNotFree  = 6, // When payment conditions red
				TimeLimitReached	= 7,
				IpAddressCountryBlocked = 8,
				InvalidNumber		= 9, // When not allowed by ISP
				NoChargeInfo		= 10, // When payment endpoint not found
				SELDEROConditionRed		= 11, // When LGC response code is red
				SELDERONoUserInfo		= 12,
				NoRDCResponse		= 13, // When VRP timedout waiting for response from RDC
				SELDERODayAmountExceeded = 14,
				SELDEROWeekAmountExceeded = 15,
				UserBlockedByIpAndMacAddress = 16, // VICW Velocity check block
				UserBlockedByIpAddress = 17, // New velocity check which only blocks IP address (without any arbitration logic)
				UserBlockedByMacAddress = 18,
				FreeTimeLimitReached = 19,	// VICW used TLC too often
				TestTimeLimitReached = 20, //Enigma test: "TEST TIME LIMIT EXCEEDED"
				SoundDeviceProblems = 21,			// The message could not be played through. System Failure
				ClientLoggedOff = 22,				// Client logged off. System Failure.
				ClientStopped = 23,					// Client stopped. System Failure.
				Rejected = 24,						// The server rejected the call. System Failure.
				ClientSystemError = 25,				// An error occured while in the client state machine. System Failure.
				CryptoError = 26,					// The Payment CBC (encryption) could not be started. System Failure.
				NoMediaReceived = 27,				// Called party might have hung-up  too quickly
				OtherPartyNotLoggedOn = 28,			// Other party not logged on
				OtherPartyNotFound = 29,			// When called party could not be found
				MaxFreeTrialCallsReached = 30,       // When the 3rd free trial call to a non BNG endpoint is reached
				Answered = 31,						// When a Video call was answered
				P2PCommunicationImpossible = 32,	// When two peers could not reach each other (NAT)
				UserBlockedByFraudDetection = 33, // User blocked by fraud detection
				FairUsePolicyLimitReached = 34, // Fair use policy exceeded
				DestinationNotSupported = 35,		// The called number is a Facetime/Skype ID
				EmptyMessage = 36,					// the message or recordMessage call didn't contain a URL
				MaxTariffExceeded = 37, // Set by MessageManager
				RecordingLimitReached = 38,
				ClockError = 39, // Local clock set incorrectly
				MaxScheduleOffset = 40, // Too early or to late to start a scheduled announcement
				NoRouteFound = 41, // No route found for destination
				SystemInMaintenance = 42, // the call cannot be placed due to system maintenance
				CarrierFailure = 43, // Carrier sent a final response with this error code
				SipCallNotAllowed = 44, // SIP is disallowed
				InvalidVersion = 45, // client has outdated version
				IpDdiPerHourExceeded = 46, // Client unable to place call at this time
				ResellerBalanceTooLow = 47,	// Reseller account has insufficient credits
				UnsupportedFeature    = 48, // The client does not support the requested feature
				Phone2PhoneUserLimitReached = 49, // When a user has reached the phone2phone limit.
				Phone2PhoneIPLimitReached = 50, // When an IP has reached the phone2phone limit.
				NoResellerModuleResponse = 51, // Server unable to connected to the reseller module
				SMSTotalPerHourIpLimitReached = 52,  // When an IP exceeds the Hour limit for sending SMSs
				SMSTotalPerHourUserLimitReached = 53,  // When an user exceeds the Hour limit for sending SMSs

				// Pay per call
				BonusReceived = 54,
				BonusNotReceived = 55,
				BonusDisabled = 56,
				LowCallerDownloadLimitReachedBnr = 57,
				LowCallerDownlandLimitReachedIP = 58,

				// Online Presence
				UserBlocked = 59, // User has been blocked by VCS

				// Internal Verification End Causes
				CallSetupTimeout = 60, //Waiting too long for remote party to pick up
				/// <summary>
				/// Implicit value 61, following CallSetupTimeout = 60.
				/// </summary>
				NoCode,
				WrongCode,

				Disconnected,
				DialingFailed,

				DisplauncherProcessingError,//Error in VRP
				DtmfReceived,			// The user pressed a key to test??

				CodeAnnounced,

				// Online Status Query
				NoCodeAnnounced,	// Call routed but the verification code could not be announced

				// Verification Server
				VerifyVelocityExceeded, // When a user has tried to send to many verifications
				TooManyAttempts,
				NoTransactionFound,
				TransactionOngoing, //When two(>2) verification requests are made from the same client

				NewVerifyAttempt,

				// Pay Per Call Velocity check block due to click fraud
				RPSMSTotalPerHourLimitReached,
				RPDemoSmsBlocked,	//Attempt to send SMS to a demo 
				UserBlockedBySelderoRings,

				// Cynotor UCC-785: "adding support for a new media type for video call & call forwarding service"
				MediaTypeNotSupported
			}
	
			public CEnumField<EVerificationEndCause> m_eEndCause;
		}

		// Backward compatible; duplicates from user server
		public class VerificationInfo : CIE
		{
			public CStringField m_sPhoneNumber;
			public CEnumField<EVerificationType> m_eVerificationType;
			public CDateTimeField m_dtUtcVerificationTime;
			public CBoolField m_bValidForPayment;
		}

		/// <summary>
		/// Declared at message level, not inside VerificationInfo, so other elements can refer to
		/// it as well. Implicit values from 0 (UAV = 5).
		/// </summary>
		public enum EVerificationType
		{
			Unknown,
			Sms,
			Narrator,
			Email,
			PayPerCall,
			UAV
		}

		// Backward compatible; duplicates from user server
		public class AllowedVerificationTypesForPayments : CIE
		{
			public CBoolField m_bSms;
			public CBoolField m_bNarrator;
		}
		public class ProcessVersion : CIE
		{
			// Copied from cynotor.asn.general.Process
			public enum EProcess
			{
				ptUnspecified,
				ptClient,
				ptConnectionServer,
				ptUserServer,
				ptQueryServer,
				ptRuleServer,
				ptSIPClient,
				ptWebCallDirectTool,
				ptSIPRegistration,
				ptH323Client,
				ptBulkSmsServer,
				ptVICWebClient,
				ptDisplauncher,
				ptUserServerPortal,
				ptVerificationServer,
				ptServiceProcessor,
				ptNgClientUnspecified,
				ptVtpWindowsClient,
				ptVtpiPhoneClient,
				ptTcpiPhoneClient,
				ptVtpAndroidClient,
				ptTcpAndroidClient,
				ptVtpSymbianClient,
				ptTcpSymbianClient,
				ptMobileRegistrationServer,
				ptVtpBlackBerryClient,
				ptTcpBlackBerryClient,
				ptVtpWindowsPhone7Client,
				ptTcpWindowsPhone7Client,
				ptMobileClient
			}
			public CEnumField<EProcess> m_eProcess;
			public CUIntField m_uiMajorVersion;
			public CUIntField m_uiMinorVersion;
			public CUIntField m_uiBuildVersion;
		}
		public class Platform : CIE
		{
			/// <summary>
			/// EPlatform comes from Cynotor.Enums, not from this message.
			/// </summary>
			public CEnumField<EPlatform> m_ePlatform;
		}
		#endregion

		#region Attributes
		// Assigned to m_eType
		public MessageType m_ieMessageType;

		// Assigned to m_eStatus
		public VerificationStatus m_ieVerificationStatus;

		// Assigned to m_sUsername
		public UserName m_ieUserName;

		// Assigned to m_sPassword
		public Password m_iePassword;

		// Assigned to m_sNumber
		public PhoneNumber m_iePhoneNumber;
		public EmailAddress m_ieEmailAddress;
		
		public Guid m_ieGuid;
		
		public SelderoInfo m_ieSelderoInfo;
		public ProductInfo m_ieProductInfo;

		public Label		 m_ieLabel;

		// Assigned to m_tVerificationTime
		public VerificationTime m_ieVerificationTime;

		// Assigned to m_sCode
		public VerificationCode m_ieVerificationCode;

		// Assigned to m_iCountry
		public Country m_ieCountry;

		// Assigned to m_sLanguage
		public Language m_ieLanguage;

		public Result m_ieResult;

		// Assigned to m_eEndCause
		public EndCause m_ieEndCause;

		// Assigned to m_eVerificationType
		// size of array indicates number of verification info's
		public CIEArray<VerificationInfo> m_ieVerificationInfo;
		public AllowedVerificationTypesForPayments m_ieAllowedVerificationTypesForPayments;
		public ProcessVersion m_ieProcessVersion;

		public Platform m_iePlatform;
		#endregion
	}
}
