using Cynotor.Ng;
using Cynotor.Ng.Messaging;
using System.Xml.Serialization;
using Cynotor.Ng.Database.Message.Private;

namespace Messages
{
    /// <summary>
    /// Holds a payment info request or response. It has a database query result plus parameters:
    /// customer number, product number, two limiting flags and a system type. Each is wrapped in
    /// its own IE, so each section can be marked present on its own.
    /// </summary>
    public class PaymentInfoMessage : CMessage
    {
        public DatatableResponse m_sDatatableResponse;
        public class DatatableResponse : CIE
        {
            /// <summary>
            /// The result uses the QueryResult type from the private database message namespace.
            /// </summary>
            public PrivateDatabaseMessage.QueryResult m_sDatatableResponse;
        }
        public CustomerNr m_cCustomerNr;
        public class CustomerNr : CIE
        {
            public CIntField m_iCustomerNr;
        }
        public ProductNr m_cProductNr;
        public class ProductNr : CIE
        {
            public CIntField m_iProductNr;
        }
        /// <summary>
        /// These flags limit the history to two years and the result to 100 rows.
        /// </summary>
        public TwoYearPaymentHistoryOnly m_cTwoYearPaymentHistoryOnly;
        public class TwoYearPaymentHistoryOnly : CIE
        {
            public CBoolField m_bTwoYearPaymentHistoryOnly;
        }
        public Max100Rows m_cMax100Rows;
        public class Max100Rows : CIE
        {
            public CBoolField m_bMax100Rows;
        }
        public SystemType m_cSystemType;
        public class SystemType : CIE
        {
            public CIntField m_iSystemType;
        }
    } // class PaymentInfoMessage
} // namespace Messages
