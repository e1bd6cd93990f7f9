/*
 * Defines the reseller protocol message as one CMessage subclass. Its public fields are typed by
 * small nested CIE subclasses, or by CIEArray lists of them, and nested enums sit alongside.
 * EMessageType numbers the message kinds, Query and Result/Cause carry the exchange kind and
 * outcome, and the remaining elements hold customers, tariffs, calls, transactions, geo numbers
 * and similar data. Clone copies a message by encoding it and decoding the bytes into a fresh
 * instance. ResultOk, ResultNoData and CauseDescription read the Result and Cause elements, and
 * Convert maps a direction string to EDirection.
 */
using System;
using Cynotor;
using Cynotor.Ng.Messaging;
using static Cynotor.Enums;



namespace Messages
{
	/// <summary>
	/// Nested types are grouped by region. Most are CIE subclasses that declare typed field members
	/// and no logic, and the element fields near the end of the class use them as their types.
	/// </summary>
	public class ResellerMessage : CMessage
	{
		#region Singleton

		/// <summary>
		/// Created once, when the type is initialized. Instance hands this same object to every
		/// caller, so anything stored in its fields is seen by all of them.
		/// </summary>
		private static readonly ResellerMessage instance = new ResellerMessage();
		public static ResellerMessage Instance { get { return instance; } }
		/// <summary>
		/// Public despite the singleton region, so Clone and other callers can build separate
		/// messages that share no state with Instance. The constructor itself does no work.
		/// </summary>
		public ResellerMessage()
		{
		}
		#endregion

		#region AccountCategory 

		#region AccountCategory Enum

		/// <summary>
		/// Apart from Undefined (-1) and CustomerOld (0), each value is a distinct power of two
		/// from 1 to 32. Besides AccountType.m_eType, both CustomerInfo.AccountType and
		/// TransactionInfo.AccountType are typed with this enum.
		/// </summary>
		public enum AccountTypeEnum
		{
			Undefined        = -1,
			CustomerOld      = 0,
			Reseller         = 1,
			Customer         = 2,
			Company          = 4,
			Employee         = 8,
			CallingCard      = 16,
			MultipleAccount  = 32
		}
		#endregion

		public class AccountType : CIE { public CEnumField<AccountTypeEnum> m_eType; }
		

		#endregion

		#region AccountBlocked
                
        /// <summary>
        /// A single Blocked flag. CustomerInfo, CallingCardInfoV2 and MultipleAccount also carry a
        /// Blocked field of their own inside their items.
        /// </summary>
        public class AccountBlocked : CIE { public CBoolField Blocked; }

        #endregion

        #region AccountStatus 

		public enum EBlockedReason
		{
			NotBlocked        = 0,
			BlockedByReseller = 1,
			BlockedByVAT      = 2
            
		}

		#endregion

        #region ApiStats

	    public class ApiStats : CIE
	    {
	        public CStringField GenerationPoint;
	        public CStringField Username;
	        public CStringField Command;
            public CBoolField Success;
            public CStringField Description;
	    }

        #endregion

        #region ApkBuilder

	    public class ApkBuilderSettings : CIE
	    {
            public CBoolField Enabled;
	    }

	    public class ApkBuilderMessage : CIE
	    {
            /// <summary>
            /// The Messages qualifier makes the type argument resolve to ApkBuilderMessage in the
            /// Messages namespace. Unqualified, the name would bind to this enclosing nested class
            /// of the same name.
            /// </summary>
            public CMessageField<Messages.ApkBuilderMessage> Message;
	    }

	    #endregion
            
        #region AutoLoginServerMessage

		public class AutoLoginServerMessage : CIE
		{
            /// <summary>
            /// Qualified for the same reason as in ApkBuilderMessage: unqualified, the name would
            /// bind to this nested class itself.
            /// </summary>
            public CMessageField<Messages.AutoLoginServerMessage> Message;
		}
        #endregion

        #region BalanceNotification 

        /// <summary>
        /// Item type of m_ieBalanceNotifications, so one message can hold several of these
        /// settings. SettingsType uses the nested ESettingsType, while NotificationType uses the
        /// class-level NotificationTypeEnum.
        /// </summary>
        public class BalanceNotification : CIE
        {
            public CEnumField<ESettingsType> SettingsType;
            public CInt64Field Threshold;
            public CEnumField<NotificationTypeEnum> NotificationType; 
            public CStringField NotificationString;
            public CBoolField Enabled;

            /// <summary>
            /// stUndefined is zero, and stUserNotification and stCustomerNotification take 1 and 2
            /// by implicit numbering.
            /// </summary>
            public enum ESettingsType
            {
                stUndefined = 0,
                stUserNotification,
                stCustomerNotification
            }
        }

        /// <summary>
        /// Declared at class level rather than inside BalanceNotification, so outside code names it
        /// ResellerMessage.NotificationTypeEnum. Undefined is zero, so a default value reads as
        /// eUndefined.
        /// </summary>
        public enum NotificationTypeEnum
        {
            eUndefined = 0,
            eEMail = 1,
            eURL = 2
        }

        #endregion

        #region Call 

        public class CallId : CIE { public CInt64Field Value; }
		/// <summary>
		/// Single-call form, used by m_ieCallInfo. CallInfoV2 repeats these six fields and adds
		/// type, id, generation point, transaction, customer and other-call-reference fields;
		/// CallInfoV2 is the item type of m_ieCallInfoList.
		/// </summary>
		public class CallInfo : CIE
		{
			public CDateTimeField Start;
			public CIntField Duration;
			public CIntField CallDuration;
			public CStringField Destination;
			public CIntField Costs;
			public CIntField Credit;
		}
		public class CallInfoV2 : CIE
		{
			/// <summary>
			/// Fully qualified because, inside ResellerMessage, the simple name CallType binds to
			/// the nested CallType class.
			/// </summary>
			public CEnumField<Cynotor.CommonTypes.CallType> Type;
			public CInt64Field Id;
			public CIntField GenerationPoint;
			public CUIntField TransactionNumber;
			public CStringField Customer;
			public CUIntField OtherCallReference;
			public CDateTimeField Start;
			public CIntField Duration;
			public CIntField CallDuration;
			public CStringField Destination;
			public CIntField Costs;
			public CIntField Credit;
		}
		public class Period : CIE
		{
			public CDateTimeField Start;
			public CDateTimeField End;
			public CBoolField OpenEnd;
		}
		public class RecordCount : CIE { public CIntField Value; }

