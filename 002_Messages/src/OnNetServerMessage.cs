/*
 * Declares an on-net server message whose type is either analyze or get destinations. Analyze data
 * names a call, SMS or click-to-call side with timestamp, transaction id, user, B-number and
 * product number; the source and destinations locate a user on a connection server instance and
 * session with a connection method, alongside client and VCCB versions, a product and a result of
 * success and description.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class OnNetServerMessage:CMessage
    {
        /// <summary>
        /// cmUnknown is 0, the default value of the enum.
        /// </summary>
        public enum EConnectionMethod
        {
            cmUnknown,

            cmUdp,

            cmTcp,

            cmSip,

            cmH323,

            cmVtp,

            cmSsl
        }
        public class MessageType:CIE
        {
            public enum EMessageType
            {
                /// <summary>
                /// Numbering starts at 1, so Analyze is 1 and GetDestinations 2; 0 is no named
                /// type.
                /// </summary>
                Analyze = 1,

                GetDestinations
            }

            public CEnumField<OnNetServerMessage.MessageType.EMessageType> eMessageType;
        }
        public class Result:CIE
        {
            public CBoolField Success;

            public CStringField Description;
        }
        public class AnalyzeData:CIE
        {
            public enum EType
            {
                /// <summary>
                /// Call is 1, Sms 2, Click2CallASide 3 and Click2CallBSide 4; 0 has no name.
                /// </summary>
                Call = 1,

                Sms,

                Click2CallASide,

                Click2CallBSide
            }

            public CDateTimeField tTimestamp;

            public CUIntField uiTransactionId;

            public CEnumField<OnNetServerMessage.AnalyzeData.EType> eType;

            public CStringField Username;

            public CStringField BNumber;

            /// <summary>
            /// This product number is a signed integer, while SelderoProduct.uiProduct is unsigned.
            /// </summary>
            public CIntField SelderoProductNumber;
        }
        public class CallInfo:CIE
        {
            public CStringField sBNumber;
        }
        public class Source:CIE
        {
            public CStringField sUsername;

            public CUIntField uiConnectionServerInstance;

            public CUIntField uiConnectionServerSessionId;

            public CEnumField<OnNetServerMessage.EConnectionMethod> eConnectionMethod;
        }
        /// <summary>
        /// Destination has the same fields as Source, and the message holds many destinations but a
        /// single source.
        /// </summary>
        public class Destination:CIE
        {
            public CStringField sUsername;

            public CUIntField uiConnectionServerInstance;

            public CUIntField uiConnectionServerSessionId;

            public CEnumField<OnNetServerMessage.EConnectionMethod> eConnectionMethod;
        }
        public class ClientVersion:CIE
        {
            public CUIntField uiMajor;

            public CUIntField uiMinor;

            public CUIntField uiBuild;
        }
        /// <summary>
        /// VCCBVersion has only major and minor, while ClientVersion adds a build number.
        /// </summary>
        public class VCCBVersion:CIE
        {
            public CUIntField uiMajor;

            public CUIntField uiMinor;
        }
        public class SelderoProduct:CIE
        {
            public CUIntField uiProduct;
        }

        public OnNetServerMessage.MessageType ieMessageType;

        public OnNetServerMessage.Result ieResult;

        public OnNetServerMessage.AnalyzeData ieAnalyzeData;

        public OnNetServerMessage.CallInfo ieCallInfo;

        public OnNetServerMessage.Source ieSource;

        public CIEArray<OnNetServerMessage.Destination> ieDestinations;

        public OnNetServerMessage.ClientVersion ieClientVersion;

        public OnNetServerMessage.VCCBVersion ieVCCBVersion;

        public OnNetServerMessage.SelderoProduct ieSelderoProduct;
    }
}
