/*
 * Defines a message for two aggregate lookups. The type element picks one of two query kinds, and
 * a result element reports success with a description. For each kind, a nested element holds a
 * Parameters block of integer-coded attributes (countries, product, customer age, wholesale, ASN)
 * and a Values block of integer totals for OK and Cb payments and users. The V2 kind also carries
 * amounts and unique users.
 */
namespace Messages
{
    using Cynotor.Ng.Messaging;


    public class CacheMatchingMessage : CMessage
    {
        public class MessageType : CIE
        {
            public enum EMessageType
            {
                /// <summary>
                /// Members are implicit, so GetTrendwatcherCallV4 is 0 and
                /// GetTrendwatcherMultiComboV2 is 1. Each matches by name the element with the same
                /// stem below.
                /// </summary>
                GetTrendwatcherCallV4,
                GetTrendwatcherMultiComboV2
            }

            public CEnumField<EMessageType> eType = new CEnumField<EMessageType>();
        }

        public class Result : CIE
        {
            public CBoolField bSuccess = new CBoolField();
            public CStringField sDescription = new CStringField();
        }

        public class TrendwatcherCallV4 : CIE
        {
            public class Parameters : CIE
            {
                public CIntField iIpCountry = new CIntField();
                public CIntField iVerifyCountry = new CIntField();
                public CIntField iPaymentCountry = new CIntField();
                /// <summary>
                /// Countries, call type, wholesale and output device are all plain int fields with
                /// no encoding set here, so both sides must use the same codes.
                /// </summary>
                public CIntField iIsWholesale = new CIntField();
                public CIntField iProductNr = new CIntField();
                public CIntField iCustomerAge = new CIntField();
                public CIntField iCallType = new CIntField();
                public CIntField iFirstCalledIpASN = new CIntField();
                public CIntField iFirstCalledIpCountry = new CIntField();
                public CIntField iFirstCalledCountry = new CIntField();
                public CIntField iFirstCalledOutputDevice = new CIntField();
            }
            public class Values : CIE
            {
                public CIntField iCbProm = new CIntField();
                public CIntField iOkPayments = new CIntField();
                public CIntField iCbPayments = new CIntField();
                public CIntField iOkUsers = new CIntField();
                public CIntField iCbUsers = new CIntField();
            }
            public Parameters ieParameters = new Parameters();
            public Values ieValues = new Values();
        }
        public class TrendwatcherMultiComboV2 : CIE
        {
            public class Parameters : CIE
            {
                /// <summary>
                /// This block orders and names its fields differently from
                /// TrendwatcherCallV4.Parameters (iWholesale against iIsWholesale, product first),
                /// so code that fills both must map each field by name, not by position.
                /// </summary>
                public CIntField iProductNr = new CIntField();
                public CIntField iWholesale = new CIntField();
                
                public CIntField iCustomerAge = new CIntField();

                public CIntField iIpCountry = new CIntField();
                public CIntField iVerifyCountry = new CIntField();
                public CIntField iPaymentCountry = new CIntField();
                public CIntField iAccountType = new CIntField();
                public CIntField iPaymentASN = new CIntField();
            }
            public class Values : CIE
            {
                public CIntField iCbProm = new CIntField();

                public CIntField iOkAmount = new CIntField();
                public CIntField iCbAmount = new CIntField();

                public CIntField iOkPayments = new CIntField();
                public CIntField iCbPayments = new CIntField();

                public CIntField iOkUsers = new CIntField();
                public CIntField iCbUsers = new CIntField();

                /// <summary>
                /// Only this V2 block carries a unique-user count and the OK and Cb amounts.
                /// </summary>
                public CIntField iUniqueUsers = new CIntField();
            }
            public Parameters ieParameters = new Parameters();
            public Values ieValues = new Values();
        }
        
        public MessageType ieMessageType = new MessageType();
        public Result ieResult = new Result();
        public TrendwatcherCallV4 ieTrendwatcherCallV4 = new TrendwatcherCallV4();
        public TrendwatcherMultiComboV2 ieTrendwatcherMultiComboV2 = new TrendwatcherMultiComboV2();
    }
}