		/// <summary>
		/// CallCharge and CallChargeV2 declare the same two fields. The message uses CallCharge for
		/// the single m_ieCallCharge and CallChargeV2 as the item type of m_ieCallChargeArray. The
		/// same split, a plain type for one element and a same-field V2 twin for the array, holds
		/// for TariffList, TariffConfig, TariffExcept, Destination, TariffInfo, MyGeoNumber and
		/// GeoAccessNumber.
		/// </summary>
		public class CallCharge : CIE
		{
			public CIntField Buy;
			public CIntField Sell;
		}

		public class CallChargeV2 : CIE
		{
			public CIntField Buy;
			public CIntField Sell;
		}

		public class CallSummary : CIE
		{
			public CIntField Calls;
			public CInt64Field Cost;
			public CInt64Field Charge;
			public CIntField Duration;
		}

		/// <summary>
		/// Carries the generation point twice, as a string and as a number, next to an unsigned
		/// transaction number.
		/// </summary>
		public class CallStatsId : CIE
		{
			public CStringField GenerationPointString;
			public CUIntField TransactionNumber;
			public CIntField GenerationPointNumber;
		}

		#endregion

		#region CallingCard 

		public class CallingCardInfo : CIE
		{
			public CStringField CardNumber;
			public CBoolField Sold;
			public CStringField Remark;
		}

		/// <summary>
		/// Extends CallingCardInfo's three fields with realm, hash, balance, tariff, usage totals
		/// and a blocked flag. It is the item type of m_ieCallingCardInfoList, while
		/// CallingCardInfo types the single m_ieCallingCardInfo.
		/// </summary>
		public class CallingCardInfoV2 : CIE
		{
			public CStringField CardNumber;
            public CStringField Realm;
            public CInt64Field Hash;
			public CBoolField Sold;
            public CStringField Remark;
            public CInt64Field Balance;
			public CIntField TariffNr;
			public CStringField TariffListName;
			public CIntField Calls;
			public CInt64Field Charge;
			public CIntField Duration;
            public CBoolField Blocked;
		}

		/// <summary>
		/// Single-flag element held in m_ieSold. CallingCardInfo and CallingCardInfoV2 each carry
		/// their own Sold field as well.
		/// </summary>
		public class Sold : CIE { public CBoolField Value; }

		#endregion

		#region ChamberOfCommerce 

		public class ChamberOfCommerce : CIE { public CStringField Value; }

		#endregion

		#region Clone 

		/// <summary>
		/// Produces a copy through a round trip in encoded form: this message is encoded, then a
		/// new instance decodes that buffer. The copy therefore holds exactly what the encoding
		/// carries. Neither step touches Instance.
		/// </summary>
		public ResellerMessage Clone()
		{
			// Encode runs before EncodedBuffer and EncodedBufferSize are read, so the copy is
			// decoded from this message's field values at the time of the call.
			Encode();

			// The decode target is a new instance, not Instance, so the shared object is left as
			// it was.
			ResellerMessage cMsg = new ResellerMessage();
			
			cMsg.Decode( EncodedBuffer, EncodedBufferSize );

			return cMsg;
		}
		#endregion

		#region Company 

		public class Company : CIE	{ public CStringField Name;	}

		#endregion

		#region ContactDetails

		/// <summary>
		/// Holds phone numbers and their EPhoneNrType kinds in two separate CFieldArray members.
		/// </summary>
		public class PhoneNrs : CIE
		{
			public CFieldArray<CStringField> PhoneNr;
			public CFieldArray<CEnumField<EPhoneNrType>> Type;            
		}

		public class AddressDetails : CIE
		{
			public CStringField Address;
			public CStringField ZIPCode;
			public CStringField City;
			public CStringField State;
			public CIntField Country;
		}

		/// <summary>
		/// Unspecified is zero, and the rest count up by implicit numbering: Home 1, Office 2,
		/// Mobile 3, Voip 4, Fax 5. PhoneNrs.Type stores these values.
		/// </summary>
		public enum EPhoneNrType { Unspecified = 0, Home, Office, Mobile, Voip, Fax }
		#endregion
        
        #region Credit 

        /// <summary>
        /// Credit is a 64-bit field, as are the Credit fields of CustomerInfo, Userinfo and
        /// MultipleAccount.
        /// </summary>
        public class Balance : CIE
        {
            public CInt64Field Credit;   
        }

		#endregion
        
        #region CurrencyDetails 

        public class CurrencyDetails : CIE
        {
            public CDateTimeField Start;
            public CBoolField Enabled;
            public CStringField CurrencyCode;
            public CInt64Field CurrencyConversion;
        }
        #endregion

        #region Customer 

        public class Customer : CIE { public CStringField Name; }

		#endregion

        #region CustomerHash

	    public class CustomerHash : CIE
	    {
		    public CInt64Field Hash;
	    }

		#endregion

		#region CustomerInfo
        
		/// <summary>
		/// Item type of m_ieCustomerList. It combines identity, credit, tariff, account type,
		/// registration numbers, call totals and flags in one element per customer.
		/// </summary>
		public class CustomerInfo : CIE
		{
			public CStringField Customer;
			public CStringField Realm;
			public CStringField UserName;
			public CInt64Field Credit;
			public CIntField TariffId;
			public CBoolField Blocked;
			public CBoolField IsResellerObsolete;
			public CInt64Field ResellerHash;
			public CInt64Field UserHash;
			public CIntField SelderoNumber;
			public CIntField TariffList;
			public CStringField TariffListName;
			/// <summary>
			/// Typed with AccountTypeEnum, so its named values run from Undefined (-1) to
			/// MultipleAccount (32).
			/// </summary>
			public CEnumField<AccountTypeEnum> AccountType;
			public CStringField ChamberOfCommerce;
			public CStringField VatNumber;
			public CIntField Calls;
			public CInt64Field Cost;
			public CInt64Field Charge;
			public CIntField Duration;
			public CIntField SelderoProduct;
			public CUIntField SelderoCustomer;
			public CStringField TimeZone;
            public CBoolField ApkBuilderEnabled;
            public CIntField BlockedStatus;
        }


