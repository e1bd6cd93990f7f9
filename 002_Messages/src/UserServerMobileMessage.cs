/*
 * Defines one message layout for traffic between the user server and mobile clients: a
 * message-type code plus a fixed set of information elements, each built once when the message
 * object is constructed. The shared Instance holds one such object for the whole process. Every
 * element is an instance field, so values written through Instance are seen by every caller that
 * uses it. Code that fills or reads a message picks the elements it needs from the eMessageType
 * value. Nothing in this class ties particular elements to particular message types.
 */
using Cynotor.Ng.Messaging;
using Messages.Enums;

namespace Messages
{
    public class UserServerMobileMessage : CMessage
    {
        // Singleton
        public static UserServerMobileMessage Instance { get { return _Instance; } }
        /// <summary>
        /// The static initializer builds this before Instance can return it, and being readonly the
        /// reference never changes afterwards.
        /// </summary>
        private static readonly UserServerMobileMessage _Instance = new UserServerMobileMessage();

        /// <summary>
        /// Values are numbered in groups: mtTest is 0, mtPrepareRegistration is 100 and the seven
        /// members after it count up from there, so mtUserNotFound is 107.
        /// </summary>
        public enum EMessageType
        {
            mtTest,
            mtPrepareRegistration                 = 100,
            /// <summary>
            /// Adding or reordering an implicitly numbered member shifts the numeric value of every
            /// later member up to the next explicit assignment, so such changes alter existing
            /// codes.
            /// </summary>
            mtGetAccountProfile,
            mtLogon,
            mtClientDisconnected,
            mtP2PStatistics,
            mtPushNotificationRequest,
            mtSupposedOnlineDevices,
            mtUserNotFound,

            mtStorePasswordAndStartVerification     = 1000,

            mtMessageForClient                      = 3000,
            mtMessageFromClient                     = 4000,
            mtBalanceReceived                       = 5000,
            mtForgotPassword                        = 6000,
            /// <summary>
            /// Follows the explicit 6000, so this is 6001 and mtChangePassword is 6002.
            /// </summary>
            mtMyAccountTemporaryPasswordUsed,
            mtChangePassword,

            /// <summary>
            /// Starts at 7001 rather than 7000; the four members after it take 7002 through 7005,
            /// so mtGetAccountProfileDetails is 7005.
            /// </summary>
            mtGetDevicesForAccountId                = 7001,

            mtSearchOnPhoneNumber,
            mtSearchOnPassword,

            mtSetAccountState,

            mtGetAccountProfileDetails,
        }

        /// <summary>
        /// Backed by int with no explicit values, so eEnabled is 0, eNuked 1 and eDisabledByOwner
        /// 2; appending keeps these numbers, inserting shifts them.
        /// </summary>
        public enum EAccountState : int 
        {
            eEnabled,
            eNuked,
            eDisabledByOwner
        }
        
        public class MessageType : CIE
        {
            public CEnumField< EMessageType > eMessageType = new CEnumField< EMessageType >();
        }

        public class SessionNumber : CIE
        {
            public CUIntField uiSessionNumber = new CUIntField();
        }

        public class PublicIPAddress : CIE
        {
            public CIpAddressField cIPAddress = new CIpAddressField();
            public CUIntField uiPortNr = new CUIntField();
        }

        public class SELDEROInfo : CIE
        {
            public CIntField iSelderoProduct = new CIntField();
            public CIntField iSelderoCustomer = new CIntField();
        }

        public class ProductInfo : CIE
        {
            public CUIntField uiProduct = new CUIntField();
            public CUIntField uiBrand = new CUIntField();
        }

        public class PhoneNumber : CIE
        {
            public CStringField sPhoneNumber = new CStringField();
        }

        public class Label : CIE
        {
            public CIntField iLabel = new CIntField();
        }

		public class Email : CIE
		{
			public CStringField sEmail = new CStringField();
		}

        public class ConnectionServerSpecifier : CIE
        {
            public CStringField sConnectionServerSpecifier = new CStringField();
        }

		public class Country : CIE
		{
			public CIntField iCountry = new CIntField();
		}

