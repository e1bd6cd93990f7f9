/*
 * Defines the user-account message, whose kinds cover logon, account creation, phone-number
 * verification, balance, contacts, labels, feedback and auto-login. The kind and error enums sit
 * at message level and are used by the MessageType and Result elements. Many nested CIE types
 * carry user, device, version, contact, phone-number and login data. Four of them are held in
 * CIEArray fields so one message can carry a list. AutoLoginProperties nests its own element
 * types, and PhoneNrInfo and PhoneNumber reuse VoipClientContact.EPhoneNrType. One shared instance
 * is created at type initialization and returned by Instance.
 */
using Cynotor.Ng.Messaging;
using static Cynotor.Enums;

//InternalUsings

namespace Messages
{
    //IncludeIeNameSpaceRef
    public class UserAccountMessage : CMessage    
    {
        //IECodeDefinitionBegin
        public enum EMessageType
		{
			/// <summary>
			/// Numbers are explicit and not contiguous: 6, 7, 9 to 20, 22, 30 to 37 and 39 to 41
			/// have no member. A new kind must take an unused number, since two members sharing one
			/// would be equal as values.
			/// </summary>
			LogonRequest 						= 1,
            LogonRequestAnswer                  = 2,
			UserLogon							= 3,
			UserLogonResponse					= 4,
			CreateAccount						= 5,
			Balance								= 8,
			VoipClientContact					= 21,
			LabelQuery							= 23,
			SetPhoneNumbers						= 24,
			CreateAccountResult					= 25,
			VerifyPhoneNumber					= 26,
			VerifyPhoneNumberResult				= 27,
			VerifyPhoneNumberCode				= 28,
			VerifyPhoneNumberProgress			= 29,
			// Mobile client only
			SendFeedBack						= 38,
			LastContact							= 42,
            RequestAutoLoginCode                = 43,
            RequestAutoLoginCodeResponse        = 44,
            FacebookLogin                       = 45,
            TwoFactorAuthentication             = 46,
		}

        /// <summary>
        /// Unspecified is 0, the default value of the enum; 17 to 19 have no member, and the
        /// password-rule errors occupy 20 to 26.
        /// </summary>
        public enum EError
		{
			Unspecified                         = 0,
			SystemError							= 1,
			AccountDoesntExist					= 2,
			InvalidUsername						= 3,
			UserAlreadyRegistered				= 4,
			EmptyVerificationCode				= 5,
			RegistrationInProgressOnAnotherDevice = 6,
			WrongVerificationCode				= 7,
            TooManyVerificationAttempts         = 8,
			PhoneBusy							= 9,
			DialingFailed						= 10,
			PhoneNotAnswered					= 11,
			VerificationCallInProgress			= 12,
			SelderoProductNotConfigured				= 13,
			NotMobileNumber						= 14,
			SmsFailed							= 15,
			HangupBeforeAnnounceCode			= 16,
            InvalidPasswordTooShort             = 20,
            InvalidPasswordTooLong              = 21,
            InvalidPasswordInvalidCharacter     = 22,
            InvalidPasswordSameAsAccountName    = 23,
            InvalidPasswordAllTheSameCharacters = 24,
            InvalidPasswordIncreasingOrDecreasing = 25,
            InvalidPasswordReservedWord         = 26,
            EmailAddressNotValid                = 27,
            RegistrationDenied                  = 28,
            InvalidPassword                     = 29,
            InvalidVerificationCode             = 30,
		}

        public class MessageType : CIE
        {
			/// <summary>
			/// Typed with the message-level EMessageType rather than an enum nested in this
			/// element, unlike the MessageType elements of the other message classes here.
			/// </summary>
			public CEnumField<EMessageType> m_eMessageType;
		}

		public class Result : CIE
		{
			public CBoolField m_bSuccess;
			/// <summary>
			/// Typed with the message-level EError, with m_sError beside it as free text.
			/// </summary>
			public CEnumField<EError> m_eError;
			public CStringField m_sError;
		}
		