        public class MyGeoNumber : CIE
        {
            public CInt64Field AccountHash;
            public CStringField Name;
            public CStringField InboundDDI;
            public CStringField Remark;
            public CBoolField Enabled;
        }

        public class MyGeoNumberV2 : CIE
        {
            public CInt64Field AccountHash;
            public CStringField Name;
            public CStringField InboundDDI;
            public CStringField Remark;
            public CBoolField Enabled;
        }


        public class GeoAccessNumber : CIE
        {
            public CIntField    IsoCountry;
            public CStringField AccessNumber;
        }

        public class GeoAccessNumberV2 : CIE
        {
            public CIntField IsoCountry;
            public CStringField AccessNumber;
        }

        public class GeoCode : CIE { public CStringField Code; }

        public class GeoNumber : CIE
        {
            public CStringField CLI;
            public CStringField UserName;
        }

        public class GeoCLI : CIE
        {
            public CStringField CLI;
        }

        #endregion

        #region Destination 

        public class Destination : CIE
		{
			public CIntField Id;
			public CStringField Name;
		}
		public class DestinationV2 : CIE
		{
			public CIntField Id;
			public CStringField Name;
		}


        public class ResellerModule : CIE
        {
            public CStringField Value;
        }

        /// <summary>
        /// Repeats TariffConfig's tariff number, start time, profit type and value, limits,
        /// precision, resolution and config id. It adds user hash, tariff, exception id, user name
        /// and rate list name. It is the item type of m_ieAnalyzeTariff, so several entries travel
        /// in one message.
        /// </summary>
        public class AnalyzeTariff : CIE
        {
            public CInt64Field UserHash;
            public CIntField Tariff;
            public CInt64Field TariffExceptId;
            public CStringField UserName;
            public CStringField RateListName;
            public CIntField TariffNr;
            public CDateTimeField StartTime;
            public CEnumField<EProfitType> ProfitType;
            public CIntField Profit;
            public CIntField TariffMin;
            public CIntField TariffMax;
            public CIntField Precision;
            public CIntField Resolution;
            public CInt64Field ConfigId;
        }
		#endregion

		#region Domain 

		public class Domain : CIE { public CStringField Name; }

		#endregion

		#region Duration 

		public class Duration : CIE { public CIntField Value; }

		#endregion

		#region EmailAddress 

		public class EmailAddress : CIE { public CStringField Address; }

		#endregion

		#region Filter

		/// <summary>
		/// Item type of m_ieFilterList, so several filters can travel in one message. FieldType is
		/// an EFieldType (String 1 or Int 2), beside the two value fields ValueString and ValueInt;
		/// Operator picks Equal, NotEqual or Like.
		/// </summary>
		public class Filter : CIE
		{
			public CStringField FieldName;
			public CEnumField<EFieldType> FieldType;
			public CEnumField<EOperator> Operator;
			public CStringField ValueString;
			public CIntField ValueInt;
            /// <summary>
            /// Assigns both value fields through explicit conversions from literals, so a new
            /// Filter holds a string value and an int value before either is set by the caller.
            /// FieldName, FieldType and Operator get nothing here.
            /// </summary>
            public Filter()
			{
                ValueString = (CStringField)"";
                ValueInt = (CIntField)0;
			}
		}

        /// <summary>
        /// Starts at 1, and EOperator below does too. Zero is a named member of neither, so
        /// default(EFieldType) matches neither String nor Int.
        /// </summary>
        public enum EFieldType
		{
			String       = 1,
			Int          = 2
		}

		public enum EOperator
		{
			Equal        = 1,
			NotEqual     = 2,
			Like         = 3
		}

		#endregion

		#region Hash

		/// <summary>
		/// Hash, UserHash, ResellerHash and CustomerHash each hold one CInt64Field. The message
		/// keeps each in its own element field, so they can be set independently.
		/// </summary>
		public class Hash : CIE { public CInt64Field Value; }

		public class UserHash : CIE
		{
			public CInt64Field Hash;
		}

		#endregion

		#region HomePage 

		public class HomePage : CIE { public CStringField Url; }
        #endregion

		#region Image

		/// <summary>
		/// Carries raw bytes in a CBinaryField next to a type string and a 64-bit CheckSum.
		/// ImageChecksum holds the checksum alone, in m_ieImageChecksum.
		/// </summary>
		public class Image : CIE
		{
			public CBinaryField ImageData;
			public CStringField ImageType;
			public CInt64Field CheckSum;
		}

		public class ImageChecksum : CIE { public CInt64Field CheckSum; }
		#endregion

		#region IP addresses

		public class IpAddress : CIE
		{
			public CStringField Value;
		}

		public class IpAddressList : CIE
		{
			/// <summary>
			/// Holds CIpAddressField items, whereas the single IpAddress element keeps its value as
			/// a plain string.
			/// </summary>
			public CFieldArray<CIpAddressField> List;
		}
		#endregion
        
        #region NewWebsite 

        /// <summary>
        /// Declares no fields. Like every CIE subclass, it has the Present property that ResultOk
        /// reads on Result, so its presence is all it can convey.
        /// </summary>
        public class NewWebsite : CIE { }
        #endregion

		#region OrderCode

        public class OrderCode : CIE
        {
            public CStringField Value;
        }
        
        #endregion

		#region Message 

		public class MessageEncoder : CIE
		{
			public CStringField m_sHostname;
			public CStringField m_sApplication;
			public CStringField m_sInstance;
			public CStringField m_sVersion;
		}

		public class MessageType : CIE { public CEnumField<EMessageType> Type; }
		/// <summary>
		/// Password and OldPassword hold their value in a CPasswordField rather than a
		/// CStringField.
		/// </summary>
		public class OldPassword : CIE { public CPasswordField Value; }
		public class OutboundCli : CIE { public CStringField Value; }

		public class Password : CIE { public CPasswordField Value; }

