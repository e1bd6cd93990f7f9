using Cynotor.Ng;
using Cynotor.Ng.Messaging;
using System.Xml.Serialization;
using Cynotor.Ng.Database.Message.Private;

namespace Messages
{
    /// <summary>
    /// Returns response data for a payment: a payment method code, a 64-bit payment id, an external
    /// reference string, a database query result and a system type. Each is wrapped in its own IE,
    /// so any subset can be present.
    /// </summary>
    public class ResponseDataMessage : CMessage
    {
        public PaymentMethod m_cPaymentMethod;
        public class PaymentMethod : CIE
        {
            public CIntField m_iPaymentMethod;
        }
        public PaymentId m_cPaymentId;
        public class PaymentId : CIE
        {
            /// <summary>
            /// This is the same 64-bit id type that PaymentStepcontrolMessage uses for its payment
            /// id.
            /// </summary>
            public CInt64Field m_iPaymentId;
        }
        public ExternalRef m_cExternalRef;
        public class ExternalRef : CIE
        {
            public CStringField m_sExternalRef;
        }
        public DatatableResponse m_sDatatableResponse;
        public class DatatableResponse : CIE
        {
            public PrivateDatabaseMessage.QueryResult m_sDatatableResponse;
        }
        public SystemType m_cSystemType;
        public class SystemType : CIE
        {
            public CIntField m_iSystemType;
        }
    } // class ResponseDataMessage
} // namespace Messages