		public class UserResponse : CIE
		{
			/// <summary>
			/// Success is 1, so the enum's default value 0 names no member; values jump from 4 to
			/// 18 for the two-factor outcomes.
			/// </summary>
			public enum EResponse
			{
                Success = 1,
				InvalidUserNamePassword = 2,
				LogonRequestRateBlocked = 3,
                SystemError = 4,
                TwoFactorAuthenticationRequired = 18,
                TwoFactorAuthenticationFailed = 19,
            }
			public CEnumField<EResponse> m_eResponse;
			public CStringField m_sDescription;
		}

		public class PasswordNonce : CIE
		{
			public CUInt64Field m_uc64TimerTick;
			public CStringField m_cNonceValue;
		}

        public class AutoLoginInfo : CIE
        {
            public CInt64Field m_i64UserHash;
            public CInt64Field m_i64Nonce;
            public CInt64Field m_i64LoginHash;
        }

        public class AutoLoginProperties : CIE
        {
            /// <summary>
            /// Element types nested inside AutoLoginProperties and referenced by its two fields, so
            /// this element carries sub-elements rather than plain fields.
            /// </summary>
            public class MaxLoginCount : CIE
            {
                public CUIntField m_uiCount;
            }

            public class ExpirationTime : CIE
            {
                /// <summary>
                /// Unsigned 32-bit, so the largest expressible value is 4294967295 seconds.
                /// </summary>
                public CUIntField m_uiSeconds;
            }

            public MaxLoginCount ieMaxLoginCount;
            public ExpirationTime ieExpirationTime;
        }
		
		public class UserInfo : CIE
		{
			public CStringField m_cUserName;
			public CStringField m_cPassword;
		}
        
        public class TwoFactorAuthenticationCapabilities : CIE
        {
            public CBoolField m_bPhoneNumber;
        }

        public class TwoFactorAuthenticationInfo : CIE
        {
            /// <summary>
            /// unknown is 0, the enum default; phoneNr is the only real method, matching the single
            /// flag in TwoFactorAuthenticationCapabilities.
            /// </summary>
            public enum EAuthenticationMethod
            {
                unknown = 0,
                phoneNr = 1
            }

            public CEnumField<EAuthenticationMethod> m_eAuthenticationMethod;
            public CStringField m_sAuthenticationString;
        }

		public class VoipClientContact : CIE
		{
			/// <summary>
			/// Also used by PhoneNrInfo and PhoneNumber as VoipClientContact.EPhoneNrType, so
			/// changing it changes all three elements; pntUnspecified is 0, the enum default.
			/// </summary>
			public enum EPhoneNrType
			{
				 pntUnspecified = 0, 
				 pntHome = 1, 
				 pntOffice = 2, 
				 pntMobile = 3,
                 pntVoip = 4,
                 pntFax = 5
			}

			public CStringField	m_sFirstName;
			public CStringField	m_sMiddleName;
			public CStringField	m_sLastName;
			public CStringField	m_sCompanyName;
			public CFieldArray<CEnumField<EPhoneNrType> > m_aePhoneNrType;
			public CFieldArray<CStringField> m_asPhoneNumber;
			public CStringField m_sEmailAddress;
			public CStringField m_sAddressStreet;
			public CStringField m_sAddressZIP;
            public CStringField m_sAddressCity;
			public CStringField m_sAddressState;
			/// <summary>
			/// Unsigned here, whereas Country and IpCountry hold their country as a signed int.
			/// </summary>
			public CUIntField m_uiIsoCountryCode;
		}

		public class SelderoProductInformation : CIE
		{
            public CUIntField m_iSelderoProductNr;
		}
		
		public class BalanceInformation : CIE
		{
			/// <summary>
			/// Signed 64-bit, so a negative balance can be represented; the currency travels
			/// separately as a string.
			/// </summary>
			public CInt64Field m_i64Balance;
			public CStringField m_sCurrency;
		}

		public class LabelInfo : CIE
		{
            public CUIntField m_uiProduct;
            public CUIntField m_uiBrand;
            public CUIntField m_uiSelderoProduct;
            public CStringField m_sDescription;
		}