		/// <summary>
		/// Holds only an Available flag, not a pin code value.
		/// </summary>
		public class Pincode : CIE { public CBoolField Available; }

        #region MessageType 

		/// <summary>
		/// Numbering has gaps (no 3, 5 to 7, 9 or 17, among others), so the values are not a dense
		/// range. Wherever a Response member exists, it equals its request's value plus one:
		/// CreateCustomer 10 and CreateCustomerResponse 11, or DeleteTariffExceptEntry 58 and
		/// DeleteTariffExceptEntryResponse 59. Test stands apart at 1000.
		/// </summary>
		public enum EMessageType
		{
			Debug   = 0,
			Error   = 1,

			Login   = 2,

			GetUserInfo = 4,

			GetCustomerDetails      = 8,

			CreateCustomer          = 10,

			CreateCustomerResponse  = 11,

			EditCustomer			= 12,
			EditCustomerResponse	= 13,

			SaveTransaction         = 14,
			SaveTransactionResponse = 15,

			CallStart = 16,

			GetTransactions			  = 18,
			GetTransactionsResponse	  = 19,

			GetStyle              = 20,
			GetStyleResponse      = 21,

			CallEnd               = 22,

			SaveStyle             = 23,
			SaveStyleResponse     = 24,

			GetTariffSettings     = 25,

			GetTariffConfig       = 26,

			SaveTariffConfig         = 28,
			SaveTariffConfigResponse = 29,

			GetTariff             = 30,

			GetTariffList             = 34,

			AddModifyTariffList       = 36,

			TariffPreview = 39,

			EditAccount							= 41,
			EditAccountResponse					= 42,

			GetResellerLogo						= 43,
			GetResellerLogoResponse				= 44,
			DeleteRateConfigEntry               = 45,
			DeleteRateConfigEntryResponse       = 46,

			ChangePassword						= 47,
			ChangePasswordResponse              = 48,

			GetCallListAsAdmin					= 53,

			GetTariffExcept                     = 54,
			AddModifyTariffExcept               = 56,
			AddModifyTariffExceptResponse       = 57,
			DeleteTariffExceptEntry             = 58,
			DeleteTariffExceptEntryResponse     = 59,

			GetDestinations                     = 60,

		    GetCallSummary                      = 61,
		    GetCallListN                        = 62,
			GetTransactionsN					= 63,
			
			GetCallListFile                     = 64,
			GetTariffFile                       = 65,
			GetTariffConfigFile                 = 66,

			GetCustomersN						= 67,

            AddOrRenameRateConfigList           = 70,

		    AddRateConfigChange                 = 72,
		    EditRateConfigChange                = 73,
		    DeleteRateConfigChange              = 74,

		    AddRateConfigException              = 75,
		    EditRateConfigException             = 76,
		    DeleteRateConfigException           = 77,

            GetResellerCurrencyDetails          = 78,
            SaveResellerCurrencyDetails         = 79,
            CallStoredProcedureTariff           = 80,

            GetCustomer                         = 81,

			AddModifyGeoNumber                  = 82,
			DeleteGeoNumber                     = 83,
			GetGeoNumbers                       = 84,
			GetGeoAccessNumbers                 = 85,

            AnalyzeTariff                       = 86,

            AddGeoCode                          = 87,
            GetGeoCodes                         = 88,
            DeleteGeoCode                       = 89,

			CreateCallingCard                   = 90,
			GetCallingCardsN                    = 91,
            EditCallingCard                     = 92,
            GetCallingCardsFile                 = 93, 

			ModifyUser                          = 94,

			GetMyGeoNumbers                     = 103,
			AddMyGeoNumber                      = 104,
			ModifyMyGeoNumber                   = 105,

            GetRateChanges                      = 109,

            EditTransaction                     = 110,

		    GetBalance                          = 111,

			SetOutboundCli						= 112,

			GetBuyCreditInstructions			= 113,
			SetBuyCreditInstructions			= 114,

            GetIpAddresses                      = 115,
            AddModifyIpAddress                  = 116,
            DeleteIpAddress                     = 117,

            GetMultipleAccounts                 = 118,
            CreateMultipleAccounts              = 119,
            EditMultipleAccount                 = 120,
            GetMultipleAccountsFile             = 121,

            ResetPassword                       = 122,

            SendSMS                             = 123,
            Phone2Phone                         = 124,

            StoreApiStats                       = 125,

            GetBalanceNotifications             = 126,
            SetBalanceNotifications             = 127,
            BalanceNotificationTest             = 128,

            CreateApk                           = 129,

            EmailForgotPasswordLink             = 130,
            ValidateForgotPasswordLink          = 131,
            ChangeForgottenPassword             = 132,
            SetApkBuilderSettings               = 133,
            GetApkBuilderSettings               = 134,
            GetEmployees                        = 135,
            AdminLogin                          = 136,

            GetUserChain                        = 137,
           
			Test                                = 1000
		}
		#endregion
        
        #region Query 

        /// <summary>
        /// Number is an unsigned 64-bit field, unlike the signed CInt64Field used for hashes and
        /// ids elsewhere.
        /// </summary>
        public class Query : CIE
		{
			public CEnumField<EQueryType> Type;
			public CUInt64Field Number;
		}
        
        public class StartIndex : CIE { public CIntField Start; }

		#region EQueryType 

		/// <summary>
		/// Declaration order differs from numeric order. Pong is written after Ping but is 6, the
		/// highest value, while Start, Data and End are 3, 4 and 5. There is no zero member, so a
		/// default EQueryType matches none of them.
		/// </summary>
		public enum EQueryType
		{
			OneWay  = 1,
			Ping    = 2,
			Pong    = 6,
			Start   = 3,
			Data    = 4,
			End     = 5
		}
		#endregion
		#endregion

		#endregion

		#region PageDetails

		public class PageDetails : CIE
		{
			public CIntField PageSize;
			public CIntField PageNr;
		}

		public class PageCount : CIE { public CIntField Count; }

		#endregion

		#region Platform

		public class Platform : CIE { public CEnumField<EPlatform> Value; }

		#endregion

		#region RateChange

