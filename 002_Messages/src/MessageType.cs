/*
 * Defines the message that carries user-account requests and replies as a subclass of the
 * messaging library's CMessage, whose public fields are information elements. Each element is a
 * nested CIE subclass that wraps typed values such as strings, integers, enums, dates, binary data
 * or an embedded message, and the nested enums give the allowed values for those fields and for
 * result codes and message kinds. A single static instance is shared by all callers, and Clone
 * copies a message by encoding it and decoding the bytes into a new object. Several nested names
 * shadow outer or system names, so which type an unqualified name means depends on the scope where
 * it is written.
 */
using System;
using System.ComponentModel;
using Cynotor.Ng.Messaging;

namespace Messages
{
  /// <summary>
  /// Each public ie field holds one information element of the message, and its nested CIE type
  /// decides what values it carries. Encode, Decode, EncodedBuffer and EncodedBufferSize are
  /// inherited from CMessage and used together by Clone below.
  /// </summary>
  public class UserServerMessage : CMessage
  {
    /// <summary>
    /// Its EMessageType value names the operation this message stands for, such as mtLogon (36) or
    /// mtBanUser (17).
    /// </summary>
    public MessageType ieMessageType;
    public Result ieResult;
    public SelderoProductNumber ieSelderoProductNumber;
    public SelderoCustomerNumber ieSelderoCustomerNumber;
    public Brand ieBrand;
    public Product ieProduct;
    /// <summary>
    /// The attribute gives this element the label "Username" instead of leaving it unlabelled.
    /// </summary>
    [CynotorFieldInfo("Username")]
    public UserName ieUserName;
    public IpAddress ieIpAddress;
    public EmailAddress ieEmailAddress;
    public Password iePassword;
    public Creation ieCreation;
    public AccountStatus ieAccountStatus;
    public UserStatus ieUserStatus;
    public ForwardInfo ieForwardInfo;
    public IsoCountryCode ieIsoCountryCode;
    public ProcessVersion ieProcessVersion;
    public ConnectionMethod ieConnectionMethod;
    public Platform iePlatform;
    /// <summary>
    /// CIEArray holds a repeated element, so a message can list any number of client sessions. The
    /// same holds for web sessions and phone-number entries below.
    /// </summary>
    public CIEArray<ClientSession> ieClientSessions;
    public CIEArray<WebSession> ieWebSessions;
    public Payload iePayload;
    public PhoneNumber iePhoneNumber;
    public PhoneNumberType iePhoneNumberType;
    public VerifyType ieVerifyType;
    public Country ieCountry;
    public CIEArray<PhoneNrInfo> iePhoneNrInfo;
    public UsernameDetails ieUsernameDetails;
    public PersonalInfo iePersonalInfo;
    public AddressDetails ieAddressDetails;
    public SipAllowed ieSipAllowed;
    public OldPassword ieOldPassword;
    public SendRevocationLink ieSendRevocationLink;
    public GetPassword ieGetPassword;
    public VoipInPhoneNumber ieVoipInPhoneNr;
    public CallerId ieCallerId;
    /// <summary>
    /// Inside this class, Guid resolves to the nested Guid element class that wraps a string, not
    /// to System.Guid, even though System is imported.
    /// </summary>
    public Guid ieGuid;
    public NoEmail ieNoEmail;
    public IgnorePincode ieIgnorePincode;
    public IEBlockUserPasswordAuthentication ieBlockUserPasswordAuthentication;
    public PushToken iePushToken;
    public BanExpiration ieBanExpiration;
    public Pincode iePincode;
    /// <summary>
    /// The type is the nested ErrorServerMessage element, which embeds a separate
    /// Messages.ErrorServerMessage message.
    /// </summary>
    public ErrorServerMessage m_ieErrorServerMessage;
    public RuleProcessorResult ieRuleProcessorResult;

    /// <summary>
    /// Created once when the type is initialised, and every read of Instance returns this same
    /// object.
    /// </summary>
    static UserServerMessage _instance = new UserServerMessage();
    /// <summary>
    /// All fields are public and mutable, so a change made through Instance is seen by every other
    /// caller that uses it. Calling Clone on it also overwrites its encoded buffer.
    /// </summary>
    public static UserServerMessage Instance
    {
      get { return _instance; }
    }

