using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Portal.Private
{
    /// <summary>
    /// The portal proprietary messages.
    /// These are send internally, they form the basis for the portal capability to send and receive messages.
    /// After the portal connection has given away it's TCP connection, they are not used anymore.
    /// </summary>
    public class PortalMessage : CMessage
    {
        public PortalMessage()
        {
            // The encode buffer is not shared, probably because ServerInstance reuses one instance
            // for every control message it sends.
            DisableSharedEncodeBuffer = true;
        }
        #region Messages

        /// <summary>
        /// These values identify message types between processes. Existing numbers must not be
        /// renumbered.
        /// </summary>
        public enum EMessageType
        {
            mtIdentification = 1,
            mtStateChange = 2,
            mtNotificationForServer = 3,
            mtClientMessage = 4,
            mtServerFailed = 5,
            mtServerMessage = 6,
            mtStopSession = 7,
            mtNotificationForClient = 8
        }

        public class MessageType : CIE
        {
            public CEnumField<EMessageType> eMesType;
        }

        public class PortalVersion : CIE
        {
            public CIntField iVersion;
        }

        public enum EReserved
        {
            reservedValue = 1
        }

        /// <summary>
        /// For identification of messages that should get an answer witht the same id
        /// </summary>
        public class Query : CIE
        {
            public CEnumField<EReserved> eReserved;
            public CInt64Field i64QueryId;
        }

        public class ProcessInfo : CIE
        {
            public CStringField sName;
            public CIntField iInstanceNumber;
            public CIntField iDistribution;
            public CStringField sVersion;
            public CIntField iDistributionSize;
            public CStringField sInstanceString;
            public CStringField sComputerName;
        }

        /// <summary>
        /// mtRequestDown asks the client to stop. The client replies with mtAckDown, and that reply
        /// triggers ConnectionDownAck.
        /// </summary>
        public enum EState
        {
            mtUp = 1,
            mtDown = 2,
            mtRequestDown = 3,
            mtAckDown = 4
        }

        public class State : CIE
        {
            public CEnumField<EState> eState;
        }

        public class Reason : CIE
        {
            public CStringField sReason;
        }

        public class EndPointMsg : CIE
        {
            public CBinaryField binMessage;
        }

        /// <summary>
        /// This is an empty element. Only its presence carries meaning.
        /// </summary>
        public class NotTheLastResponse : CIE
        { }

        #endregion

        public MessageType CMessageType;
        public PortalVersion iePortalVersion;
        public ProcessInfo CProcessInfo;
        public State CState;
        public Query CQuery;
        public EndPointMsg CEndPointMsg;
        public Reason CReason;
        public NotTheLastResponse CNotTheLastResponse;
    }
}
