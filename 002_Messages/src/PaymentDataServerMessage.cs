using Cynotor.Ng;
using Cynotor.Ng.Messaging;
using System.Xml.Serialization;

namespace Messages
{
    public class PaymentDataServerMessage : CMessage
    {
        /// <summary>
        /// Owns the "success", "description" and "error" fields for a payment data server message.
        /// Success and Failed fill those three fields together, and EErrorToString turns the error
        /// code into text. The message type has values named after the ResponseData, PaymentInfo,
        /// Stepcontrol and PurchaseView message classes. The payload holds the body as raw bytes.
        /// </summary>
        public enum EError {
            [XmlEnum(Name = "0")]eNoError,
            [XmlEnum(Name = "1")]eSystemError,
        };
        public Result ieResult;
        public class Result : CIE
        {
            /// <summary>
            /// Result
            /// </summary>
            public CBoolField bSuccess;
            /// <summary>
            /// Result description
            /// </summary>
            public CStringField sDescription;
            /// <summary>
            /// Result error
            /// </summary>
            public CEnumField<EError> eError;
        }
        /// <summary>
        /// Sets Present so the result section is included, then records success with an empty
        /// description and eNoError.
        /// </summary>
        public void Success()
        {
            this.ieResult.Present = true;
            this.ieResult.bSuccess = true;
            this.ieResult.sDescription = "";
            this.ieResult.eError = EError.eNoError;
        }
        /// <summary>
        /// Each failure is recorded as eSystemError, whatever the cause. Only the description
        /// passed in varies.
        /// </summary>
        public void Failed( string description )
        {
            this.ieResult.Present = true;
            this.ieResult.bSuccess = false;
            this.ieResult.sDescription = description;
            this.ieResult.eError = EError.eSystemError;
        }

        /// <summary>
        /// eNoError maps to "" and eSystemError to "System Error".
        /// </summary>
        public static string EErrorToString(EError eResult)
        {
            switch (eResult)
            {
                case EError.eNoError:
                    return "";
                case EError.eSystemError:
                    return "System Error";
                // This branch is reached only for a value outside the enum, for example (EError)5,
                // which yields "Not Set".
                default:
                    return "Not Set";
            }
        }
        public MessageType ieMessageType;
        public class MessageType : CIE
        {
            public enum EMessageType {
                [XmlEnum(Name = "0")]eResponseDataMessage,
                [XmlEnum(Name = "1")]ePaymentInfoDataMessage,
                [XmlEnum(Name = "2")]eStepControlMessage,
                [XmlEnum(Name = "3")]ePurchaseViewMessage
            };
            public CEnumField<EMessageType> eMessageType;
        }
        public PayLoad iePayLoad;
        public class PayLoad : CIE
        {
            /// <summary>
            /// The payload is opaque bytes in field m. Nothing here says how they are encoded.
            /// </summary>
            public CBinaryField m;
        }
    } // class PaymentDataServerMessage
} // namespace Messages