    /// <summary>
    /// Inside this class and its siblings, the unqualified EMessageType means the outer
    /// UserServerMessage.EMessageType enum.
    /// </summary>
    public class MessageType : CIE
    {
      [CynotorFieldInfo("Type")]
      public CEnumField<EMessageType> eMessageType;
    }

    public class SelderoProductNumber : CIE
    {
      public CIntField iSelderoProductNumber;
    }

    public class UserName : CIE
    {
      [CynotorFieldInfo("Name")]
      public CStringField sUserName;
    }

    public class Password : CIE
    {
      public CStringField sPassword;
    }

    public class OldPassword : CIE
    {
      public CStringField sPassword;
    }

    public class EmailAddress : CIE
    {
      public CStringField sEmailAddress;
    }

    public class Brand : CIE
    {
      public CIntField iBrand;
    }

    public class Product : CIE
    {
      public CIntField iProduct;
    }


    public class IpAddress : CIE
    {
      public CStringField sIpAddress;
    }

    /// <summary>
    /// Success flag, text and numeric code travel together, and each has its own label attribute.
    /// </summary>
    public class Result : CIE
    {
      [CynotorFieldInfo("Success")]
      public CBoolField bSuccess;
      [CynotorFieldInfo("Description")]
      public CStringField sDescription;
      /// <summary>
      /// The code is a plain CIntField rather than an enum field, so any integer fits, including
      /// numbers that EResult does not name.
      /// </summary>
      [CynotorFieldInfo("Code")]
      public CIntField iResult;
    };

    public class IsoCountryCode : CIE
    {
      public CIntField m_iIsoCountryCode;
    }

    public class Platform : CIE
    {
      public CEnumField<Cynotor.Enums.EPlatform> ePlatform;
    }

    public class ConnectionMethod : CIE
    {
      public CEnumField<EConnectionMethod> eConnectionMethod;
    }

    /// <summary>
    /// Version numbers here are unsigned and have three parts, tagged with the sending process kind
    /// from EProcess.
    /// </summary>
    public class ProcessVersion : CIE
    {
      public CEnumField<EProcess> Process;
      public CUIntField MajorVersion;
      public CUIntField MinorVersion;
      public CUIntField BuildNumber;
    }

    /// <summary>
    /// Unlike ProcessVersion, this has signed parts and a fourth Revision part, and it is used for
    /// ClientSession.ClientVersion.
    /// </summary>
    public class Version : CIE
    {
      public CIntField Major;
      public CIntField Minor;
      public CIntField Build;
      public CIntField Revision;
    }

    /// <summary>
    /// The members have no explicit values, so they number from 0 in order: cmUnknown is 0 and
    /// cmTunnel is 7. Inserting a member in the middle renumbers every member after it.
    /// </summary>
    public enum EConnectionMethod
    {
      cmUnknown,
      cmUdp,
      cmTcp,
      cmSip,
      cmH323,
      cmVtp,
      cmSsl,
      cmTunnel
    }

    /// <summary>
    /// One entry per client session, identified by connection-server instance and session id.
    /// </summary>
    public class ClientSession : CIE
    {
      /// <summary>
      /// EUserStatus here resolves to the outer enum (usUnknown through usOnlineSIP), not to
      /// UserStatus.EUserStatus, because that nested enum is only in scope inside UserStatus.
      /// </summary>
      public CEnumField<EUserStatus> Status;
      public CEnumField<Cynotor.Enums.EPlatform> Platform;
      public CUIntField ConnectionServerInstance;
      public CUIntField ConnectionServerSessionId;
      public CStringField CallerId;
      public CEnumField<EConnectionMethod> ConnectionMethod;
      public Version ClientVersion;
    }

    /// <summary>
    /// The Guid field is stored as a string, and the creation time is held in a date-time field
    /// named for UTC.
    /// </summary>
    public class WebSession : CIE
    {
      public CStringField Guid;
      public CDateTimeField UtcCreation;
    }
    /// <summary>
    /// Raw bytes are carried without any structure being imposed on them here.
    /// </summary>
    public class Payload : CIE
    {
      public CBinaryField Data;
    }

