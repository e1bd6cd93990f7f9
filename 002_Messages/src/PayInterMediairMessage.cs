/*
 * Defines the payment intermediary message as a set of CIE sections, each holding typed fields.
 * One message can carry a header, a message type that selects the operation, a result, merchant
 * data, session info, and repeated transaction, customer and product entries. The enums give each
 * member an XmlEnum name, so the value is written as a numeric string rather than the member name.
 */
using Cynotor.Ng;
using Cynotor.Ng.Messaging;
using System.Xml.Serialization;

namespace Messages
{
    public class PayInterMediairMessage : CMessage
    {
        /// <summary>
        /// Serialized as "0" for no error and "1" for a system error.
        /// </summary>
        public enum EError {
            [XmlEnum(Name = "0")]eNoError,
            [XmlEnum(Name = "1")]eSystemError,
        };
        /// <summary>
        /// Codes are grouped in ranges: 0 to 3 for merchant actions, 11 to 15 for products and 21
        /// to 24 for customers. Within a group the order differs: ProductRead is 14, after Delete,
        /// but CustomerRead is 22, right after Create.
        /// </summary>
        public enum EMessageType {
            [XmlEnum(Name = "0")]Unknown,
            [XmlEnum(Name = "1")]LoginMerchant,
            [XmlEnum(Name = "2")]RegisterMerchant,
            [XmlEnum(Name = "3")]RegisterMerchantCustomer,

            /// <summary>
            /// Setting "= 11" keeps the integer value equal to the XmlEnum name. Without it
            /// ProductCreate would be 4 but still serialize as "11". With it, ProductUpdate follows
            /// as 12 and serializes as "12".
            /// </summary>
            [XmlEnum(Name = "11")]ProductCreate = 11,
            [XmlEnum(Name = "12")]ProductUpdate,
            [XmlEnum(Name = "13")]ProductDelete,
            [XmlEnum(Name = "14")]ProductRead,
            [XmlEnum(Name = "15")]ProductValidate,

            [XmlEnum(Name = "21")]CustomerCreate = 21,
            [XmlEnum(Name = "22")]CustomerRead,
            [XmlEnum(Name = "23")]CustomerUpdate,
            [XmlEnum(Name = "24")]CustomerDelete,
        };
        /// <summary>
        /// Holds two 64-bit hash values, the IP address the message was received on, and the
        /// receive time as a tick count.
        /// </summary>
        public IEHeader ieHeader;
        public class IEHeader : CIE
        {
            public CInt64Field Hash1;
            public CInt64Field Hash2;
            public CIpAddressField ReceivedOnIp;
            public CInt64Field ReceiveTimestampTicks;
        };

        /// <summary>
        /// The field for the IESessionInfo class declared just below sits at the end of the
        /// message.
        /// </summary>
        public IEMessageType ieMessageType;
        public class IESessionInfo : CIE
        {
            public CStringField ComputerName;
            public CStringField Instance;
            public CStringField ApplicationName;
        };
        public class IEMessageType : CIE
        {
            public CEnumField<EMessageType> eMessageType;
        };
        public IEResult ieResult;
        public class IEResult : CIE
        {
            public CBoolField Success;
            public CStringField Description;
            public CEnumField<EError> Error;
        };
        public IEMerchantInfo ieMerchant;
        public class IEMerchantInfo : CIE
        {
            public CIntField MerchantId;
            public CStringField UserName;
            public CStringField Password;
            public CStringField Name;
            public CStringField Email;
            public CStringField Street;
            public CStringField HouseNr;
            public CStringField City;
            public CIntField Country;
            public CIntField Currency;
            /// <summary>
            /// The logo is a nested IE holding the raw image bytes, not a plain field.
            /// </summary>
            public IELogo Logo;
        };

        public class IELogo : CIE
        {
            public CBinaryField Image;
        }
        /// <summary>
        /// CIEArray lets a single message carry several transactions, customers or products.
        /// </summary>
        public CIEArray<IETransaction> ieTransactions;
        public class IETransaction : CIE
        {
            public CInt64Field TransactionId;
            public CIntField MerchantId;
            public CIntField CustomerId;
            public CIntField ProductId;
            public CIntField Status;
            public CIntField PaymentMethod;
            public CIntField Currency;

            /// <summary>
            /// The amount is decimal and the currency an integer code, the same pair IEProduct
            /// uses.
            /// </summary>
            public CDecimalField Amount;
            public CStringField Description;
        };
        public CIEArray<IECustomerInfo> ieCustomers;
        public class IECustomerInfo : CIE
        {
            public CIntField CustomerId;
            public CStringField FirstName;
            public CStringField LastName;
            public CStringField Email;
            public CStringField Street;
            public CStringField HouseNr;
            public CStringField City;
            public CIntField Country;
        };
        public CIEArray<IEProduct> ieProducts;
        public class IEProduct : CIE
        {
            public CIntField ProductId;
            public CIntField Currency;
            public CDecimalField Amount;
            public CStringField Description;
            public CIntField Active;
            public CIntField VatType;
        };
        public IESessionInfo ieSessionInfo;
    }
} // namespace Messages
