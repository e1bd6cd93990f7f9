/*
 * Describes a CMessage subclass with one shared static instance, built from nested CIE elements.
 * It holds a MessageType code, arrays of User and Account elements, a UserVisible element and a
 * Result. Account holds one nested element per account variant, such as credit card, PayPal, IBAN
 * and several voucher kinds, each with its own typed fields. EAccountType and EPaymentMethod come
 * from Messages.Enums. User and Account each declare their own AttemptLink and SuccessLink
 * classes, so these names refer to different types depending on the enclosing class.
 */
using Messages.Enums;
using Cynotor.Ng.DbsV2.StepControl.Handler;
using Cynotor.Ng.Messaging;

// Definiert das zwischen AccountServer & AccountManagers verwendete Protokoll.
namespace Messages
{
    public class AccountServerMessage : CMessage
    {
        /// <summary>
        /// The instance is created once at class initialization, and Instance always returns that
        /// same object.
        /// </summary>
        private static readonly AccountServerMessage _Instance = new AccountServerMessage();
        public static AccountServerMessage Instance { get { return _Instance; } }

        public class MessageType : CIE
        {
            /// <summary>
            /// The enum is explicitly int-based. Values 0 to 11 are contiguous, but
            /// InsertOldAccount is 666, so code that treats 11 as the highest value would miss it.
            /// </summary>
            public enum EMessageType:int
            {
                GetAccount = 0,
                GetAccountID = 1,
                GetAccountsForUser = 2,
                GetUsersForAccount = 3,
                PaymentSuccess = 4,
                SetUserVisibleOnAccount = 5,
                GetRiskExpireTime = 6,

                // for eScore removal (payman)
                GetAllAccountsForUser = 7,
                PaymentChargeback = 8,
                PaymentRemoveChargeback = 9,

                // for accman
                SetUserVisibleOnAccountType = 10,
                SetAccountBlacklisted = 11,

                InsertOldAccount = 666
            }

            public CEnumField<EMessageType> m_eMessageType;
        }
        public MessageType m_cMessageType;

        public class User : CIE
        {
            public CIntField m_iProductNr;
            /// <summary>
            /// A user is identified by the pair of product number and customer number.
            /// </summary>
            public CIntField m_iCustomerNr;

            public class AttemptLink:CIE
            {
                public CDateTimeField m_dtCreated;
                public CDateTimeField m_dtLastUsed;
                /// <summary>
                /// This element has a direct m_bUserVisible flag and also a nested UserVisible
                /// element with its own flag. They are separate fields, and nothing here keeps them
                /// equal.
                /// </summary>
                public CBoolField m_bUserVisible;

                public class UserVisible : CIE
                {
                    public CBoolField m_bUserVisible;
                }
                public UserVisible m_cUserVisible;
            }
            public AttemptLink m_cAttemptLink;

            public class SuccessLink:CIE
            {
                public CDateTimeField m_dtCreated;
                public CDateTimeField m_dtLastUsed;
            }
            public SuccessLink m_cSuccessLink;
        }
        public CIEArray<User> m_cUsers;


        public class Account:CIE
        {
            public CEnumField<EAccountType> m_eAccountType;
            public CBoolField m_bValid;

            public class AccountID:CIE
            {
                public CInt64Field m_i64AccountID;
                /// <summary>
                /// An account is addressed by a 64-bit id together with a 64-bit sub-account id.
                /// </summary>
                public CInt64Field m_i64SubAccountID;
            }
            public AccountID m_cAccountID;

            public class AttemptLink : CIE
            {
                public CDateTimeField m_dtCreated;
                public CDateTimeField m_dtLastUsed;
                /// <summary>
                /// This AttemptLink has only the direct visibility flag, unlike the nested
                /// UserVisible element of User.AttemptLink.
                /// </summary>
                public CBoolField m_bUserVisible;
            }
            public AttemptLink m_cAttemptLink;

            public class SuccessLink : CIE
            {
                public CDateTimeField m_dtCreated;
                public CDateTimeField m_dtLastUsed;
            }
            public SuccessLink m_cSuccessLink;

            public class WebMoney : CIE
            {
                public CInt64Field m_i64WMID;
                public CStringField m_sPurse;
            }
            public WebMoney m_cWebMoney;

            public class CreditCard : CIE
            {
                /// <summary>
                /// The bin appears both as a plain integer here and, in more detail, in the nested
                /// Bin element with country, scheme, risk flag and 3-D Secure flag.
                /// </summary>
                public CIntField m_iBin;
                public CStringField m_sHolder;
                /// <summary>
                /// The card number is a CEncryptedStringField, while the holder name is a plain
                /// CStringField.
                /// </summary>
                public CEncryptedStringField m_sNumber;
                public CDateField m_dExpireDate;
                public CEncryptedStringField m_sCvc_Obsolete;

                public class Bin:CIE
                {
                    public CIntField m_iCountry;
                    public CStringField m_sScheme;
                    public CBoolField m_bRisk;
                    public CBoolField m_bAllow3DSecure;
                }
                public Bin m_cBin;
            }
            public CreditCard m_cCreditCard;

            public class PayPal : CIE
            {
                public CStringField m_sPayerID;
                public CIntField m_iPayerStatus;
                public CIntField m_iCountry;
                public CStringField m_sEmail;
            }
            public PayPal m_cPayPal;

            public class PaymentRiskExpireTime:CIE
            {
                public CDateTimeField m_dtPaymentRiskExpireTime;
            }
            public PaymentRiskExpireTime m_cPaymentRiskExpireTime;