    public class PhoneNumber : CIE
    {
      public CStringField Number;
    }

    public class PhoneNumberType : CIE
    {
      public CEnumField<EPhoneNrType> Type;
    }

    public class VerifyType : CIE
    {
      /// <summary>
      /// This nested enum shadows the outer EVerifyType inside VerifyType and has different
      /// numbers. Here vtNarrator is 2, while the outer enum uses 2 for vtPhoneVerify and 3 for
      /// vtNarrator.
      /// </summary>
      public enum EVerifyType
      {
        vtUnknown = 0,
        vtSms = 1,
        vtNarrator = 2,
      };
      /// <summary>
      /// Typed with the nested EVerifyType, so a stored 2 reads as vtNarrator here but as
      /// vtPhoneVerify in PhoneNrInfo.eVerifyType.
      /// </summary>
      public CEnumField<EVerifyType> m_eType;
    }

    /// <summary>
    /// Uses ECountry, as does AddressDetails.eCountry. IsoCountryCode, by contrast, carries a plain
    /// integer.
    /// </summary>
    public class Country : CIE
    {
      public CEnumField<ECountry> value;
    };

    public class AccountStatus : CIE
    {
      public CEnumField<EAccountStatus> eStatus;
    }

    public class UsernameDetails : CIE
    {
      public CStringField sFirstName;
      public CStringField sMiddleName;
      public CStringField sLastName;
    }

    /// <summary>
    /// The address has a free-text area code alongside a typed country.
    /// </summary>
    public class AddressDetails : CIE
    {
      public CStringField sAddress;
      public CStringField sZipCode;
      public CStringField sCity;
      public CStringField sState;
      public CEnumField<ECountry> eCountry;
      public CStringField sAreaCode;
    }

    public class PersonalInfo : CIE
    {
      public CStringField sDisplayName;
      /// <summary>
      /// A date field without a time component, unlike the CDateTimeField used by Creation and
      /// BanExpiration.
      /// </summary>
      public CDateField dBirthDate;
      public CEnumField<EGender> eGender;
      public CIntField iLanguage;
      public CStringField sHomepage;
      public CStringField sCompany;
    }

    /// <summary>
    /// Holds one entry of the iePhoneNrInfo array: the number, its kind, whether it is verified and
    /// how it was verified.
    /// </summary>
    public class PhoneNrInfo : CIE
    {
      public CEnumField<EPhoneNrType> ePhoneNrType;
      public CStringField sPhoneNr;
      public CBoolField bVerified;
      /// <summary>
      /// Outside VerifyType, EVerifyType is the outer enum, where 2 means vtPhoneVerify and 3 means
      /// vtNarrator.
      /// </summary>
      public CEnumField<EVerifyType> eVerifyType;
    }

    public class Creation : CIE
    {
      public CDateTimeField dtTime;
    }

    /// <summary>
    /// The condition picks when forwarding applies, and the alternative string holds the forwarding
    /// target text.
    /// </summary>
    public class ForwardInfo : CIE
    {
      public CEnumField<EForwardCondition> eCondition;
      public CBoolField bEnabled;
      public CStringField sAlternative;
      public CBoolField bActive;
    }

    public class SelderoCustomerNumber : CIE
    {
      public CIntField iSelderoCustomerNumber;
    };

    public class UserStatus : CIE
    {
      /// <summary>
      /// This nested enum shadows the outer EUserStatus inside UserStatus and has only two values,
      /// 0 for signed out and 1 for signed in.
      /// </summary>
      public enum EUserStatus
      {
        mtSignedOut = 0,
        mtSignedIn = 1
      }

      /// <summary>
      /// Typed with the nested two-value enum, so 1 here means mtSignedIn, whereas 1 in
      /// ClientSession.Status means usUnspecified.
      /// </summary>
      public CEnumField<EUserStatus> eStatus;
    }