		public class VersionInformation : CIE
		{
            /// <summary>
            /// Numbers 1 to 6 and 100 line up with Feedback.EApplicationType, but the two are
            /// distinct types, so moving a value between them needs a cast; 7 exists only here.
            /// </summary>
            public enum EApplicationType
            {
                applicationTypeMobileVoip = 1,
                applicationTypeScydo = 2,
                applicationTypeSoftDialer = 3,
                applicationTypeSipGo = 4,
                applicationTypeYourDialer = 5,
                applicationTypeMobiCall = 6,
                applicationTypeWebClient  = 7,
                applicationTypeScydoTest  = 100,
            }
            public CStringField		m_sApplicationId;
			public CUIntField		m_uiMajor;
			public CUIntField		m_uiMinor;		
			public CUIntField		m_uiBuild;
			public CEnumField<EPlatform>		m_ePlatform;
			public CEnumField<EApplicationType>		m_eApplicationType;
		}

		public class ConnectionType : CIE
		{
			public enum EConnectionType			
			{
				/// <summary>
				/// connectionTypeUnknown is 0, the default value of the enum.
				/// </summary>
				connectionTypeUnknown	= 0,
				connectionTypeWiFi		= 1,
				connectionType3G		= 2,
				connectionTypeNoInternet= 3,
				connectionTypeCdma		= 4,
				connectionTypeEthernet	= 5
			}
            
            public CEnumField<EConnectionType> m_eConnectionType;
            public CStringField m_sDescription;
        }
		
		public class DeviceIdentifier : CIE
		{
            public CStringField m_sDeviceIdentifier;
        }

		public class DeviceModelInformation : CIE
		{
            public CStringField m_sModel;
		}

		public class DevicePlatformInformation : CIE
		{
            public CStringField m_sVersion;
        }
								
        public class PhoneNrInfo : CIE
        {
            /// <summary>
            /// Same type enum and number field as PhoneNumber, plus a verification flag that
            /// PhoneNumber lacks.
            /// </summary>
            public CEnumField<VoipClientContact.EPhoneNrType> m_ePhoneNrType;
            public CStringField m_sPhoneNr;
            public CBoolField m_bVerified;        
        }

        public class PhoneNumber : CIE
        {
            public CEnumField<VoipClientContact.EPhoneNrType> m_ePhoneNrType;
            public CStringField m_sPhoneNr;
        }
        
        public class VoipInNr : CIE
        {   
            public CStringField m_sPhoneNr;         
        }
        
        public class VerificationCode : CIE
        {
            public CStringField m_sVerificationCode;
        }

        public class Options : CIE
        {
            public CBoolField m_bVoipCall;
            public CBoolField m_bLocalAccess;
            public CBoolField m_bPhone2Phone;
            public CBoolField m_bSMS;
            public CBoolField m_bCallerID;
        }

        public class Country : CIE
        {            
            public CIntField m_iCountry;
        }

        public class IpCountry : CIE
        {            
            public CIntField m_iIpCountry;
        }

        public class UserName : CIE
        {
            public CStringField m_sUserName;
        }
        
        public class DisplayName : CIE
        {
            public CStringField m_sDisplayName;
        }
        
        public class EmailAddress : CIE
        {
            public CStringField m_sEmailAddress;
        }

        public class ClientReference : CIE
        {            
            public CUIntField m_uiRequestNr;
        }

        public class Feedback : CIE
        {
			/// <summary>
			/// A separate copy of the application-type numbers; member 6 is named differently from
			/// VersionInformation's and there is no 7.
			/// </summary>
			public enum EApplicationType
			{
				applicationTypeMobileVoip	= 1,
				applicationTypeScydo		= 2,
				applicationTypeSoftDialer	= 3,
				applicationTypeSipGo		= 4,
				applicationTypeYourDialer	= 5,
				applicationTypeMobiCalls	= 6,
				applicationTypeScydoTest	= 100,
			}
            
			public enum EIssueType
			{
				/// <summary>
				/// Starts at 0, so the enum's default value is issueTypeAudio.
				/// </summary>
				issueTypeAudio				= 0,
				issueTypeConnectivity		= 1,
				issueTypeStability			= 2,
				issueTypeUserInterface		= 3,
				issueTypeAccount			= 4,
				issueTypeSuggestion			= 5,
				issueTypeNotListed			= 6
			}
            