            public class PeyZo:CIE
            {
                public CIntField      m_iProductNr;
                public CIntField      m_iCustomerNr;
                /// <summary>
                /// PeyZo and Customer have the same three fields but are separate element types;
                /// DetailedCustomer adds m_sAccountDetails to the same three.
                /// </summary>
                public CEnumField<EPaymentMethod>  m_ePaymentMethod;
            }
            public PeyZo m_cPeyZo;

            public class WalletOne : CIE
            {
                public CInt64Field m_i64UserID;
            }
            public WalletOne m_cWalletOne;

            public class Customer : CIE
            {
                public CIntField      m_iProductNr;
                public CIntField      m_iCustomerNr;
                public CEnumField<EPaymentMethod>  m_ePaymentMethod;
            }
            public Customer m_cCustomer;

            public class CashuDirectPay : CIE
            {
                public CStringField m_sVoucher_Code;
            }
            public CashuDirectPay m_cCashuDirectPay;

            public class Ukash : CIE
            {
                /// <summary>
                /// Ukash and MCoinz share the voucher country, currency and decimal amount fields;
                /// Ukash adds a product code and MCoinz a pincode and serial number.
                /// </summary>
                public CIntField    m_iVoucher_Country;
                public CIntField    m_iVoucher_Currency;
                public CStringField m_sVoucher_ProductCode;
                public CDecimalField  m_dVoucher_Amount;
                public CStringField m_sVoucher_Code;
            }
            public Ukash m_cUkash;

            public class DetailedCustomer : CIE
            {
                public CIntField     m_iProductNr;
                public CIntField     m_iCustomerNr;
                public CEnumField<EPaymentMethod  > m_ePaymentMethod;
                public CStringField  m_sAccountDetails;
            }
            public DetailedCustomer m_cDetailedCustomer;

            public class Skrill : CIE
            {
                public CStringField  m_sCustomerID;
                public CIntField     m_iVerificationLevel;
                public CIntField     m_iCountry;
                public CStringField  m_sEmail;
            }
            public Skrill m_cSkrill;

            public class Iban:CIE
            {
                public CStringField m_sIban;
                public CStringField m_sBic;
                public CStringField m_sOwnerName;
            }
            public Iban m_cIban;

            public class PaySafeCardVoucher : CIE
            {
                public CStringField m_sSerialNumber;
                public CIntField m_iCurrency;
                public CDecimalField m_dAmount;
                public CStringField m_sCountryCode;
                public CStringField m_sCardType;
                /// <summary>
                /// The country is held twice, as the string m_sCountryCode and the integer
                /// m_iCountryCode.
                /// </summary>
                public CIntField m_iCountryCode;
            }
            public class PaySafeCard : CIE
            {
                /// <summary>
                /// These integer counts sit beside the m_cVouchers array, and nothing in this class
                /// ties m_iVouchers to the array length.
                /// </summary>
                public CIntField m_iVouchers;
                public CIntField m_iAmounts;
                public CIntField m_iCountries;
                public CIEArray<PaySafeCardVoucher> m_cVouchers;

                // for payment
                public CIntField m_iCurrencies;
            }
            public PaySafeCard m_cPaySafeCard;

            public class MoneyTransfer:CIE
            {
                public CIntField m_iProductNrReseller;
                public CIntField m_iCustomerNrReseller;
                /// <summary>
                /// MoneyTransfer and Voucher both identify a reseller by product number, customer
                /// number and user name; Voucher adds a voucher number.
                /// </summary>
                public CStringField m_sUserNameReseller;
            }
            public MoneyTransfer    m_cMoneyTransfer;

            public class Voucher : CIE
            {
                public CIntField m_iProductNrReseller;
                public CIntField m_iCustomerNrReseller;
                public CStringField m_sUserNameReseller;
                public CStringField m_sVoucherNumber;
            }
            public Voucher m_cVoucher;

            public class Topup : CIE
            {
                public CStringField m_sTopupNumber;
                /// <summary>
                /// Topup and SmsTopup have identical fields but are distinct types, so each needs
                /// its own element on an account.
                /// </summary>
                public CStringField m_sCustomerCLI;
            }
            public Topup m_cTopup;

            public class SmsTopup : CIE
            {
                public CStringField m_sTopupNumber;
                public CStringField m_sCustomerCLI;
            }
            public SmsTopup m_cSmsTopup;

            public class MCoinz : CIE
            {
                public CStringField m_sPincode;
                public CStringField m_sSerialNumber;
                public CIntField    m_iVoucher_Country;
                public CIntField    m_iVoucher_Currency;
                public CDecimalField  m_dVoucher_Amount;
            }
            public MCoinz m_cMCoinz;
        }
        public CIEArray<Account> m_cAccounts;

        public class UserVisible:CIE
        {
            public CBoolField m_bUserVisible;
            /// <summary>
            /// This top-level element pairs a visibility flag with an account type, unlike the
            /// per-link flags inside User and Account.
            /// </summary>
            public CEnumField<EAccountType> m_eAccountType;
        }
        public UserVisible m_cUserVisible;

        public class Result:CIE
        {
            /// <summary>
            /// Success is 0, the enum default, so an unset m_eResult reads as Success; NotFound is
            /// 1 and Error is 2.
            /// </summary>
            public enum EResult
            {
                Success = 0,
                NotFound = 1,
                Error = 2
            }
            public CEnumField<EResult> m_eResult;

            public class Description:CIE
            {
                public CStringField m_sDescription;
            }
            /// <summary>
            /// The description text is nested inside Result as its own element, so a result code
            /// can be sent with or without text.
            /// </summary>
            public Description m_cDescription;
        }
        public Result m_cResult;
    }
}