		/// <summary>
		/// Item type of m_ieRateChangeList. Each entry holds the current and the new rate for one
		/// origin and destination, together with the start time.
		/// </summary>
		public class RateChange : CIE
		{
			public CIntField    m_iOrigin;
			public CStringField m_sDestination;
			public CIntField    m_iCurrentRate;
			public CIntField    m_iNewRate;
			public CDateTimeField m_dtStartTime;
		}
		#endregion

		#region Realm

		public class Realm : CIE { public CStringField Name; }

		#endregion

		#region Remark
        
		public class RemarkPublic : CIE { public CStringField Remark; }

		public class RemarkPrivate : CIE { public CStringField Remark; }

        #endregion

        #region ResellerHash

	    public class ResellerHash : CIE
	    {
		    public CInt64Field Hash;
	    }

		#endregion

		#region ResellerMessage

		/// <summary>
		/// Binary payload element. FileType pairs with it through EFileType, whose members Tdf 1,
		/// Xls 2 and Pdf 3 also leave zero unnamed.
		/// </summary>
		public class File : CIE { public CBinaryField Data; }

		public class FileType : CIE { public CEnumField<EFileType> Value; }

		public enum EFileType
		{
			Tdf = 1,
			Xls = 2,
			Pdf = 3

		}
		
		/// <summary>
		/// Uses a CBinaryField rather than a CStringField for its text.
		/// </summary>
		public class LargeText : CIE { public CBinaryField Data; }

        public class IsReseller : CIE { public CBoolField Value; }
        
		public class TransactionDate : CIE { public CDateTimeField DateTime; }

		public class TransactionType : CIE { public CEnumField<ETransactionType> Value; }

		
		public class Username : CIE { public CStringField Name; }


        /// <summary>
        /// Because this nested class takes the simple name CallType inside ResellerMessage, both
        /// this field and CallInfoV2.Type name the enum as Cynotor.CommonTypes.CallType.
        /// </summary>
        public class CallType : CIE
        {
            public CEnumField<Cynotor.CommonTypes.CallType> m_eType;
        }

        /// <summary>
        /// Within ResellerMessage and all its nested classes, the simple name DateTime binds to
        /// this class rather than System.DateTime. Code here that needs the system type must
        /// qualify it. m_ieDateTime is of this class.
        /// </summary>
        public class DateTime : CIE { public CDateTimeField Value; }

        public class Direction : CIE { public CEnumField<EDirection> Value; }
		#endregion


        #region ProductInfo 

        public class ProductInfo : CIE
		{
			public CIntField Product;
			public CIntField Brand;
		}
        
        #endregion
        #region Phone2PhoneInfo 

        public class Phone2PhoneInfo : CIE
        {
            public CUIntField OtherCallReference;
        }
        
        #endregion
        #region SessionId 

        public class SessionId : CIE
        {
            public CStringField Value;
        }
        
        #endregion

		#region TariffInfo

		public class TariffList : CIE
		{
			public CIntField TariffNr;
			public CIntField Product;
			public CIntField Brand;
			public CStringField Description;
		}

		public class TariffListV2 : CIE
		{
			public CIntField TariffNr;
			public CIntField Product;
			public CIntField Brand;
			public CStringField Description;
		}

		/// <summary>
		/// Besides StartTime it has a StartTimeNow flag, and Fixed comes with its own FixTimestamp.
		/// TariffConfigV2 mirrors every field and types m_ieTariffConfigArray.
		/// </summary>
		public class TariffConfig : CIE
		{
			public CInt64Field ResellerHash;
			public CIntField TariffNr;
			public CDateTimeField StartTime;
			public CEnumField<EProfitType> ProfitType;
			public CIntField Profit;
			public CIntField TariffMin;
			public CIntField TariffMax;
			
			public CIntField Precision;
			public CIntField Resolution;

			public CInt64Field ConfigId;

			public CStringField Description;
			public CStringField TariffName;

			public CBoolField StartTimeNow;

			public CBoolField Fixed;
			public CDateTimeField FixTimestamp;
		}

		public class TariffConfigV2 : CIE
		{
			public CInt64Field ResellerHash;
			public CIntField TariffNr;
			public CDateTimeField StartTime;
			public CEnumField<EProfitType> ProfitType;
			public CIntField Profit;
			public CIntField TariffMin;
			public CIntField TariffMax;

			public CIntField Precision;
			public CIntField Resolution;

			public CInt64Field ConfigId;

			public CStringField Description;
			public CStringField TariffName;

			public CBoolField StartTimeNow;

			public CBoolField Fixed;
			public CDateTimeField FixTimestamp;
		}

		/// <summary>
		/// Has no fields, like NewWebsite, so only its inherited Present state can carry meaning.
		/// </summary>
		public class FixedRateListsAvailable : CIE { }

		/// <summary>
		/// Carries both StartTime/EndTime values and the StartTimeNow, EndTimeNow and OpenEnd
		/// flags. Nothing in this class ties the flags to the time values.
		/// </summary>
		public class TariffExcept : CIE
		{
			public CIntField DestinationId;
			public CIntField TariffListNr;
			public CEnumField<EProfitType> ProfitType;
			public CIntField Profit;
			public CInt64Field ExceptId;
			public CDateTimeField StartTime;
			public CDateTimeField EndTime;
			public CStringField Description;
			
			public CBoolField StartTimeNow;
			public CBoolField EndTimeNow;
			public CBoolField OpenEnd;
		}

		public class TariffExceptV2 : CIE
		{
			public CIntField DestinationId;
			public CIntField TariffListNr;
			public CEnumField<EProfitType> ProfitType;
			public CIntField Profit;
			public CInt64Field ExceptId;
			public CDateTimeField StartTime;
			public CDateTimeField EndTime;
			public CStringField Description;
			
			public CBoolField StartTimeNow;
			public CBoolField EndTimeNow;
			public CBoolField OpenEnd;
		}
        
        #region EProfitType

		/// <summary>
		/// Values are spaced (10, 20, 100, 200, 300) rather than consecutive, and none is zero, so
		/// a default EProfitType is not a named member. TariffConfig, TariffConfigV2, TariffExcept,
		/// TariffExceptV2 and AnalyzeTariff all type ProfitType with it.
		/// </summary>
		public enum EProfitType
		{
		    NullList	= 10,
			Perc10List  = 20,
			Percentage  = 100, 
			Offset      = 200,
			Fixed       = 300
		}
		#endregion
		#endregion

