// Stands in for the framework's System.Messaging (MSMQ client), whose Mono build cannot send and which needs the
// Windows MSMQ service. Own small replacement: enums and exception used by the callers.
using System.Runtime.InteropServices;

namespace System.Messaging
    {
    [Flags]
    public enum MessageQueueAccessRights
        {
        DeleteMessage = 1,
        PeekMessage = 2,
        WriteMessage = 4,
        DeleteJournalMessage = 8,
        SetQueueProperties = 16,
        GetQueueProperties = 32,
        DeleteQueue = 65536,
        GetQueuePermissions = 131072,
        ChangeQueuePermissions = 262144,
        TakeQueueOwnership = 524288,
        ReceiveMessage = DeleteMessage | PeekMessage,
        ReceiveJournalMessage = DeleteJournalMessage | PeekMessage,
        GenericRead = GetQueueProperties | GetQueuePermissions | ReceiveMessage | ReceiveJournalMessage,
        GenericWrite = GetQueueProperties | GetQueuePermissions | WriteMessage,
        FullControl = 983103
        }

    public enum QueueAccessMode
        {
        Send = 2,
        Peek = 32,
        Receive = 1,
        SendAndReceive = 3,
        PeekAndAdmin = 160,
        ReceiveAndAdmin = 129
        }

    public enum MessageQueueTransactionType
        {
        None = 0,
        Automatic = 1,
        Single = 3
        }

    public enum MessageQueueTransactionStatus
        {
        Aborted = 0,
        Committed = 1,
        Initialized = 2,
        Pending = 3
        }

    /// <summary>The MSMQ result codes the callers tell apart (values as MSMQ defines them).</summary>
    public enum MessageQueueErrorCode
        {
        Base = -1072824320,
        Generic = -1072824319,
        QueueNotFound = -1072824317,
        QueueExists = -1072824315,
        IllegalQueuePathName = -1072824300,
        IOTimeout = -1072824293,
        TransactionUsage = -1072824240,
        MessageAlreadyReceived = -1072824227,
        IllegalFormatName = -1072824290,
        AccessDenied = -1072824283
        }

    public class MessageQueueException : ExternalException
        {
        public MessageQueueException(MessageQueueErrorCode code, string message)
            : base(message, (int)code)
            {
            MessageQueueErrorCode = code;
            }

        public MessageQueueErrorCode MessageQueueErrorCode { get; private set; }
        }
    }