    public class SipAllowed : CIE
    {
      /// <summary>
      /// ESipAllowed maps 0 to saDisallowed, so a field that is never set to anything else reads as
      /// disallowed.
      /// </summary>
      public CEnumField<ESipAllowed> m_eAllowed;
    }

    /// <summary>
    /// Has no fields, so this element carries no value of its own, and the same holds for NoEmail
    /// and IgnorePincode.
    /// </summary>
    public class GetPassword : CIE
    {
    }

    public class SendRevocationLink : CIE
    {
      public CBoolField Send;
    }

    /// <summary>
    /// A single flag, carried by ieBlockUserPasswordAuthentication and set through message type
    /// mtSetBlockUserPasswordAuthentication.
    /// </summary>
    public class IEBlockUserPasswordAuthentication : CIE
    {
      public CBoolField m_bBlockUserPasswordAuthentication;
    }

    public class VoipInPhoneNumber : CIE
    {
      public CStringField PhoneNumber;
    }

    /// <summary>
    /// Distinct from ClientSession.CallerId, which is a plain string inside a session entry.
    /// </summary>
    public class CallerId : CIE
    {
      public CStringField Number;
    }
    /// <summary>
    /// The GUID is carried as a string, and this class is what the unqualified name Guid means
    /// throughout UserServerMessage.
    /// </summary>
    public class Guid : CIE
    {
      public CStringField guid;
    }

    /// <summary>
    /// Every value is explicit and the sequence has gaps: 2 is followed by 4, and 33 by 40. A new
    /// code therefore needs its own unused number, and the order of the lines does not affect the
    /// values.
    /// </summary>
    public enum EResult
    {
      resUnknown = 0, //, // Backup for unitialized result
      resSuccess = 1, //, // Successful
      resUserAlreadyExists = 2, //, // Double registration
      resServerError = 4, //, // Server internal error
      resDatabaseInaccessible = 5, //, // Database inaccessible
      resInvalidUserName = 8, //, // Invalid username!
      resInvalidPassword = 9, //, // Invalid password!
      resInvalidProduct = 10, //, // Invalid product!
      resInvalidBrand = 11, //, // Invalid brand!
      resServerTimeout = 14, //, // Server timeout
      /// <summary>
      /// Unlike its neighbours, this member has no trailing description.
      /// </summary>
      resRegisterDeniedEmailAlreadyRegistered = 18,
      resRegisterDeniedCountryBlocked = 19, //, // Registration blocked from the country
      resRegisterDeniedCountryNotFound = 20, //, // Country from IP address not found
      resRegisterDeniedIpNotMatchedToCountry = 21, //, // The ip address did not match the registered country
      resRegisterDeniedTooManyRegistrations = 22, //, // The IP address is blocked from registering an account
      resRegisterDeniedUserBlockedByIpAndMacAddress = 23, // User is blocked from our system because of IP and MacAdress
      resServerTooBusy = 29, // Server is busy
      resRegisterDeniedTooManyRegistrationsOnUniqueId = 32, // There are too many registrations on the unique id
      resRegisterDeniedUserBlockedByUniqueId = 33, // User has been banned based on the unique id
      resInvalidPassword_TooShort = 40, // The password is too short
      resInvalidPassword_SameAsUsername = 41, // The username and password are the same
      resInvalidPassword_AllSameChars = 42, // All chars are the same in the password
      resInvalidPassword_OnlyIncDecrRange = 43, // The password are on lexzikographic order
      resInvalidPassword_ReservedWord = 44, // The password contains a reserved word
      resFailed = 45, // General fail
      resInvalidEmailAddress = 54, // Entered email address is invalid
      resInvalidSelderoProduct = 57 // User has changed the seldero product id at the ilog
    }

    /// <summary>
    /// Values number implicitly, so gMale is 1 and gFemale is 2. The Description attributes from
    /// System.ComponentModel attach display text to each value.
    /// </summary>
    public enum EGender
    {
      [Description("Unspecified")] gUnspecified = 0,
      [Description("Male")] gMale,
      [Description("Female")] gFemale
    };

