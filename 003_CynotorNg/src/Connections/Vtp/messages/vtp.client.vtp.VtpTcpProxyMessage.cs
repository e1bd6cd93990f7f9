/*
 * Declares the layout of the TCP proxy message. Commands ask for a connection to be created,
 * closed or written to. Notifications report received data, connect results, closing and completed
 * writes. The groups carry the connection target, a data buffer, a write identifier and an error
 * code.
 */
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.Vtp.messages
{
    /*
     * begin VtpTcpProxyMessage
     *************************************/
    public class VtpTcpProxyMessage : CMessage
    {
        // begin MessageType
        public class MessageType : CIE
        {
            // begin enum MessageType
            public enum EMessageType
            {
                // commands
                CmdCreateConnection = 1,
                /// <summary>
                /// Commands use 1 to 3 and notifications start at 10, so the two ranges stay apart.
                /// </summary>
                CmdCloseConnection = 2,
                CmdWriteData = 3,
                // notifications
                NotifyReceivedData = 10,
                NotifyConnected = 11,
                NotifyConnectError = 12,
                NotifyClosed = 13,
                NotifyDataWritten = 14
            };
            // end enum MessageType

            public CEnumField<EMessageType> m_eMessageType;
        };
        // end MessageType


        // begin CreateConnection
        public class CreateConnection : CIE
        {
            /// <summary>
            /// Unknown is 0, the default of the enum.
            /// </summary>
            public enum ConnectionType
            {
                Unknown = 0,
                AsyncSocket = 1,
                SyncSocket = 2,
                RawSocket = 3
            }
            public CEnumField<ConnectionType> m_eConnectionType;
            public CStringField address;
            public CIntField port;
        }
        // end CreateConnection

        // begin Data
        public class Data : CIE
        {
            public CBinaryField data;
        }
        // end Data

        // begin WriteId
        public class WriteId : CIE
        {
            /// <summary>
            /// An integer identifier for a write.
            /// </summary>
            public CIntField writeId;
        }
        // end WriteId

        // begin ErrorInfo
        public class ErrorInfo : CIE
        {
            /// <summary>
            /// Only NoError is numbered (1), and every later member counts up from it:
            /// InitAlreadyInitialized is 2, WSAStartupFailed is 3 and WSAConnectError is 4.
            /// Inserting or reordering a member shifts every value after it.
            /// </summary>
            public enum error
            {
                NoError = 1,
                // Init errors
                InitAlreadyInitialized,
                WSAStartupFailed,
                // Connection errors
                WSAConnectError,
                // Write Data errors
                WSASendFailed,
                WSASendWouldBlock,
                // Read data errors
                WSARecvFailed,
                SocketReadError,

                // Thread errors
                CompletionPortFailed,
                WorkerThreadFailed,
                // Control Interface errors
                InvalidWinsockVersion,
                NotInitialized,
                OpenSocketFailed,
                BindFailed,
                ListenFailed,
                SocketFailedShutdown,
                InvalidHandle,
                InvalidNullHandle,
                NoListenSocketActive,
                UnknownConnectionType,
                GetHostNameFailed,
                MaxOpenConnectsReached,
                EventSelectError,
                ConnextExFailed,
                DisConnectExFailed,
                CloseAlreadyInProgress,
                ShutdownInProgress,
                MaxOpenSendBuffer,
                BufferTooSmall,
                ReferenceAlreadySet,
                NoAcceptsPosted,

                // IOP errors
                // Connect errors
                EndByWatchdog,
                // Close errors
                LocalClose,
                LocalOrRemoteClose,
                RemoteClose,
                //connection errors
                SetSocketOptionFailed,
                NotSupportedInSycMode,

                // new errors
                FlowControlMaxQueuedMessagesReached,
                FlowControlArraySizeError,
                TcpWriteQueueOverrun,
                // SSL errors
                SslLayerError
            }

            /// <summary>
            /// The code is stored as a plain integer, not as a CEnumField, so it has to be compared
            /// with or cast to the error enum by hand.
            /// </summary>
            public CIntField errorCode;
        }
        // end ErrorInfo

        public MessageType ieMessageType;
        public CreateConnection ieCreateConnection;
        public Data ieData;
        public WriteId ieWriteId;
        public ErrorInfo ieErrorInfo;
    }
    /*
     * end VtpTcpProxyMessage
     *************************************/
}