        public class AccountState : CIE
        {
            public CEnumField<EAccountState> eState = new CEnumField<EAccountState>();
        }

        /// <summary>
        /// Holds both the previous and the new state beside a description and a change time, so one
        /// element can record a transition such as eEnabled to eDisabledByOwner.
        /// </summary>
        public class AccountStateDetails : CIE
        {
            public CStringField   sDescription = new CStringField();
            public CDateTimeField dtLastChange = new CDateTimeField();
            public CEnumField<EAccountState> eOldState = new CEnumField<EAccountState>();
            public CEnumField<EAccountState> eNewState = new CEnumField<EAccountState>();
        }

        public class Result : CIE
        {
            public CBoolField bResult = new CBoolField();
            public CStringField sDescription = new CStringField();
        }

        /// <summary>
        /// Keeps the password in a CPasswordField, whereas TemporaryPassword below keeps its value
        /// in a plain CStringField next to a flag for whether it was used to log in.
        /// </summary>
        public class Password : CIE
        {
            public CPasswordField sPassword = new CPasswordField();
        }

		public class TemporaryPassword : CIE
		{
			public CStringField sTemporaryPassword = new CStringField();
            public CBoolField   bUsedToLogin = new CBoolField();
		}

        /// <summary>
        /// The hash travels as a single 64-bit integer; this class does not compute or check it.
        /// </summary>
        public class PasswordHash : CIE
        {
            public CInt64Field i64Hash = new CInt64Field();
        }

        public class AuthenticationToken : CIE
        {
            public CInt64Field iToken = new CInt64Field();
        }

		public class Verificationcode : CIE
		{
			public CStringField sVerificationCode = new CStringField();
		}

        /// <summary>
        /// This element and the next two each wrap one binary field whose bytes this class never
        /// interprets; only the element they sit in tells them apart.
        /// </summary>
        public class UserAccountMessage : CIE
        {
            public CBinaryField cMessage = new CBinaryField();
        }

        public class CallControlMessage : CIE
        {
            public CBinaryField cMessage = new CBinaryField();
        }

        public class P2PMessage : CIE
        {
            public CBinaryField cMessage = new CBinaryField();
        }

        /// <summary>
        /// AccountId and DeviceId have the same single 64-bit field but are separate types, so an
        /// account id and a device id fill different elements of the message.
        /// </summary>
        public class AccountId : CIE
        {
            public CInt64Field i64Id = new CInt64Field();
        }

        public class DeviceId : CIE
        {
            public CInt64Field i64Id = new CInt64Field();
        }

        public class BalanceInformation : CIE
        {
            /// <summary>
            /// These two fields carry the balance as a 64-bit integer together with the currency it
            /// is expressed in.
            /// </summary>
            public CInt64Field i64Balance = new CInt64Field();
            public CStringField sCurrency = new CStringField();
        }

        /// <summary>
        /// Ports here are CIntField, while PublicIPAddress above uses CUIntField for its port
        /// number.
        /// </summary>
        public class P2PStatisticsIpAddressInfo : CIE
        {
            public CIpAddressField cIpAddressSource = new CIpAddressField();
            public CIntField iPortSource = new CIntField();
            public CIpAddressField cIpAddressDestination = new CIpAddressField();
            public CIntField iPortDestination = new CIntField();
        }

        /// <summary>
        /// The three duration fields are unsigned, so they cannot hold negative values; iCause is a
        /// signed int.
        /// </summary>
        public class P2PStatistics : CIE
        {
            public CStringField sDestination = new CStringField();
            public CUIntField uiP2PSessnionNr = new CUIntField();
            public CDateTimeField cStartTime = new CDateTimeField();
            public CDateTimeField cEndTime = new CDateTimeField();
            public CUIntField uiDialingDurationMs = new CUIntField();
            public CUIntField uiRingingDurationMs = new CUIntField();
            public CUIntField uiConnectDurationMs = new CUIntField();
            public CIntField iCause = new CIntField();
        }

