/*
 * Declares the per-session message: a type (data, data acknowledgement, stop, or encryption
 * required), a binary data group and an acknowledgement size group. The members are declared
 * before the nested types they use, which C# allows.
 */
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.Vtp.messages
{
    /*
     * begin VtpSessionMessage
     *************************************/
    public class VtpSessionMessage : CMessage
    {
        public MessageType ieMessageType;
        public EndPointData ieEndPointData;
        public EndPointAckSize ieEndPointAckSize;
        // begin MessageType
        public class MessageType : CIE
        {
            // begin enum MessageType
            public enum EMessageType
            {
                EndPointData = 1,
                EndPointDataAck = 2,
                StopRequest = 3,
                /// <summary>
                /// The trailing comma after the last member is allowed and adds no value.
                /// </summary>
                EndPointDataEncryptionRequired = 4,
            };
            // end enum MessageType

            public CEnumField<EMessageType> m_eMessageType;
        };
        // end MessageType


        // begin EndPointData
        public class EndPointData : CIE
        {
            public CBinaryField binData;
        }
        // end EndPointData

        // begin EndPointAckSize
        public class EndPointAckSize : CIE
        {
            /// <summary>
            /// An integer size travels with an EndPointDataAck.
            /// </summary>
            public CIntField size;
        }
        // end EndPointAckSize
    };
    /*
     * end VtpSessionMessage
     *************************************/
}
