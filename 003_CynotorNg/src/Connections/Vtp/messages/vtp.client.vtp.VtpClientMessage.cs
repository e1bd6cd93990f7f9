/*
 * Declares the layout of the client-to-Vtp control message. Its type enum covers identification,
 * session requests for UDP RTP, variable-payload RTP and VTP TCP, session end and refusal, echo,
 * WAN preference, shutdown and stop, and TCP connection results. Each nested CIE group holds the
 * fields one or more of these types carry, and the message exposes one member per group.
 */
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.Vtp.messages
{
    /*
     * begin VtpClientMessage
     *************************************/
    public class VtpClientMessage : CMessage
    {

        // begin MessageType
        public class MessageType : CIE
        {
            // begin enum MessageType
            public enum EMessageType
            {
                /// <summary>
                /// Values run from 1 to 14 with no gaps. New types must take fresh numbers so
                /// existing ones keep their meaning.
                /// </summary>
                ClientIdentification = 1,
                UdpRtpSessionRequest = 2,
                VtpTcpSessionRequest = 3,
                EndSession = 4,
                PasServerSessionRequest = 5,
                EchoDataRequest = 6,
                EchoDataResponse = 7,
                PreferredWanUpdate = 8,
                ShutdownRequest = 9,
                SessionRefused = 10,
                StopRequest = 11,
                VtpTcpConnectionEstablished = 12,
                VtpTcpConnectionFailed = 13,
                /// <summary>
                /// This is paired with RtpVarPayloadSessionInfo, which carries samplesPerFrame in
                /// place of RtpSessionInfo's frameSize and payloadSize.
                /// </summary>
                UdpRtpVarPayloadSessionRequest = 14
            };
            // end enum MessageType

            public CEnumField<EMessageType> m_eMessageType;
        };
        // end MessageType


        // begin ClientIdentification
        public class ClientIdentification : CIE
        {
            /// <summary>
            /// These are four lowercase fields, a smaller set than
            /// PasClientMessage.ClientIdentification.
            /// </summary>
            public CIntField majorVersion;
            public CIntField minorVersion;
            public CIntField build;
            public CStringField description;
        };
        // end ClientIdentification


        // begin SessionNumber
        public class  SessionNumber : CIE
        {
            public CIntField sessionNumber;
        };
        // end SessionNumber

        // begin RtpSessionInfo
        public class RtpSessionInfo : CIE
        {
            /// <summary>
            /// The payload type is a single byte, while frame size and payload size are integers.
            /// </summary>
            public CByteField payloadType;
            public CIntField frameSize;
            public CIntField payloadSize;
        }
        // end RtpSessionInfo

        // begin DestinationAddress
        public class DestinationAddress : CIE
        {
            /// <summary>
            /// The target of a session request is an address string plus an integer port.
            /// </summary>
            public CStringField address;
            public CIntField port;
        }
        // end DestinationAddress

        // begin EndSessionReason
        public class EndSessionReason : CIE
        {
            /// <summary>
            /// The end reason carries both a numeric code and a text.
            /// </summary>
            public CIntField reasonCode;
            public CStringField reason;
        }
        // end EndSessionReason

        // begin EchoData
        public class EchoData : CIE
        {
            /// <summary>
            /// The echo payload is raw binary. The same group is used for requests and responses.
            /// </summary>
            public CBinaryField payload;
        };
        // end EchoData

        // start PreferredWan
        public class PreferredWan : CIE
        {
            public CIntField preferredWan;
        };
        // end PreferredWan

        // begin RtpVarPayloadSessionInfo
        public class RtpVarPayloadSessionInfo : CIE
        {
            public CByteField payloadType;
            public CIntField samplesPerFrame;
        }
        // end RtpVarPayloadSessionInfo

        public MessageType ieMessageType;
        public ClientIdentification ieClientIdentification;
        public SessionNumber ieSessionNumber;
        public RtpSessionInfo ieRtpSessionInfo;
        public DestinationAddress ieDestinationAddress;
        public EndSessionReason ieEndSessionReason;
        public EchoData ieEchoData;
        public PreferredWan iePreferredWan;
        public RtpVarPayloadSessionInfo ieRtpVarPayloadSessionInfo;
    };
    /*
     * end VtpClientMessage
     *************************************/
}
