using Cynotor.Ng;
using Cynotor.Ng.Messaging;
using System.Xml.Serialization;
using Cynotor.Ng.Database.Message.Private;

namespace Messages
{
    /// <summary>
    /// Holds a 64-bit payment id and a database query result for the step control exchange. Each is
    /// wrapped in its own IE.
    /// </summary>
    public class PaymentStepcontrolMessage : CMessage
    {
        public PaymentId m_cPaymentId;
        public class PaymentId : CIE
        {
            public CInt64Field m_iPaymentId;
        }
        public DatatableResponse m_sDatatableResponse;
        public class DatatableResponse : CIE
        {
            public PrivateDatabaseMessage.QueryResult m_sDatatableResponse;
        }
    } // class PaymentStepcontrolMessage
} // namespace Messages