    /// <summary>
    /// Numbers are explicit and 43 is skipped, so mtSyncWebSessionInfoRemove (42) is followed
    /// directly by mtAutoWebLogin (44).
    /// </summary>
    public enum EMessageType
    {
      mtUnknown = 0,
      mtSyncDataRequest = 1,
      mtSyncData = 2,
      mtSyncDataComplete = 3,
      mtSyncDataBlockEnd = 4,
      mtSyncDataBlockEndAck = 5,
      mtVerificationServerMessage = 6,
      mtMobileRegistration = 7,
      mtUserStatus = 8,
      mtUserValidation = 9, // Unused Old version of mtLogon
      mtChangeForgottenPassword = 10,
      mtAddPhoneNumber = 11,
      mtDeletePhoneNumber = 12,
      mtSetAccountStatus = 13,
      mtRemovePin = 14,
      mtRelayToVerificationServer = 15,
      mtIsPinAvailable = 16,
      mtBanUser = 17,
      mtBanCheck = 18,
      mtStoreWanTestResults = 19,
      mtGetActiveSessions = 20,
      mtBalance = 21,
      mtGetUserInfo = 22,
      mtClientInformation = 23,
      mtResetHackedAccount = 24,
      mtValidatePassword = 25,
      mtFacebookLogin = 26,
      mtFacebookGetUsername = 27,
      mtWebLogin = 28,
      mtRemoveAccount = 29,
      mtSetSipAllowed = 30,
      mtClearCacheForUser = 31,
      mtChangePassword = 32,
      mtChangeEmailaddress = 33,
      mtSetNawCountry = 34,
      mtTwoFactorLogon = 35,
      mtLogon = 36,
      mtTwoFactorWebLogin = 37,
      mtLegacyVoipSignalingMessage = 38,
      mtTest = 39,
      mtWebLogout = 40,
      mtSyncWebSessionInfoAdd = 41,
      mtSyncWebSessionInfoRemove = 42,
      mtAutoWebLogin = 44,
      mtSetBlockUserPasswordAuthentication = 45,
      mtSetPushToken = 46,
      mtGetPushToken = 47,
      mtRemovePushToken = 48,
      mtCheckPincode = 49,
      ///<summary>Added a contact to the users addressbook</summary>
      mtAddContact = 50,
      /// <summary>
      /// The list ends with a trailing comma after mtGetAffiliateDetails (52), which C# allows.
      /// </summary>
      mtGetAffiliateId = 51,
      mtGetAffiliateDetails = 52,
      
    }

