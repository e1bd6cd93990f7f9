/*
 * Defines a server message for setting account status and bans as a CMessage whose fields each
 * hold one CIE element, all created inline so none starts out null. MessageType selects the
 * operation and Result reports a success flag with description text. The remaining elements carry
 * the account status, a user name, product and customer numbers, a duration with its unit,
 * initials and a remark.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class AccountStatusServerMessage : CMessage
    {
        public MessageType      m_IEMessageType = new MessageType();
        public Result           m_IEResult = new Result();
        public AccountStatus    m_IEAccountStatus = new AccountStatus();
        public UserName         m_IEUserName = new UserName();
        public SelderoProductNumber m_IESelderoProductNumber = new SelderoProductNumber();
        public Duration         m_IEDuration = new Duration();
        public SelderoCustomerNumber m_IESelderoCustomerNumber = new SelderoCustomerNumber();
        public Initials         m_IEInitials = new Initials();
        public Remark           m_IERemark = new Remark();

        public class MessageType : CIE
        {
            /// <summary>
            /// Values are fixed explicitly, with mtUnknown as 0, so reordering the members does not
            /// change their numbers.
            /// </summary>
            public enum EMessageType
            {
                mtUnknown       =   0,
                mtSetAccountStatus  =   1,
                mtSetBan        =   2
            }
            public CEnumField<EMessageType>     m_eMessageType = new CEnumField<EMessageType>();
        }

        public class Result : CIE
        {
            public enum EResult
            {
                resUnknown      =   0,
                resSuccess      =   1,
                resServerError  =   2
            }
            /// <summary>
            /// The outcome is a plain bool plus free-form description text.
            /// </summary>
            public CBoolField    m_bSuccess = new CBoolField();
            public CStringField  m_sDescription = new CStringField();

        }

        public class AccountStatus : CIE
        {
            public enum EAccountStatus
            {
                /// <summary>
                /// asDisabled is the zero value of this enum.
                /// </summary>
                asDisabled      =   0,
                asEnabled       =   1
            }
            public CEnumField<EAccountStatus> m_eAccountStatus = new CEnumField<EAccountStatus>();
        }

        public class UserName : CIE
        {
            public CStringField m_sUserName = new CStringField();
        }

        public class SelderoProductNumber : CIE
        {
            public CIntField m_iSelderoProductNr = new CIntField();
        }

        public class Duration : CIE
        {
            /// <summary>
            /// eUnknown comes first and so has the value 0; the other units follow as 1 to 5.
            /// </summary>
            public enum EUnits
            {
                eUnknown,
                eMilliseconds,
                eSeconds,
                eMinutes,
                eHours,
                eDays
            }
            /// <summary>
            /// Unsigned, so the count cannot be negative; it has no scale by itself and is read
            /// together with m_eUnits, for example 30 with eMinutes.
            /// </summary>
            public CUIntField           m_uiDuration = new CUIntField();
            public CEnumField<EUnits>   m_eUnits = new CEnumField<EUnits>();
        }

        public class SelderoCustomerNumber : CIE
        {
            public CIntField m_iSelderoCustomerNumber = new CIntField();
        }

        public class Initials : CIE
        {
            public CStringField m_sInitials = new CStringField();
        }

        public class Remark : CIE
        {
            public CStringField m_sRemark = new CStringField();
        }
    }
}