			public CEnumField<EApplicationType> m_eApplicationType;
            public CStringField m_sUserName;
            public CEnumField<EIssueType> m_eIssueType;                    
            public CStringField m_sUserFeedBack;
        }

        /// <summary>
        /// No fields, so it carries no data of its own.
        /// </summary>
        public class DontSendContacts : CIE
        {
        }
        
        public class ContactAttributes : CIE
        {
            public CUIntField m_uiNrOfGroups;
            public CUIntField m_uiNrOfUnknownContacts;
            public CUIntField m_uiNrOfVoipDiscountContacts;
            public CUIntField m_uiNrOfDirectNumberContacts;
            public CUIntField m_uiNrOfOutlookContacts;
            public CUIntField m_uiNrOfMobileVoipContacts;
        }

        public class UsedLabelName : CIE
        {
            public CStringField m_sLabelName;
        }

        public class Language : CIE
        {
            public enum ELanguageType
            {
                Iso639Alpha2                = 0,//Two-letter language codes defined in ISO 639
			    Iso639Alpha3Bibliographic   = 1,//Three-letter bibliographic language codes defined in ISO 639
			    Iso639Alpha3Terminologic    = 2,//Three-letter terminologic language codes defined in ISO 639
			    MsLocaleID                  = 3//Microsoft locale identifier
            }
            public CEnumField<ELanguageType> m_eLanguageType;
            public CStringField m_sAppLanguage;
            public CStringField m_sDeviceLanguage;
        }

        public class FacebookAccessProperties : CIE
        {
            public CStringField m_sAccessToken;
            public CStringField m_sUserId;
        }
        
        public class ApplicationInfo : CIE
        {
            public CStringField m_sName;
            public CStringField m_sVersion;
        }
        
        public class PublicAddress : CIE
        {
            public CIpAddressField m_cPublicAddress;
        }

        public Result ieResult;
        public MessageType ieMessageType;
        public UserResponse ieUserResponse;
        public PasswordNonce iePasswordNonce;
        public UserInfo ieUserInfo;
        public TwoFactorAuthenticationCapabilities ieTwoFactorAuthenticationCapabilities;
        public TwoFactorAuthenticationInfo ieTwoFactorAuthenticationInfo;
        /// <summary>
        /// This and the other CIEArray fields (label info, phone-number info, phone numbers) let
        /// one message carry several elements of one type, while every other field references a
        /// single element.
        /// </summary>
        public CIEArray<VoipClientContact> ieaVoipClientContact;
        public SelderoProductInformation ieSelderoInfo;
        public BalanceInformation ieBalance;
        public CIEArray<LabelInfo> ieLabelInfo;
        public VersionInformation ieVersionInformation;
        public ConnectionType ieConnectionType;
        public DeviceIdentifier ieDeviceIdentifier;
        public DeviceModelInformation ieDeviceModelInformation;
        public DevicePlatformInformation ieDevicePlatformInformation;
        public CIEArray<PhoneNrInfo> iePhoneNrInfo;
        public VoipInNr ieVoipInNr;
        public CIEArray<PhoneNumber> iePhoneNrs;
        public VerificationCode ieVerificationCode;
        public Options ieOptions;
        public Country ieCountry;
        public IpCountry ieIpCountry;
        public UserName ieUserName;
        public DisplayName ieDisplayName;
        public EmailAddress ieEmailAddress;
        public ClientReference ieClientReference;
        public Feedback ieFeedback;
        public DontSendContacts ieDontSendContacts;
        public ContactAttributes ieContactAttributes;
        public UsedLabelName ieUsedLabelName;
        public AutoLoginInfo ieAutoLoginInfo;
        public AutoLoginProperties ieAutoLoginProperties;
        public Language ieLanguage;
        public FacebookAccessProperties ieFacebookAccessProperties;
        public ApplicationInfo ieApplicationInfo;
        public PublicAddress iePublicAddress;
        //IECodeDefinitionEnd	

        //MessageFactoryBegin
        private static UserAccountMessage _instance = new UserAccountMessage();
        /// <summary>
        /// Every call returns the single object created when the class was initialized, so all
        /// callers share its element fields.
        /// </summary>
        public static UserAccountMessage Instance { get { return _instance; } }
        //MessageFactoryEnd
	}
}
