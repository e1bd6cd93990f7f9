/*
 * Defines the portal wire message as a set of optional information elements (message type, V2
 * message type, version, process info, state, request id, end-point payload, reason, an
 * extra-response marker and instance specifier). Two static instances serve as shared buffers:
 * Portal decodes every received buffer into RxMsg and reads its fields afterwards, checking
 * MessageTypeV2 before MessageType.
 */
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.PortalV2.Private
{
    public class PortalMessage : CMessage
    {
        public PortalMessage()
        {
        }

        /// <summary>
        /// One instance is shared by every portal; each decode overwrites it, so its contents
        /// belong only to the message most recently decoded.
        /// </summary>
        public static PortalMessage RxMsg
        {
            get { return _rx; }
        }

        public static PortalMessage TxMsg
        {
            get { return _tx; }
        }

        private static readonly PortalMessage _rx = new PortalMessage();
        private static readonly PortalMessage _tx = new PortalMessage();

        /// <summary>
        /// Older message types, checked by Portal only when no V2 type matched.
        /// </summary>
        public enum EMessageType : int
        {
            mtIdentification = 1,
            mtStateChange = 2,
            mtNotificationForServer = 3,
            mtMessageFromClient = 4,
            mtSessionFailedAtServer = 5,
            mtMessageFromServer = 6,
            mtObsolete = 7,
            mtNotificationForClient = 8,
            mtSessionFailedAtClient = 9,
        }

        public class MessageType : CIE
        {
            public CEnumField<EMessageType> m_eMessageType;

            public MessageType()
            {
            }
        }

        /// <summary>
        /// The numbers overlap with EMessageType but mean different things (3 is StartSession here
        /// and NotificationForServer there), so which element is present decides the meaning.
        /// </summary>
        public enum EMessageTypeV2 : int
        {
            mtIdentification = 1,
            mtStateChange = 2,
            mtStartSession = 3,
            mtStopSession = 4,
            mtFailSession = 5,
            mtSessionMessage = 6,
        }

        public class MessageTypeV2 : CIE
        {
            public CEnumField<EMessageTypeV2> m_eMessageType;

            public MessageTypeV2()
            {
            }
        }

        public enum ELanguage : int
        {
            lCPlusPlus = 1,
            lCSharp = 2,
        }

        public class PortalVersion : CIE
        {
            public CIntField m_iVersion;
            public CEnumField<ELanguage> m_eLanguage;

            public PortalVersion()
            {
            }
        }

        public class ProcessInfo : CIE
        {
            public CStringField m_sName;
            public CIntField m_iInstanceNumber;
            public CIntField m_iDistributionNumber;
            public CStringField m_sVersion;
            /// <summary>
            /// Portal stores this value and expects distributions numbered 0 up to it minus one
            /// before reporting the remote side up.
            /// </summary>
            public CIntField m_iDistributionSize;
            public CStringField m_sInstanceString;
            public CStringField m_sComputerName;
            public CIntField m_iPriority;

            public ProcessInfo()
            {
            }
        }

        /// <summary>
        /// Separate from the portal's own EState; Portal compares it with stDown to decide whether
        /// a failed session should be retried.
        /// </summary>
        public enum EState : int
        {
            stUp = 1,
            stDown = 2,
            stRequestDown = 3,
            stAckDown = 4,
        }

        public class State : CIE
        {
            public CEnumField<EState> m_eState;

            public State()
            {
            }
        }

        public enum EReserved : int
        {
            eReservedValue = 1,
        }

        public class Query : CIE
        {
            public CEnumField<EReserved> m_eReserved;
            /// <summary>
            /// Read by Portal as the session id that GetSession looks up.
            /// </summary>
            public CUInt64Field m_uiId;
            public CBoolField m_bIdCreatedBySender;

            public Query()
            {
            }
        }

        public class EndPointMsg : CIE
        {
            public CBinaryField m_cMessage;
            public CEnumField<MessageTypeEnum> m_eType;

            public EndPointMsg()
            {
            }
        }

        public class Reason : CIE
        {
            /// <summary>
            /// Passed to the session owner's ISessionFailed when a session failure is reported.
            /// </summary>
            public CStringField m_sReason;

            public Reason()
            {
            }
        }

        public class NotTheLastResponse : CIE
        {

            public NotTheLastResponse()
            {
            }
        }

        public class InstanceSpecifier : CIE
        {
            public CStringField m_sValue;

            public InstanceSpecifier()
            {
            }
        }

        public MessageType m_cMessageType;
        public MessageTypeV2 m_cMessageTypeV2;
        public PortalVersion m_cPortalVersion;
        public ProcessInfo m_cProcessInfo;
        public State m_cState;
        public Query m_cRequest;
        public EndPointMsg m_cEndPointMsg;
        public Reason m_cReason;
        public NotTheLastResponse m_cNotTheLastResponse;
        public InstanceSpecifier m_cInstanceSpecifier;
    }
}