		#region TariffInfoV2

		public class TariffInfo : CIE
		{
			public CIntField Origin;
			public CStringField Destination;
			public CDateTimeField Start;
			public CIntField StartTariff;
			public CIntField Tariff;
		}

        public class TariffInfoV2 : CIE
        {
            public CIntField Origin;
            public CStringField Destination;
            public CDateTimeField Start;
            public CIntField StartTariff;
            public CIntField Tariff;
        }

		/// <summary>
		/// TariffValue and SellTariff share the same two fields. The message uses TariffValue for
		/// the single m_ieTariff and SellTariff as the item type of m_ieSellTariffArray.
		/// </summary>
		public class TariffValue : CIE
		{
			public CIntField StartTariff;
			public CIntField Tariff;
		}

		public class SellTariff : CIE
		{
			public CIntField StartTariff;
			public CIntField Tariff;
		}

		#endregion
        
        #region Transactions 

        #region ETransactionType

        /// <summary>
        /// Undefined is zero, so a default value reads as Undefined; Purchases and Sales follow as
        /// 1 and 2.
        /// </summary>
        public enum ETransactionType
		{
			Undefined = 0,
			Purchases,
			Sales
		}
		#endregion

		public class Amount : CIE { public CIntField Value; }

        public class CodeLength : CIE { public CIntField Value; }

        public class CallStart : CIE
		{
			public CStringField Destination;
			public CDateTimeField Start;
		}

		public class TransactionId : CIE { public CInt64Field Value; }

		/// <summary>
		/// Item type of m_ieTransactionInfoList. Amount is a 32-bit int, as in the standalone
		/// Amount element, while Id is 64-bit.
		/// </summary>
		public class TransactionInfo : CIE
		{
			public CStringField Customer;
			public CStringField Realm;
			public CDateTimeField DateTime;
			public CInt64Field Id;
			public CStringField OrderCode;
			public CEnumField<ETransactionType> TransactionType;
			public CIntField Amount;
			public CStringField RemarkPublic;
			public CStringField RemarkPrivate;
			public CEnumField<AccountTypeEnum> AccountType;
			public CStringField PaymentInfo;
		}

		#endregion

		#region Results

		/// <summary>
		/// Read by CauseDescription, which uses only the Description field; Error holds an EError
		/// value.
		/// </summary>
		public class Cause : CIE
		{
			public CEnumField<EError> Error;
			public CStringField Description;
		}

		/// <summary>
		/// ResultOk and ResultNoData compare Value against EResult members after checking Present.
		/// </summary>
		public class Result : CIE
		{
			public CEnumField<EResult> Value;
			public CStringField sInfo;
			public CIntField iInfo;
		}

		/// <summary>
		/// Unspecified is zero, so default(EError) reads as Unspecified.
		/// </summary>
		public enum EError
		{
			Unspecified      = 0,

			Username         = 1,
			Password         = 2,
		    SELDERONumber        = 3 

		}

		/// <summary>
		/// No member is zero. ResultOk tests only Success and ResultNoData tests only NoData, so a
		/// Failed result and an absent Result both make each of them return false.
		/// </summary>
		public enum EResult
		{
			Success = 1,
			Failed = 2,
			NoData = 3,
		}

        #endregion

        #region UserInfo

		#region EDirection

        /// <summary>
        /// Forward is 0 and Backward is 1; Convert below produces these from text.
        /// </summary>
        public enum EDirection
        {
            Forward =0,
            Backward
        }
        
		#endregion


		/// <summary>
		/// Overlaps CustomerInfo in its credit, tariff, blocked, hash and SelderoNumber fields. It
		/// adds IsReseller and TariffListDescription, and lacks CustomerInfo's name, registration
		/// and call-total fields.
		/// </summary>
		public class Userinfo : CIE
		{
			public CInt64Field Credit;
			public CIntField TariffId;
			public CBoolField Blocked;
			public CBoolField IsReseller;
			public CInt64Field ResellerHash;
			public CInt64Field UserHash;
			public CUIntField SelderoNumber;
			public CIntField TariffList;
			public CStringField TariffListDescription;
		} 
		#endregion
        #region UserChain

		/// <summary>
		/// Item type of m_ieUserChain. Each element pairs a customer and realm with a user hash and
		/// a reseller hash, and the chain is the ordered array of such entries.
		/// </summary>
		public class UserChainElement : CIE
		{
			public CStringField Customer;
			public CInt64Field UserHash;
			public CStringField Realm;
			public CInt64Field ResellerHash;
		} 
		#endregion

		#region Customer

		public class Culture : CIE { public CIntField Value; }

		public class Timezone : CIE { public CStringField Value; }

		public class Administrator : CIE { public CStringField Name; }

		#endregion

        #region Multiple Accounts

        /// <summary>
        /// Item type of m_ieMultipleAccountList. Remarks travel separately, in
        /// m_ieMultipleRemarkList.
        /// </summary>
        public class MultipleAccount : CIE
        {
            public CStringField Customer;
            public CStringField PassWord;
            public CInt64Field Credit;
            public CBoolField Blocked;
            public CInt64Field UserHash;
            public CIntField TariffList;
            public CStringField TariffListName;
            public CIntField Calls;
            public CInt64Field Charge;
            public CIntField Duration;
            public CIntField BlockedStatus;
        }

        public class MultipleRemark : CIE { public CStringField Remark; }

        #endregion

		#region Url

		public class Url : CIE { public CStringField Value; }

		#endregion

		#region UsernameDetails

		public class UsernameDetails : CIE
		{
			public CStringField Firstname;
			public CStringField Middlename;
			public CStringField Lastname;
		}
		#endregion

		#region UserServerMessageNG

		/// <summary>
		/// Embeds a UserServerMessage through CMessageField. The unqualified name resolves outside
		/// ResellerMessage because no nested type here is called UserServerMessage.
		/// </summary>
		public class UserServerMessageNG : CIE
		{
			public CMessageField<UserServerMessage> Message;
		}