    /// <summary>
    /// Every member has an explicit value and the lines are in name order, not number order.
    /// Negative values and 0 sit apart from the positive country values.
    /// </summary>
    public enum ECountry
    {
      cDefaultBCountry = -1000,
      cARMAClikecarrier = -14,
      cVpn = -13,
      cSmsSpammers = -12,
      cFraud = -10,
      cFuckers = -6,
      cUnknown = 0,
      cAfghanistan = 4,
      cAlandIslands = 248,
      cAlbania = 8,
      cAlgeria = 12,
      cAmericanSamoa = 16,
      cAndorra = 20,
      cAngola = 24,
      cAnguilla = 660,
      cAntarctica = 10,
      cAntiguaAndBarbuda = 28,
      cArgentina = 32,
      cArmenia = 51,
      cAruba = 533,
      cAustralia = 36,
      cAustria = 40,
      cAzerbaijan = 31,
      cBahamas = 44,
      cBahrain = 48,
      cBangladesh = 50,
      cBarbados = 52,
      cBelarus = 112,
      cBelgium = 56,
      cBelize = 84,
      cBenin = 204,
      cBermuda = 60,
      cBhutan = 64,
      cBolivia = 68,
      cBosniaAndHerzegovina = 70,
      cBotswana = 72,
      cBouvetIsland = 74,
      cBrazil = 76,
      cBritishIndianOceanTerritory = 86,
      cVirginIslands_British_ = 92,
      cBruneiDarussalam = 96,
      cBulgaria = 100,
      cBurkinaFaso = 854,
      cBurundi = 108,
      cCambodia = 116,
      cCameroon = 120,
      cCanada = 124,
      cCapeVerde = 132,
      cCaymanIslands = 136,
      cCentralAfricanRepublic = 140,
      cChad = 148,
      cChile = 152,
      cChina = 156,
      cChristmasIsland = 162,
      cCocos_Keeling_Islands = 166,
      cColombia = 170,
      cComoros = 174,
      cCongo = 178,
      cCookIslands = 184,
      cCostaRica = 188,
      cCoteDIvoire = 384,
      cCroatia = 191,
      cCuba = 192,
      cCyprus = 196,
      cCzechRepublic = 203,
      cDemocraticRepublicOfCongo = 180,
      cDenmark = 208,
      cDjibouti = 262,
      cDominica = 212,
      cDominicanRepublic = 214,
      cEcuador = 218,
      cEgypt = 818,
      cElSalvador = 222,
      cEquatorialGuinea = 226,
      cEritrea = 232,
      cEstonia = 233,
      cEthiopia = 231,
      cFalklandIslands_Malvinas_ = 238,
      cFaroeIslands = 234,
      cFiji = 242,
      cFinland = 246,
      cFrance = 250,
      cFrenchGuiana = 254,
      cFrenchPolynesia = 258,
      cFrenchSouthernTerritories = 260,
      cGabon = 266,
      cGambia = 270,
      cGeorgia = 268,
      cGermany = 276,
      cGhana = 288,
      cGibraltar = 292,
      cGreece = 300,
      cGreenland = 304,
      cGrenada = 308,
      cGuadeloupe = 312,
      cGuam = 316,
      cGuatemala = 320,
      cGuernsey = 831,
      cGuinea = 324,
      cGuineaBissau = 624,
      cGuyana = 328,
      cHaiti = 332,
      cHeardIslandAndMcdonaldIslands = 334,
      cVaticanCityState_HolySee_ = 336,
      cHonduras = 340,
      cHongKong = 344,
      cHungary = 348,
      cIceland = 352,
      cIndia = 356,
      cIndonesia = 360,
      cIran = 364,
      cIraq = 368,
      cIreland = 372,
      cIsleOfMan = 833,
      cIsrael = 376,
      cItaly = 380,
      cJamaica = 388,
      cJapan = 392,
      cJersey = 832,
      cJordan = 400,
      cKazakhstan = 398,
      cKenya = 404,
      cKiribati = 296,
      cKuwait = 414,
      cKyrgyzstan = 417,
      cLaos = 418,
      cLatvia = 428,
      cLebanon = 422,
      cLesotho = 426,
      cLiberia = 430,
      cLibyanArabJamahiriya = 434,
      cLiechtenstein = 438,
      cLithuania = 440,
      cLuxembourg = 442,
      cMacao = 446,
      cMacedonia = 807,
      cMadagascar = 450,
      cMalawi = 454,
      cMalaysia = 458,
      cMaldives = 462,
      cMali = 466,
      cMalta = 470,
      cMarshallIslands = 584,
      cMartinique = 474,
      cMauritania = 478,
      cMauritius = 480,
      cMayotte = 175,
      cMexico = 484,
      cMicronesia = 583,
      cMoldavia = 498,
      cMonaco = 492,
      cMongolia = 496,
      cMontenegro = 499,
      cMontserrat = 500,
      cMorocco = 504,
      cMozambique = 508,
      cMyanmar = 104,
      cNamibia = 516,
      cNauru = 520,
      cNepal = 524,
      cNetherlands = 528,
      cNetherlandsAntilles = 530,
      cNewCaledonia = 540,
      cNewZealand = 554,
      cNicaragua = 558,
      cNiger = 562,
      cNigeria = 566,
      cNiue = 570,
      cNorfolkIsland = 574,
      cNorthKorea = 408,
      cNorthernMarianaIslands = 580,
      cNorway = 578,
      cOman = 512,
      cPakistan = 586,
      cPalau = 585,
      cPalestina = 275,
      cPanama = 591,
      cPapuaNewGuinea = 598,
      cParaguay = 600,
      cPeru = 604,
      cPhilippines = 608,
      cPitcairn = 612,
      cPoland = 616,
      cPortugal = 620,
      cPuertoRico = 630,
      cQatar = 634,
      cReunion = 638,
      cRomania = 642,
      cRussianFederation = 643,
      cRwanda = 646,
      cSaintBarthelemy = 652,
      cSaintHelena = 654,
      cSaintKittsAndNevis = 659,
      cSaintLucia = 662,
      cSaintMartin_FrenchPart = 663,
      cSaintPierreAndMiquelon = 666,
      cSaintVincentAndTheGrenadines = 670,
      cSamoa = 882,
      cSanMarino = 674,
      cSaoTomeAndPrincipe = 678,
      cSaudiArabia = 682,
      cSenegal = 686,
      cSerbia = 688,
      cSeychelles = 690,
      cSierraLeone = 694,
      cSingapore = 702,
      cSlovakia = 703,
      cSlovenia = 705,
      cSolomonIslands = 90,
      cSomalia = 706,
      cSouthAfrica = 710,
      cSouthGeorgiaAndTheSouthSandwichIslands = 239,
      cSouthKorea = 410,
      cSpain = 724,
      cSriLanka = 144,
      cSudan = 736,
      cSuriname = 740,
      cSvalbardAndJanMayen = 744,
      cSwaziland = 748,
      cSweden = 752,
      cSwitzerland = 756,
      cSyrianArabRepublic = 760,
      cTaiwan = 158,
      cTajikistan = 762,
      cTanzania = 834,
      cThailand = 764,
      cTimorLeste = 626,
      cTogo = 768,
      cTokelau = 772,
      cTonga = 776,
      cTrinidadAndTobago = 780,
      cTunisia = 788,
      cTurkey = 792,
      cTurkmenistan = 795,
      cTurksAndCaicosIslands = 796,
      cTuvalu = 798,
      cUganda = 800,
      cUkraine = 804,
      cUnitedArabEmirates = 784,
      cUnitedKingdom = 826,
      cUnitedStates = 840,
      cUnitedStatesMinorOutlyingIslands = 581,
      cUruguay = 858,
      cVirginIslands_US_ = 850,
      cUzbekistan = 860,
      cVanuatu = 548,
      cVenezuela = 862,
      cVietnam = 704,
      cWallisAndFutuna = 876,
      cWesternSahara = 732,
      cYemen = 887,
      cZambia = 894,
      cZimbabwe = 716
    };

