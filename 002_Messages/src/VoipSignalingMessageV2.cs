/*
 * Declares the enumerations for version 2 signaling messages: a message-type set holding only an
 * invalid zero entry, and result codes that mix implicit and explicit values. The class has no
 * fields, and its constructor does nothing.
 */
using System;

namespace Messages
{
	public class VoipSignalingMessageV2
	{
		public VoipSignalingMessageV2()
		{	
		}

		#region Message-Specific Enumerations (to select IE repetition)
		public enum EMessageType
		{
			/// <summary>
			/// Zero is the default of an unassigned EMessageType, so a fresh field reads as
			/// mtInvalid.
			/// </summary>
			mtInvalid = 0,
		};

		public enum EResult
		{
			/// <summary>
			/// Implicit numbering starts here at 0, so resSuccess is 1 and resConnectionDisabled
			/// ends the run at 16.
			/// </summary>
			resUnknown,
			resSuccess,
			resUserAlreadyExists,
			resUserNotFound,						
			resServerError,
			resDatabaseInaccessible,
			resMaxContactsLimitReached,
			resUserNotLoggedOn,						
			resInvalidUserName,
			resInvalidPassword,
			resInvalidProduct,
			resInvalidBrand,
			resInvalidSearchString,
			resUnsupportedFeature,
			resServerTimeout,
			resInvalidClientVersion,
			resConnectionDisabled,
			/// <summary>
			/// Explicit values resume at 18, so no member equals 17.
			/// </summary>
			resRegisterDeniedEmailAlreadyRegistered = 18,
			resRegisterDeniedCountryBlocked = 19,
			resRegisterDeniedCountryNotFound = 20,
			resRegisterDeniedIpNotMatchedToCountry = 21,
			resRegisterDeniedTooManyRegistrations = 22,
			resRegisterDeniedUserBlockedByIpAndMacAddress = 23,
			/// <summary>
			/// Values jump from 23 to 29 here, so 24 to 28 match no member.
			/// </summary>
			resServerTooBusy = 29, // Server unable to handle this request

			resClientError = 30, // (Re)register refused because the client will not work as expected.
			resCallForwarded = 31, // (Re)register refused because the client has Call Forwarding turned on.

			resRegisterDeniedTooManyRegistrationsOnUniqueId = 32,
			resRegisterDeniedUserBlockedByUniqueId = 33,
			resInvalidVerificationCode = 34,
			resInvalidGroupName = 35,
			resMaxGroupsLimitReached = 36,
			resMaxGroupLevelLimitReached = 37,
			resGroupNotEmpty = 38,

			resSelfDestruct = 39, // resServerUpgradeInProgress if there's a human verson :)

			/// <summary>
			/// Implicit numbering resumes after resSelfDestruct, so this is 40 and each following
			/// entry adds one; for example, resFailed is 45.
			/// </summary>
			resInvalidPassword_TooShort,
			resInvalidPassword_SameAsUsername,
			resInvalidPassword_AllSameChars,
			resInvalidPassword_OnlyIncDecrRange,
			resInvalidPassword_ReservedWord,

			resFailed,
			resScheduled,

			resInvalidGroupNumber,
			resInvalidPhonenumber,

			resFreeTrail,
			resAccountDisabled,
			resInvalidPasswordLastChance,
			resInvalidPasswordLockedOut,

			resFreeTrailNoUserInfo,
			resInvalidEmailAddress,
			resMobileVerified,

			resNoCarrierAvailable,
			resInvalidSelderoProduct,
			resVerifyVelocityExceeded,

			resMaxPhonenumbersInUse,
			resFixPhoneVerified,
			resProhibited,
			resFraud,

			resFailedConnected,
			resFailedNotConnected,
			resPhoneByNarratorVerified,

			resConnected,
			resBanned,

			resInvalidPrBrSelderoCombi,
			resEmailAddressTooLong,
			resIpBlocked,
			resVelocityExceeded,
			resDisallowedByRuleProcessor, // Same as resClientError
			resSIPDisallowed,

			resInvalidClientType, // Client Type validation error
			
			resPincodeUnableToValidate,
			resPincodeNotValid,
			resPincodeBlocked,
			resPincodeRequired,
			resPincodeUnhandled,

			/// <summary>
			/// Counting on from 40, the two-factor codes are 80 and 81, the highest values in this
			/// enum.
			/// </summary>
			resTwoFactorAuthenticationRequired,
			resTwoFactorAuthenticationFailed,
		}
		#endregion
	};
}
