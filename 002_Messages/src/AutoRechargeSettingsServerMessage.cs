/*
 * Defines the auto-recharge settings server message, in which MessageType selects an operation:
 * reading or setting settings, or one of several disable paths. The other elements carry the
 * enabled flag, trigger and credit amounts, account and user data, pending and disable references,
 * an enable option, a result with a description and a notification type. One static instance is
 * exposed through Instance, and each element is created inline so none starts as null.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class AutoRechargeSettingsServerMessage : CMessage
    {
        /// <summary>
        /// This is the one object returned by Instance; all of its users share it and see each
        /// other's field values.
        /// </summary>
        private static readonly AutoRechargeSettingsServerMessage _Instance = new AutoRechargeSettingsServerMessage();
        public static AutoRechargeSettingsServerMessage Instance { get { return _Instance; } }

        public MessageType                  m_cMessageType = new MessageType();
        public AutoRecharge                 m_cAutoRecharge = new AutoRecharge();
        public AutoRechargeSettings         m_cAutoRechargeSettings = new AutoRechargeSettings();
        public AccountInfo                  m_cAccountInfo = new AccountInfo();
        public UserInformation              m_cUserInformation = new UserInformation();
        public PendingInfo                  m_cPendingInfo = new PendingInfo();
        public DisableReference             m_cDisableReference = new DisableReference();
        public EnableOptions                m_cEnableOptions = new EnableOptions();
        public Result                       m_cResult = new Result();
        public NotificationType             m_cNotificationType = new NotificationType();

        public class MessageType : CIE
        {
            /// <summary>
            /// Numbers are fixed explicitly from 0 to 8, so the disable variants and the plain
            /// Disable keep their values whatever their order in the source.
            /// </summary>
            public enum EMessageType
            {
                GetSettings         = 0,
                SetSettings         = 1,
                DisableByUser       = 2,
                DisableByARS        = 3,
                DisableByAccountExpired = 4,
                ConvertOldAutoRecharge  = 5,
                DisableByPaymentService = 6,
                Disable                 = 7,
                DisableByPSP            = 8
            }
            public CEnumField<EMessageType>     m_eMessageType = new CEnumField<EMessageType>();
        }

        public class AutoRecharge : CIE
        {
            public CBoolField                   m_bEnabled = new CBoolField();
        }

        public class AutoRechargeSettings : CIE
        {
            /// <summary>
            /// Going by their names, both amounts are whole cents held in an int, so 25.00 is sent
            /// as 2500 and the largest value is 2147483647 cents.
            /// </summary>
            public CIntField                    m_iTriggerAmountInCents = new CIntField();
            public CIntField                    m_iCreditAmountInCents = new CIntField();
        }

        public class AccountInfo : CIE
        {
            /// <summary>
            /// The account type appears twice, as a plain int and as an Enums.EAccountType field;
            /// they are separate fields and nothing here keeps them in step.
            /// </summary>
            public CIntField                    m_iAccountType = new CIntField();
            public CInt64Field                  m_i64AccountID = new CInt64Field();
            public CInt64Field                  m_i64SubAccountID = new CInt64Field();
            public CEnumField<Enums.EAccountType> m_eAccountType = new CEnumField<Enums.EAccountType>();
            public CIntField                    m_iPaymentMethod = new CIntField();
        }

        public class UserInformation : CIE
        {
            public CIntField                    m_iProductNr = new CIntField();
            public CIntField                    m_iCustomerNr = new CIntField();
        }

        public class PendingInfo : CIE
        {
            public CInt64Field                  m_i64Reference = new CInt64Field();
        }

        public class DisableReference : CIE
        {
            public CInt64Field                  m_i64DisableReference = new CInt64Field();
        }

        public class EnableOptions : CIE
        {
            public CBoolField                  m_bWithPayment = new CBoolField();
        }

        public class Result : CIE
        {
            /// <summary>
            /// Success is 0 and the other outcomes are 1 to 5; the description text sits in its own
            /// nested element below.
            /// </summary>
            public enum EResult
            {
                Success                 = 0,
                NotFound                = 1,
                Error                   = 2,
                AccountInvalid          = 3,
                PaymentRequired         = 4,
                AlreadyEnabled          = 5,
            }
            public CEnumField<EResult>          m_eResult = new CEnumField<EResult>();

            /// <summary>
            /// Wrapped in its own CIE class with an explicit empty constructor, so the text is a
            /// distinct element inside Result.
            /// </summary>
            public class Description : CIE
            {
                public CStringField             m_sDescription = new CStringField();
                public Description() { }
            }
            public Description                  m_cDescription = new Description();
        }

        public class NotificationType : CIE
        {
            /// <summary>
            /// Each value is numbered explicitly from 0, so DoNotNotify is the zero value.
            /// </summary>
            public enum ENotificationType
            {
                /// Do not notify user because settings are unchanged
                DoNotNotify              = 0,
                /// ARS is enabled by reference with mode ARS_ENABLE_WITH_PAYMENT
                EnabledByPayment         = 1,
                /// ARS is enabled by reference with mode ARS_ENABLE_WITHOUT_PAYMENT
                EnabledWithoutPayment    = 2,
                /// ARS is disabled by failed payment on the account
                DisabledByFailedPayment  = 3,
                /// ARS is disabled by account expiry
                DisabledByAccountExpiry  = 4,
                /// ARS is disabled by the user
                DisabledByUser           = 5,
            }
            public CEnumField<ENotificationType> m_eNotificationType = new CEnumField<ENotificationType>();
        }
    }
}
