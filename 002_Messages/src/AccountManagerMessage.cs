/*
 * Defines the account manager message as a CMessage subclass built from information elements. Each
 * nested class derives from CIE and groups typed fields: string, Int64, enum, password, decimal,
 * date-time and binary. The outer class holds one public field per element, either a single
 * instance or a CIEArray for repeated entries. A MessageType element carries the EMessageType
 * code, and the Result element pairs a success flag with text. The enums at the end supply the
 * value sets for the enum fields, and ErrorServerMessage embeds a whole separate message through
 * CMessageField.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class AccountManagerMessage: CMessage
    {

        public class MessageType:CIE
        {
            /// <summary>
            /// Every code has an explicit number, grouped in separate ranges (1, 100–110, 140–147,
            /// 201–203, 300–350, 400–402, 500–601, 700–701, 800–801). The ranges leave gaps, so a
            /// new code needs an unused number. Renumbering an existing name changes the integer
            /// the eType field stores for it.
            /// </summary>
            public enum EMessageType
            {
                // product create
                mtProductCreate = 1,

                // account create
                mtAccountCreate = 100, 

                // login
                mtLoginRequest = 101,   
                mtLoginRequestAnswer = 102,   

                // email login
                mtEmailLogin = 103,

                // logoff
                mtLogoff = 104,

                // facebook login
                mtFacebookLogin = 105,
                /// <summary>
                /// Codes 106 to 110 continue the 100 block directly after the facebook login code,
                /// with no group comment of their own.
                /// </summary>
                mtSignout = 106,
                mtSignoutAllMyOldSessions = 107,
                mtGetProfile = 108,
                mtSignin = 109,
                mtSignup = 110,

                // account admin
                mtGetSessionsInfo = 140,
                mtAccountsGet = 141,   
                mtAccountGet = 142,   
                mtAccountChange = 143,   
                mtAccountDelete = 144,   
                mtAccountPasswordChange = 145,

                // password request link
                mtAccountResetPasswordRequestLink = 146,
                
                // password change by link
                mtAccountResetPasswordCheckGuid = 147,

                // Product
                mtProductsGet = 201,

                // Roles
                mtRolesGet = 202,
                mtRoleCreate = 203,

                // Role
                mtRoleMembershipAdd = 300,
                mtRoleMembershipRemove = 301,
                mtRoleMembershipsSet = 350,

                // Phonenumbers
                mtPhonenumberAdd = 400,
                mtPhonenumbersGet = 401,
                mtPhonenumbersSet = 402,

                // groups
                mtGroupMembershipAdd = 500,
                mtGroupMembershipRemove = 501,
                mtGroupsGet = 600,
                mtGroupCreate = 601,

                // keyvalues
                mtKeyValuesGet = 700,
                mtKeyValuesSet = 701,

                mtAddressesSet = 800,
                mtAddressesGet = 801
            }
            /// <summary>
            /// This holds the operation code of the message, one value of EMessageType.
            /// </summary>
            public CEnumField<EMessageType> eType;
        }
        public MessageType ieMessageType;
        
        // Result
        public class Result:CIE
        {
            public CBoolField Success;
            public CStringField Description;
        }
        public Result ieResult;

        // email
        public class EmailAddress:CIE
        {
            public CStringField Address;
        }
        public EmailAddress ieEmailAddress;

        // phonenumber
        public class Phonenumber:CIE
        {
            public CStringField Number;
            /// <summary>
            /// The number travels together with its kind from PhonenumberTypeEnum, whose zero value
            /// is Unspecified.
            /// </summary>
            public CEnumField<PhonenumberTypeEnum> type;
        }
        public Phonenumber iePhonenumber;

        // firstname
        public class Firstname:CIE
        {
            public CStringField Name;
        }
        public Firstname ieFirstname;

        // lastname
        public class Lastname:CIE
        {
            public CStringField Name;
        }
        public Lastname ieLastname;

        // gender
        public class Gender:CIE
        {
            public CEnumField<GenderEnum> gender;
        }
        public Gender ieGender;

        // password
        public class Password:CIE
        {
            /// <summary>
            /// Password and NewPassword are separate element types with the same CPasswordField, so
            /// one message can carry a current and a new password side by side.
            /// </summary>
            public CPasswordField sPassword;
        }
        public Password iePassword;

        // new password
        public class NewPassword:CIE
        {
            public CPasswordField sPassword;
        }
        public NewPassword ieNewPassword;

        // password strenght
        public class PasswordStrength:CIE
        {
            /// <summary>
            /// PasswordStrengthEnum is ordered from Blank (0) to VeryStrong (5), so a larger value
            /// names a stronger level.
            /// </summary>
            public CEnumField<PasswordStrengthEnum> Strength;
        }
        public PasswordStrength iePasswordStrength;

        // name
        public class Name:CIE
        {
            public CStringField value;
        }
        public Name ieName;

        // id
        public class Id:CIE
        {
            public CInt64Field id;
            /// <summary>
            /// idType says which IdType kind the numeric id belongs to; when left at the enum
            /// default it is Unspecified (0).
            /// </summary>
            public CEnumField<IdType> idType;
        }
        public Id ieId;

        // account id
        public class AccountId:CIE
        {
            public CInt64Field value;
        }
        public AccountId ieAccountId;

        // product id
        public class ProductId:CIE
        {
            public CInt64Field value;
        }
        public ProductId ieProductId;

        // role id
        public class RoleId:CIE
        {
            public CInt64Field value;
        }
        public RoleId ieRoleId;

        // group id
        public class GroupId:CIE
        {
            /// <summary>
            /// Unlike AccountId, ProductId and RoleId, which name their field value, this element
            /// names its Int64 field id.
            /// </summary>
            public CInt64Field id;
        }
        public GroupId ieGroupId;

        // nonce
        public class PasswordNonce:CIE
        {
            public CStringField Guid;
            /// <summary>
            /// Pairs a string Guid with a 64-bit TimerTick in one element.
            /// </summary>
            public CInt64Field TimerTick;
        }
        public PasswordNonce iePasswordNonce;

        // ResetPasswordGuid
        public class ResetPasswordGuid:CIE
        {
            public CStringField Guid;
        }
        public ResetPasswordGuid ieResetPasswordGuid;

        // url to callback
        public class CallbackUrl:CIE
        {
            public CStringField Url;
        }
        public CallbackUrl ieCallBackUrl;

        // authinfo
        public class AuthenticationInfo:CIE
        {
            /// <summary>
            /// The same pair of account id and authentication guid appears again as the key of
            /// SessionInfoRequest and SessionInfoResponse.
            /// </summary>
            public CInt64Field AccountId;
            public CStringField AuthenticationGuid;
        }
        public AuthenticationInfo ieAuthenticationInfo;

        // username
        public class UserName:CIE
        {
            // firstname
            public CStringField FirstName;

            // lastname
            public CStringField LastName;
        }
        public UserName ieUserName;

        // sessionInfo
        public class SessionInfo:CIE
        {
            public CStringField ComputerName;
            public CStringField ApplicationName;
            public CStringField Instance;
            public CInt64Field ConnectionId;
        }
        public SessionInfo ieSessionInfo;

        // sessionInfoRequest
        public class SessionInfoRequest:CIE
        {
            public CInt64Field AccountId;
            public CStringField AuthenticationGuid;
        }
        /// <summary>
        /// This is an array, so a single message can list several account id and guid pairs.
        /// </summary>
        public CIEArray<SessionInfoRequest> ieSessionInfoRequest;

        // sessionInfoResponse
        public class SessionInfoResponse:CIE
        {
            /// <summary>
            /// Each response entry repeats the two key fields next to bFound and the session
            /// fields, so an entry identifies which pair it answers even when bFound is false.
            /// </summary>
            public CBoolField bFound;
            public CInt64Field AccountId;
            public CStringField AuthenticationGuid;
            public CStringField ComputerName;
            public CStringField ApplicationName;
            public CStringField Instance;
            public CInt64Field ConnectionId;
        }
        public CIEArray<SessionInfoResponse> ieSessionInfoResponse;

        // credit
        public class CreditInfo:CIE
        {
            /// <summary>
            /// CreditInfo and CreditInfoArrayElement have identical fields. The single element and
            /// the ieAllCreditInfo array use different types, so a field change must be made in
            /// both.
            /// </summary>
            public CEnumField<Messages.AccountManagerMessage.CurrencyTypeEnum> CurrencyType;
            public CDecimalField Amount;
            /// <summary>
            /// This reuses the outer Name element type as a nested element inside the credit entry.
            /// </summary>
            public Name ieName;
        }
        public CreditInfo ieCreditInfo;

        public class Description:CIE
        {
            public CStringField theDescription;
        }
        public Description ieDescription;
 
        public class CreditInfoArrayElement:CIE
        {
            public CEnumField<Messages.AccountManagerMessage.CurrencyTypeEnum> CurrencyType;
            public CDecimalField Amount;
            /// <summary>
            /// This also nests the outer Name element, matching CreditInfo.
            /// </summary>
            public Name ieName;
        }
        public CIEArray<CreditInfoArrayElement> ieAllCreditInfo;


        public class FacebookLogin:CIE
        {
            public CStringField UserId;
            public CStringField AccessToken;
        }
        public FacebookLogin ieFacebookLogin;

        public class Product:CIE
        {
            public CInt64Field ProductId;
            public CStringField Name;
            public CDateTimeField UtcCreation;
        }
        public CIEArray<Product> ieProducts;

        public class Role:CIE
        {
            public CInt64Field RoleId;
            public CStringField Name;
            public CDateTimeField UtcCreation;
        }
        public CIEArray<Role> ieRoles;

        public class Group:CIE
        {
            public CInt64Field Id;
            public CStringField Name;
            public CDateTimeField UtcCreation;
            /// <summary>
            /// RelationType takes its values from RelationTypeEnum: Unspecified, Parent or Child.
            /// </summary>
            public CEnumField<RelationTypeEnum> RelationType;
        }
        public CIEArray<Group> ieGroups;

        public class Email:CIE
        {
            public CStringField Address;
            public CDateTimeField UtcCreation;
        }
        public CIEArray<Email> ieEmailAddresses;

        public class Account:CIE
        {
            public CInt64Field Id;
            public CDateTimeField UtcCreation;

            // settings
            public CStringField Firstname;
            public CStringField Lastname;
            /// <summary>
            /// Gender uses the same GenderEnum as the single Gender element, so both share one
            /// value set.
            /// </summary>
            public CEnumField<GenderEnum> Gender;
        }
        public CIEArray<Account> ieAccounts;

        public class PhonenumberElement:CIE
        {
            public CDateTimeField UtcCreation;
            public CStringField Number;
            public CEnumField<PhonenumberTypeEnum> type;
        }
        public CIEArray<PhonenumberElement> iePhonenumbers;

        public class Address:CIE
        {
            public CInt64Field Id;
            /// <summary>
            /// Type is a plain CIntField rather than an enum field, so no enum in this file limits
            /// its values.
            /// </summary>
            public CIntField Type;
            public CStringField Name;
            public CStringField Company;
            public CStringField Address0;
            public CStringField Address1;
            public CStringField Address2;
            public CStringField Zipcode;
            public CStringField City;
            public CStringField State;
            public CStringField Country;
        }
        // account addresses
        public CIEArray<Address> ieAddresses;

        //------------------------------------------
        //
        // IEs des Systems
        //
        //------------------------------------------

        public class ErrorServerMessage : CIE
        {
            /// <summary>
            /// The type is fully qualified because, inside this class, the simple name
            /// ErrorServerMessage resolves to the nested CIE class of the same name.
            /// </summary>
            public CMessageField<Messages.ErrorServerMessage> theMessage;
        }
        public ErrorServerMessage ieErrorServerMessage;

        //------------------------------------------
        //
        // Key Value Store
        //
        //------------------------------------------

        public class KeyValue:CIE
        {
            public CStringField Key;
            /// <summary>
            /// Keys are strings, while values are a CBinaryField and so hold raw bytes of any
            /// content.
            /// </summary>
            public CBinaryField Value;
        }
        public CIEArray<KeyValue> ieKeyValues;

        /// <summary>
        /// Unspecified is 0, the enum default, so an idType that is never set reads as Unspecified.
        /// </summary>
        public enum IdType
        {
            Unspecified,
            Product,
            Group,
            Account
        }

        /// <summary>
        /// The values start at 1, so the enum default of 0 matches no named currency.
        /// </summary>
        public enum CurrencyTypeEnum
        {
            Points = 1,
            Euro = 2,
            Dollar = 3,
            Kuna = 4
        }

        public enum AuthenticationTypeEnum
        {
            Unspecified,
            Email,
            Username,
            Facebook
        }

        /// <summary>
        /// Unspecified is 0, so a gender that is never set reads as Unspecified.
        /// </summary>
        public enum GenderEnum
        {
            Unspecified,
            Male,
            Female
        }

        public enum PasswordStrengthEnum
        {
            Blank,
            VeryWeak,
            Weak,
            Medium,  
            Strong,
            VeryStrong
        }

        /// <summary>
        /// This enum is shared by the single Phonenumber element and the PhonenumberElement array
        /// entries.
        /// </summary>
        public enum PhonenumberTypeEnum
        {
            Unspecified,
            Home,
            Office,
            Mobile,
            Fax,
            Voip   
        }

        public enum RelationTypeEnum
        {
            Unspecified,
            Parent,
            Child
        }
    }
}