    /// <summary>
    /// Implicit numbering runs from fcNever at 0 to fcWhenOfflineOrAway at 3.
    /// </summary>
    public enum EForwardCondition
    {
      fcNever = 0,
      fcAlways,
      fcWhenOffline,
      fcWhenOfflineOrAway
    }

    /// <summary>
    /// Implicit numbering ends with usOnlineSIP at 8, and this is the enum ClientSession.Status
    /// uses.
    /// </summary>
    public enum EUserStatus
    {
      usUnknown = 0,
      usUnspecified,
      usOffline,
      usOnline,
      usAway,
      usNotAvailable,
      usBusy,
      usAppearOffline,
      usOnlineSIP
    }

    /// <summary>
    /// Implicit numbering runs from pntUnspecified at 0 to pntFax at 5, and each member has a
    /// Description for display.
    /// </summary>
    public enum EPhoneNrType
    {
      [Description("Unspecified")] pntUnspecified = 0,
      [Description("Home")] pntHome,
      [Description("Office")] pntOffice,
      [Description("Mobile")] pntMobile,
      [Description("Voip")] pntVoip,
      [Description("Fax")] pntFax
    }

    /// <summary>
    /// The outer verify enum, used by PhoneNrInfo. It differs from VerifyType.EVerifyType, which
    /// has no vtPhoneVerify.
    /// </summary>
    public enum EVerifyType
    {
      vtUnknown = 0,
      vtSms = 1,
      vtPhoneVerify = 2,
      vtNarrator = 3,
    }

    /// <summary>
    /// 0 is disabled, so a zero or default value reads as a disabled account.
    /// </summary>
    public enum EAccountStatus
    {
      asDisabled = 0,
      asEnabled = 1
    }

