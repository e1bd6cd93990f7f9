namespace Messages
{
    /// <summary>
    /// Description of a Cynotor .NET Core Messaging message.
    /// </summary>
    public class CStunServerMessage : Cynotor.Ng.Messaging.CMessage
    {
        /// <summary>
        /// IE holding the message type.
        /// </summary>
        public CStunServerMessage.MessageType cMessageType;

        /// <summary>
        /// IE holding the port number.
        /// </summary>
        public CStunServerMessage.PortNumber cPortNumber;

        /// <summary>
        /// IE holding Utc time.
        /// </summary>
        public CStunServerMessage.UtcTime cUtcTime;

        /// <summary>
        /// IE holding log information.
        /// </summary>
        public CStunServerMessage.LogMessage cLogMessage;

        /// <summary>
        /// IE holding Info.
        /// </summary>
        public CStunServerMessage.Info cInfo;

        /// <summary>
        /// IE holding Status.
        /// </summary>
        public CStunServerMessage.Status cStatus;

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public CStunServerMessage()
        {
        }

        /// <summary>
        /// This enumeration specifies defines the type of messages.
        /// </summary>
        public class MessageType : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// This enumeration specifies the types of messages.
            /// </summary>
            public enum EMessageType
            {
                /// <summary>
                /// Enumeration of a Status request.
                /// </summary>
                RequestStatus = 0,

                /// <summary>
                /// Enumeration of a Status response.
                /// </summary>
                RequestStatusRsp = 1,

                /// <summary>
                /// Enumeration of a Info request.
                /// </summary>
                RequestInfo = 2,

                /// <summary>
                /// Enumeration of a Info response.
                /// </summary>
                RequestInfoRsp = 3,

                /// <summary>
                /// Enumeration of a Log event.
                /// </summary>
                Log = 10,

                /// <summary>
                /// Enumeration of a Set Utc request.
                /// </summary>
                SetUtcTime = 23
            }

            /// <summary>
            /// Message type.
            /// </summary>
            public Cynotor.Ng.Messaging.CEnumField<EMessageType> m_eMessageType;
        }

        /// <summary>
        /// This enumeration specifies the port name.
        /// </summary>
        public class PortNumber : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// This enumeration specifies the port names.
            /// </summary>
            public enum EPortType
            {
                /// <summary>
                /// Enumeration of Gbe 0.
                /// </summary>
                PORT_GBE0 = 0,

                /// <summary>
                /// Enumeration of Gbe 1.
                /// </summary>
                PORT_GBE1 = 1,

                /// <summary>
                /// Enumeration of Gbe 2.
                /// </summary>
                PORT_GBE2 = 2,

                /// <summary>
                /// Enumeration of Gbe 3.
                /// </summary>
                PORT_GBE3 = 3,

                /// <summary>
                /// Enumeration of Gbe.
                /// </summary>
                PORT_GBE = 4,

                /// <summary>
                /// Enumeration of Sfp.
                /// </summary>
                PORT_SFP = 5,

                /// <summary>
                /// Enumeration of Intern 0.
                /// </summary>
                PORT_INTERN_0 = 6,

                /// <summary>
                /// Enumeration of Intern 1.
                /// </summary>
                PORT_INTERN_1 = 7
            }

            /// <summary>
            /// Port type.
            /// </summary>
            public Cynotor.Ng.Messaging.CEnumField<EPortType> m_ePort;
        }

        /// <summary>
        /// UTC time.
        /// </summary>
        public class UtcTime : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// UTC time.
            /// </summary>
            public Cynotor.Ng.Messaging.CDateTimeField m_dtUtcTime;
        }

        /// <summary>
        /// Log message.
        /// </summary>
        public class LogMessage : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Log enumeration.
            /// </summary>
            public enum ELogPriority
            {
                /// <summary>
                /// Error log priority.
                /// </summary>
                Error = 0,

                /// <summary>
                /// Warning log priority.
                /// </summary>
                Warning = 1,

                /// <summary>
                /// Info log priority.
                /// </summary>
                Info = 2
            }

            /// <summary>
            /// Log string.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField m_sLogString;

            /// <summary>
            /// Log priority.
            /// </summary>
            public Cynotor.Ng.Messaging.CEnumField<ELogPriority> m_eLogPriority;

            /// <summary>
            /// Log identifier.
            /// </summary>
            public Cynotor.Ng.Messaging.CIntField m_iLogIdentifier;
        }

        /// <summary>
        /// Info.
        /// </summary>
        public class Info : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Stun Server version.
            /// </summary>
            public Cynotor.Ng.Messaging.CIntField m_iStunServerVersion;

            /// <summary>
            /// Stun Server release.
            /// </summary>
            public Cynotor.Ng.Messaging.CIntField m_iStunServerRelease;

            /// <summary>
            /// Host name.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField m_sHostName;
        }

        /// <summary>
        /// Status.
        /// </summary>
        public class Status : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Total packets.
            /// </summary>
            public Cynotor.Ng.Messaging.CUInt64Field m_xTotal;

            /// <summary>
            /// Packets with no layer 2.
            /// </summary>
            public Cynotor.Ng.Messaging.CUInt64Field m_xDropLayer2;

            /// <summary>
            /// Packets with no layer 3.
            /// </summary>
            public Cynotor.Ng.Messaging.CUInt64Field m_xDropLayer3;

            /// <summary>
            /// Packets with no layer 4.
            /// </summary>
            public Cynotor.Ng.Messaging.CUInt64Field m_xDropLayer4;

            /// <summary>
            /// Packets sent to Sirius uplink port.
            /// </summary>
            public Cynotor.Ng.Messaging.CUInt64Field m_xSirius;

            /// <summary>
            /// Packets dropped to Sirius uplink port.
            /// </summary>
            public Cynotor.Ng.Messaging.CUInt64Field m_xDropSirius;

            /// <summary>
            /// Packets dropped by rate limiter (Rx).
            /// </summary>
            public Cynotor.Ng.Messaging.CUInt64Field m_xDropRateLimiterRx;

            /// <summary>
            /// Packets dropped by rate limiter (Tx).
            /// </summary>
            public Cynotor.Ng.Messaging.CUInt64Field m_xDropRateLimiterTx;

            /// <summary>
            /// Received stun requests.
            /// </summary>
            public Cynotor.Ng.Messaging.CUInt64Field m_xStunRx;

            /// <summary>
            /// Transmitted stun responses.
            /// </summary>
            public Cynotor.Ng.Messaging.CUInt64Field m_xStunTx;

            /// <summary>
            /// Incorrect stun binding in packet.
            /// </summary>
            public Cynotor.Ng.Messaging.CUInt64Field m_xStunDropBinding;

            /// <summary>
            /// Incorrect stun type in packet.
            /// </summary>
            public Cynotor.Ng.Messaging.CUInt64Field m_xStunDropType;

            /// <summary>
            /// Errors during decode of stun packet.
            /// </summary>
            public Cynotor.Ng.Messaging.CUInt64Field m_xStunDropDecode;

            /// <summary>
            /// Rate limiter entries.
            /// </summary>
            public Cynotor.Ng.Messaging.CIntField m_iRateLimterEntries;
        }
    }
}