		public class ErrorServerMessage : CIE
		{
			/// <summary>
			/// Qualified with Messages so the type argument does not bind to this nested
			/// ErrorServerMessage class.
			/// </summary>
			public CMessageField<Messages.ErrorServerMessage> Message;
		}
		#endregion

		#region VatNumber 

		public class VatNumber : CIE { public CStringField Number; }

		#endregion
        #region CSS

		/// <summary>
		/// Key/value pair used as the item type of m_ieCSSList, so a style travels as a list of
		/// such pairs.
		/// </summary>
		public class CSS : CIE
		{
			public CStringField Key;
			public CStringField Value;
		}

        #endregion

		#region SelderoInfo

		public class SelderoInfo : CIE
		{
			public CUIntField SelderoCustomer;
			public CIntField SelderoProduct;
		}
		#endregion

		#region MonitorInfo

		/// <summary>
		/// Its six sub-element fields are created by field initializers, so each new MonitorInfo
		/// holds all six objects from construction on. It is the item type of m_cMonitorInfo.
		/// </summary>
		public class MonitorInfo : CIE
		{
			public CPosition m_cPosition = new CPosition();
			public ANumber m_cANumber = new ANumber();
			public BNumber m_cBNumber = new BNumber();
			public CallState m_cCallState = new CallState();
			public CallTimes m_cCallTimes = new CallTimes();
			public Codec m_cCodec = new Codec();

			public class CPosition : CIE { public CUIntField m_uiPosition; }

			public class ANumber : CIE { public CStringField m_sNumber; }


			public class BNumber : CIE { public CStringField m_sNumber; }

			public class CallState : CIE
			{
				public CEnumField<ECallState> m_eCallState;

				#region ECallState

				/// <summary>
				/// Dialing is 1, and Ringing, Connected and Ended follow as 2, 3 and 4; there is no
				/// zero member.
				/// </summary>
				public enum ECallState
				{
					Dialing = 1,
					Ringing,
					Connected,
					Ended
				}
				#endregion
			}

			/// <summary>
			/// One start time plus separate unsigned durations for the dialing, ringing and
			/// connected phases and the post-dial delay.
			/// </summary>
			public class CallTimes : CIE
			{
				public CDateTimeField m_cStartTime;
				public CUIntField m_uiDialingDuration;
				public CUIntField m_uiRingingDuration;
				public CUIntField m_uiConnectedDuration;
				public CUIntField m_uiPostDialDelay;
			}

			public class Codec : CIE
			{
				public CEnumField<ECodec> m_eCodec;

				#region ECodec

				/// <summary>
				/// G711A is 1 and the rest follow implicitly, up to iLBC at 7.
				/// </summary>
				public enum ECodec
				{
					G711A = 1,
					G711U,
					G723,
					G726,
					G729a,
					GsmFr,
					iLBC
				}
				#endregion
			}
		}

		#endregion

		#region ResellerMessage

		/// <summary>
		/// The only instance field of ResellerMessage given an initializer, so it holds a CIEArray
		/// from construction on. The m_ie element fields below are declared without one.
		/// </summary>
		public CIEArray<MonitorInfo> m_cMonitorInfo = new CIEArray<MonitorInfo>();
		#endregion

		#region ResellerMessage

		/// <summary>
		/// Lower-cases the input and maps it. Only "forward", in any letter case such as "Forward"
		/// or "FORWARD", gives Forward; "backward" and every other string give Backward. A null
		/// argument throws NullReferenceException at the ToLower call, because nothing checks for
		/// it first.
		/// </summary>
		public static EDirection Convert( string Direction )
		{
			// Reassigning the parameter leaves the caller's string unchanged. ToLower uses the
			// current culture.
			Direction = Direction.ToLower();
			switch ( Direction )//Forward Backward
			{
				case "forward":
					return EDirection.Forward;
				case "backward":
					return EDirection.Backward;
				// The default arm also returns Backward, so unrecognized text and "backward"
				// cannot be told apart from the result.
				default:
					return EDirection.Backward;
			}
		}
		#endregion

		/// <summary>
		/// Element fields of the message follow. Those typed CIEArray hold repeated items, and the
		/// others each hold one element.
		/// </summary>
		public MessageType                 m_ieMessageType;
		public MessageEncoder              m_ieMessageEncoder;
				 
		public Query                       m_ieQuery;
		public Result                      m_ieResult;
		public Cause                       m_ieCause;
				 
		public Username                    m_ieUsername;
		public Customer                    m_ieCustomer;
		public Realm                       m_ieRealm;
        public IsReseller                  m_ieIsReseller;
        public ApkBuilderSettings          m_ieApkBuilderSettings;
		public Password                    m_iePassword;
		public OldPassword                 m_ieOldPassword;
		public UsernameDetails             m_ieUsernameDetails;
		public Userinfo                    m_ieUserinfo;

		public PhoneNrs                    m_iePhoneNrs;
		public AddressDetails              m_ieAddressDetails;
		public EmailAddress                m_ieEmailAddress;
		public HomePage                    m_ieHomePage;
		public Company                     m_ieCompany;
		public ChamberOfCommerce           m_ieChamberOfCommerce;
		public VatNumber                   m_ieVatNumber;
        
		/// <summary>
		/// Typed TransactionDate, so its value is reached through that class's DateTime field.
		/// </summary>
		public TransactionDate             m_ieQueryDate;
		public Amount                      m_ieAmount;
		public RemarkPublic                m_ieRemarkPublic;
		public RemarkPrivate               m_ieRemarkPrivate;
		public SelderoInfo                     m_ieSelderoInfo;

		public CIEArray<CSS>               m_ieCSSList;
		
		public Image                       m_ieImage;

        public CallStart                   m_ieCallStart;

        public Hash                        m_ieHash;
        public UserHash                    m_ieUserHash;
        public ResellerHash                m_ieResellerHash;
        public CustomerHash                m_ieCustomerHash;

		public TariffInfo                  m_ieTariffInfo;
		public CIEArray<TariffInfoV2>      m_ieTariffInfoArray;
		public TariffValue                 m_ieTariff;
		public CIEArray<SellTariff>        m_ieSellTariffArray;
        
		public ImageChecksum               m_ieImageChecksum;