    /// <summary>
    /// The members are listed out of numeric order, and the default value 0 is saDisallowed.
    /// </summary>
    public enum ESipAllowed
    {
      saAllowed = 1,
      saDisallowed = 0
    }

    /// <summary>
    /// Numbering starts at 1 and no member has value 0, so default(EAddPhoneNumberResult) has no
    /// name.
    /// </summary>
    public enum EAddPhoneNumberResult
    {
      eSystemError = 1,
      eInvalidPhoneNumber = 2,
      ePhoneNumberAlreadyExists = 3,
      eMaxPhonenumbersInUse = 4
    }

    /// <summary>
    /// Thirty members numbered implicitly, pUnspecified at 0 through pMobileClient at 29.
    /// ProcessVersion.Process uses this enum, so a member inserted mid-list renumbers every later
    /// process kind.
    /// </summary>
    public enum EProcess
    {
      pUnspecified,
      pClient,
      pConnectionServer,
      pUserServer,
      pQueryServer,
      pRuleServer,
      pSIPClient,
      pWebCallDirectTool,
      pSIPRegistration,
      pH323Client,
      pBulkSmsServer,
      pVICWebClient,
      pDisplauncher,
      pUserServerPortal,
      pVerificationServer,
      pServiceProcessor,
      pNgClientUnspecified,
      pVtpWindowsClient,
      pVtpiPhoneClient,
      pTcpiPhoneClient,
      pVtpAndroidClient,
      pTcpAndroidClient,
      pVtpSymbianClient,
      pTcpSymbianClient,
      pMobileRegistrationServer,
      pVtpBlackBerryClient,
      pTcpBlackBerryClient,
      pVtpWindowsPhone7Client,
      pTcpWindowsPhone7Client,
      pMobileClient
    }

    /// <summary>
    /// This nested class has the same name as the separate Messages.ErrorServerMessage message, so
    /// the field below must spell out the namespace to refer to that message rather than to this
    /// class.
    /// </summary>
    public class ErrorServerMessage : CIE
    {
      /// <summary>
      /// CMessageField embeds a whole separate message as the value of this element.
      /// </summary>
      public CMessageField<Messages.ErrorServerMessage> Message;
    }

    /// <summary>
    /// Result and rule id are 32-bit, while the client info id is a 64-bit integer next to a
    /// free-text string.
    /// </summary>
    public class RuleProcessorResult : CIE
    {
      public CIntField Result;
      public CIntField RuleId;
      public CInt64Field ClientInfoId;
      public CStringField ClientInfoString;
    };

    public class NoEmail : CIE
    {
    }

    public class IgnorePincode : CIE
    {
    }
    /// <summary>
    /// A token is paired with the product id it belongs to.
    /// </summary>
    public class PushToken : CIE
    {
      public CStringField ProductID;
      public CStringField Token;
    }

    /// <summary>
    /// The time at which a ban ends is carried as a date-time field.
    /// </summary>
    public class BanExpiration : CIE
    {
      public CDateTimeField Timestamp;
    }

    /// <summary>
    /// Holds the pincode as a string and is separate from the IgnorePincode element.
    /// </summary>
    public class Pincode : CIE
    {
      public CStringField sPincode;
    }

    /// <summary>
    /// Creates a copy by encoding this message and decoding the result into a new instance
    /// </summary>
    /// <returns>A new instance of UserServerMessage decoded from this message's encoded buffer</returns>
    public UserServerMessage Clone()
    {
      // Decode below reads EncodedBuffer and EncodedBufferSize, so the current fields must be
      // encoded first. Without this step the copy would be built from whatever buffer was there
      // before. This also replaces this object's own encoded buffer.
      this.Encode();

      // The copy is a fresh object rather than the shared Instance.
      UserServerMessage otherMessage = new UserServerMessage();
      // Only what Encode wrote into the buffer reaches the copy, so the clone reflects the encoded
      // form of this message.
      otherMessage.Decode(EncodedBuffer, EncodedBufferSize);

      return otherMessage;
    }

  }
}