        /// <summary>
        /// Pairs a list of 64-bit device ids with the single account they belong to; the list may
        /// hold any number of entries, including none.
        /// </summary>
        public class SupposedOnlineDevices : CIE
        {
            public CFieldArray<CInt64Field> ai64SupposedOnlineDevices = new CFieldArray<CInt64Field>();
            public CInt64Field i64AccountId = new CInt64Field();
        }

        public class UtcAccountCreationTimestamp : CIE
        {
            public CDateTimeField cUtcTimestamp = new CDateTimeField();
        }

        public class UtcLastLogonTimestamp : CIE
        {
            public CDateTimeField cUtcTimestamp = new CDateTimeField();
        }

		public class User : CIE
		{
			public CStringField sPhoneNumber = new CStringField();
			public CIntField iSelderoProductNumber = new CIntField();
			public CIntField iSelderoCustomerNumber = new CIntField();
		}

		public class Device : CIE
		{
			public CIntField iClientStatus = new CIntField();
			public CDateTimeField cLastLogon = new CDateTimeField();
			public CInt64Field i64DeviceId = new CInt64Field();
			public CDateTimeField cCreation = new CDateTimeField();
			public CIntField iPlatformType = new CIntField();
			public CStringField sPlatformVersion = new CStringField();
			public CStringField sModel = new CStringField();
			public CStringField sDeviceIdentifier = new CStringField();
			public CStringField sPushToken = new CStringField();
			public CIntField iAppVersionMajor = new CIntField();
			public CIntField iAppVersionMinor = new CIntField();
			public CIntField iAppVersionBuild = new CIntField();
		}

        /// <summary>
        /// Each element is created here once per message object; the class has no constructor of
        /// its own, so these initializers are what set every element up.
        /// </summary>
        public MessageType ieMessageType = new MessageType();
        public SessionNumber ieSessionNumber = new SessionNumber();
        public PublicIPAddress iePublicIPAddress = new PublicIPAddress();
        public SELDEROInfo ieSelderoInfo = new SELDEROInfo();
        public ProductInfo ieProductInfo = new ProductInfo();
        public PhoneNumber iePhoneNumber = new PhoneNumber();
        public Label ieLabel = new Label();
		public Email ieEmail = new Email();
        public ConnectionServerSpecifier ieConnectionServerSpecifier = new ConnectionServerSpecifier();                
		public Country ieCountry = new Country();        
        public AccountState ieAccountState = new AccountState();	
        public AccountStateDetails ieAccountStateDetails = new AccountStateDetails();	
        public Result ieResult = new Result();
        public Password iePassword = new Password();
		public TemporaryPassword ieTemporaryPassword = new TemporaryPassword();
        public PasswordHash iePasswordHash = new PasswordHash();
        public AuthenticationToken ieAuthenticationToken = new AuthenticationToken();
		public Verificationcode ieVerificationCode = new Verificationcode();
        public UserAccountMessage ieUserAccountMessage = new UserAccountMessage();
        public CallControlMessage ieCallControlMessage = new CallControlMessage();
        public P2PMessage ieP2PMessage = new P2PMessage();
        public AccountId ieAccountId = new AccountId();
        public DeviceId ieDeviceId = new DeviceId();
        public BalanceInformation ieBalanceInformation = new BalanceInformation();
        public P2PStatisticsIpAddressInfo ieP2PStatisticsIpAddressInfo = new P2PStatisticsIpAddressInfo();
        public P2PStatistics ieP2PStatistics = new P2PStatistics();
        public SupposedOnlineDevices ieSupposedOnlineDevices = new SupposedOnlineDevices();
        public UtcAccountCreationTimestamp ieUtcAccountCreationTimestamp = new UtcAccountCreationTimestamp();
        public UtcLastLogonTimestamp ieUtcLastLogonTimestamp = new UtcLastLogonTimestamp();
        /// <summary>
        /// Unlike the single elements above, these two are CIEArray collections, so one message can
        /// carry several User or Device entries.
        /// </summary>
        public CIEArray<User>                       ieaUsers = new CIEArray<User>();
		public CIEArray<Device>                     ieaDevices = new CIEArray<Device>();
    }
}
