using System;
using Cynotor.Ng;
using Cynotor.Ng.Messaging;
using System.Xml.Serialization;

namespace Messages
{
    /// <summary>
    /// Describes purchase view requests and their responses. The message type chooses between
    /// listing all purchases and fetching info on successful payment methods. Request sections give
    /// the product and customer numbers, paging, a year and month, and an account type filter. A
    /// response carries either a page of purchase rows with the highest page number, or an array of
    /// payment method entries.
    /// </summary>
    public class PurchaseViewMessage : CMessage
    {
        public MessageType ieMessageType;
        public class MessageType : CIE
        {
            public enum EMessageType {
                /// <summary>
                /// The explicit values keep the integer and the XmlEnum name equal, at 0 and 1.
                /// </summary>
                [XmlEnum(Name = "0")]eGetAllPurchases = 0,
                [XmlEnum(Name = "1")]eGetSuccessfulPaymentMethodInfo = 1
            }
            public CEnumField<EMessageType> eMessageType;
        }
        public SelderoInfo CSelderoInfo;
        public class SelderoInfo : CIE
        {
            public CIntField SelderoProductNr;
            public CIntField SelderoCustomerNr;
        }
        public PageDetails CPageDetails;
        public class PageDetails : CIE
        {
            /// <summary>
            /// Page size and page number are unsigned, so they cannot be negative.
            /// </summary>
            public CUIntField PageSize;
            public CUIntField PageNr;
        }
        public MonthRequestDetails CMonthRequestDetails;
        public class MonthRequestDetails : CIE
        {
            public CIntField Year;
            public CIntField Month;
        }
        public FilterType CFilterType;
        public class FilterType : CIE
        {
            public CIntField AccountType;
        }
        /// <summary>
        /// The field's type, PurchaseViewInfo, is declared after PurchaseViewData. C# allows this
        /// order.
        /// </summary>
        public PurchaseViewInfo CPurchaseViewInfo;
        public class PurchaseViewData : CIE
        {
            public CDateTimeField BookTime;
            public CDateTimeField PurchaseTime;
            public CIntField Type;
            public CIntField SubAccountType;
            public CStringField Description;
            /// <summary>
            /// These amounts are 64-bit integers, unlike the decimal Amount in
            /// PayInterMediairMessage.
            /// </summary>
            public CInt64Field ExclAmount;
            public CInt64Field InclAmount;
            public CInt64Field VatCost;
            public CInt64Field TransCost;
            public CIntField CompanyId;
            public CIntField ContractId;
            public CIntField Status;
            public CStringField OrderCode;
        }
        public class PurchaseViewInfo : CIE
        {
            /// <summary>
            /// MaxPageNr goes with the rows of the returned page, so a caller can tell how many
            /// pages exist.
            /// </summary>
            public CIntField MaxPageNr;
            public CIEArray<PurchaseViewData> arrPurchaseViewData;
        }
        /// <summary>
        /// This is a top-level array, the response part for eGetSuccessfulPaymentMethodInfo.
        /// </summary>
        public CIEArray<SuccesfulPaymentMethodInfo> arrSuccesfulPaymentMethodInfo;
        public class SuccesfulPaymentMethodInfo : CIE
        {
            public CIntField AccountType;
            public CIntField SubAccountType;
            public CDateTimeField LastSuccessfulPayment;
        }
    } // class PurchaseViewMessage
} // namespace Messages