		public CallInfo                    m_ieCallInfo;

		public CIEArray<CallInfoV2>        m_ieCallInfoList;
		
		public Period                      m_iePeriod;
		public DateTime                    m_ieDateTime;

		public TariffList                  m_ieTariffList;
		
		public CIEArray<TariffListV2>      m_ieTariffListArray;

		public TariffConfig                m_ieTariffConfig;
		public CIEArray<TariffConfigV2>    m_ieTariffConfigArray;

		public Culture                     m_ieCulture;
		public Duration                    m_ieDuration;

		public CallCharge                  m_ieCallCharge;

		public CIEArray<CallChargeV2>      m_ieCallChargeArray;

		public Timezone                    m_ieTimezone;
		public Administrator               m_ieAdministrator;

		public TariffExcept                m_ieTariffExcept;
		
		public CIEArray<TariffExceptV2>    m_ieTariffExceptArray;

		public Destination                 m_ieDestination;
		public CIEArray<DestinationV2>    m_ieDestinationArray;


		public CallSummary                 m_ieCallSummary;

        public RecordCount                 m_ieRecordCount;

		public CallId                      m_ieCallId;

		public Direction                   m_ieDirection;

		public TransactionId               m_ieTransactionId;

		public TransactionType             m_ieTransactionType;

		public Domain                      m_ieDomain;

        public CurrencyDetails             m_ieCurrencyDetails;

	    public Balance                     m_ieBalance;

		public File                        m_ieFile;
		public FileType                    m_ieFileType;

		public CallStatsId                 m_ieCallStatsId;

		public CallType                    m_ieCallType;

		public Phone2PhoneInfo             m_iePhone2PhoneInfo;

		public SessionId                   m_ieSessionId;

		public StartIndex                  m_ieStartIndex;
        public NewWebsite                  m_ieNewWebsite;
		public ProductInfo                 m_ieProductInfo;

		public AccountType                 m_ieAccountType;
		public AccountBlocked              m_ieAccountBlocked;

		public GeoNumber                   m_ieGeoNumber;
		public CIEArray<GeoCLI>            m_ieGeoCLIList;

		public MyGeoNumber                 m_ieMyGeoNumber;
		public CIEArray<MyGeoNumberV2>     m_ieMyGeoNumberList;

		public GeoAccessNumber             m_ieGeoAccessNumber;
		public CIEArray<GeoAccessNumberV2> m_ieGeoAccessNumberList;

		public CIEArray<GeoCode>           m_ieGeoCodes;
        public ResellerModule              m_ieResellerModule;
        public CIEArray<AnalyzeTariff>     m_ieAnalyzeTariff;
        public CallingCardInfo             m_ieCallingCardInfo;
		public CIEArray<CallingCardInfoV2> m_ieCallingCardInfoList;

        public Sold                        m_ieSold;
        public CodeLength                  m_ieCodeLength;
        public CIEArray<Filter>            m_ieFilterList;

		public FixedRateListsAvailable     m_ieFixedRateListsAvailable;

		public CIEArray<RateChange>        m_ieRateChangeList;

        public OrderCode                   m_ieOrderCode;

	    public OutboundCli                 m_ieOutboundCli;

        public LargeText                   m_ieLargeText;

        public IpAddress                   m_ieIpAddress;
        public IpAddressList               m_ieIpAddressList;

		public CIEArray<TransactionInfo>   m_ieTransactionInfoList;
		public CIEArray<CustomerInfo>      m_ieCustomerList;
        public CIEArray<MultipleAccount>   m_ieMultipleAccountList;
        public CIEArray<MultipleRemark>    m_ieMultipleRemarkList;

        public ApiStats                    m_ieApiStats;

        public CIEArray<BalanceNotification> m_ieBalanceNotifications;

		public ApkBuilderMessage           m_ieApkBuilderMessage;
		
		public AutoLoginServerMessage      m_ieAutoLoginServerMessage;
		public UserServerMessageNG         m_ieUserServerMessageNG;

        public Url                         m_ieUrl;
		public Platform                    m_iePlatform;

        public PageDetails                 m_iePageDetails;
        public PageCount                   m_iePageCount;

        public CIEArray<UserChainElement>  m_ieUserChain;

		public ErrorServerMessage          m_ieErrorServerMessage;

        public Pincode                     m_iePincode;

		#region SaveTransaction

		/// <summary>
		/// True only when the Result element is present and its Value, cast to EResult, is Success.
		/// An absent Result gives false without reading Value. Failed and NoData also give false,
		/// so false alone does not separate failure from an empty answer; ResultNoData reports the
		/// latter.
		/// </summary>
		public bool ResultOk
		{
			get
			{
                // Present is tested first and && short-circuits, so Value is cast only when the
                // element is present.
                if (m_ieResult.Present && ((EResult) m_ieResult.Value == EResult.Success))
				    return true;
                return false;
			}
		}

        /// <summary>
        /// Same pattern as ResultOk, tested against NoData. A present Result with Value NoData
        /// gives true, a present Result with Success gives false, and an absent Result gives false.
        /// ResultOk and ResultNoData are never both true, since Value can equal only one of the
        /// two.
        /// </summary>
        public bool ResultNoData
        {
            get
            {
                if (m_ieResult.Present && ((EResult) m_ieResult.Value == EResult.NoData))
                    return true;
                return false;
            }
        }
		#endregion

		#region StoreStyle

		/// <summary>
		/// Returns the Cause description when the Cause element is present and its text is
		/// non-empty; otherwise, including when Cause is absent, it returns a fixed apology text.
		/// For example, a present Cause with Description "Timeout" yields "Timeout", while a
		/// present Cause with an empty description yields the fallback.
		/// </summary>
		public string CauseDescription
		{
			get
			{
                // The length check reads the text through ToString on the field object, while the
                // return uses the explicit string conversion. Both must yield the same text for
                // the check to match what is returned.
                if (m_ieCause.Present && (((object) m_ieCause.Description).ToString().Length > 0))
				    return (string) m_ieCause.Description;
                // The fallback text is returned without looking at Cause.Error.
                return "Sorry, an unknown error occurred. The development team has been notified.";
			}
		}
        #endregion
	}

}
